using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon check box handed to the plug-ins.
    /// </summary>
    public class MenuCheckBox : CheckBoxItem, IMenuCheckBox
    {
        /// <summary>
        /// Creates an unchecked box whose name and text are the given name.
        /// </summary>
        public MenuCheckBox(string name)
        {
            Name = name;
            Text = name;
        }
    }
}
