using System.Drawing;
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

        /// <summary>
        /// Size of the input field; only the width can be changed, the height follows the font.
        /// </summary>
        public Size Size
        {
            get { return new Size(TextBoxWidth, 20); }
            set { TextBoxWidth = value.Width; }
        }
    }
}
