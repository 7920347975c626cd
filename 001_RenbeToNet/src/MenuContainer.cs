using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon item container handed to the plug-ins.
    /// </summary>
    public class MenuContainer : ItemContainer, IMenuContainer
    {
        /// <summary>
        /// Creates an empty horizontal container with the given name.
        /// </summary>
        public MenuContainer(string name)
        {
            Name = name;
        }
    }
}
