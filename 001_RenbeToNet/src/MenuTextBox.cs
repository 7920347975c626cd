using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon text box handed to the plug-ins.
    /// </summary>
    public class MenuTextBox : TextBoxItem, IMenuTextBox
    {
        /// <summary>
        /// Creates an empty text box with the given name.
        /// </summary>
        public MenuTextBox(string name)
        {
            Name = name;
        }
    }
}
