using System.Windows.Forms;
using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon drop-down list handed to the plug-ins; the user picks from Items only.
    /// </summary>
    public class MenuComboBox : ComboBoxItem, IMenuComboBox
    {
        /// <summary>
        /// Creates an empty list with the given name.
        /// </summary>
        public MenuComboBox(string name)
        {
            Name = name;
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
    }
}
