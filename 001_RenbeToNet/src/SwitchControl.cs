using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// On/off control of the property and filter dialogs: a check box whose Text is its caption.
    /// Checked raises CheckedChanged whenever it changes, from the user or from code.
    /// </summary>
    public class SwitchControl : CheckBox, IPropertyControl
    {
        /// <summary>
        /// Creates the switch, sized to its caption.
        /// </summary>
        public SwitchControl()
        {
            AutoSize = true;
        }
    }
}
