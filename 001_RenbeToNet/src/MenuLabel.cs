using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon text label handed to the plug-ins.
    /// </summary>
    public class MenuLabel : LabelItem, IMenuLabel
    {
        /// <summary>
        /// Creates a label whose name and text are the given name.
        /// </summary>
        public MenuLabel(string name)
        {
            Name = name;
            Text = name;
        }
    }
}
