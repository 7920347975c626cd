using System.Linq;
using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon item container handed to the plug-ins; the added items must be ribbon items.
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

        /// <summary>
        /// Whether the items are centred vertically.
        /// </summary>
        public bool CenterAlignmentEnabled
        {
            get { return VerticalItemAlignment == eVerticalItemsAlignment.Middle; }
            set { VerticalItemAlignment = value ? eVerticalItemsAlignment.Middle : eVerticalItemsAlignment.Top; }
        }

        /// <summary>
        /// Whether the items are stacked vertically.
        /// </summary>
        public bool VerticalLayout
        {
            get { return LayoutOrientation == eOrientation.Vertical; }
            set { LayoutOrientation = value ? eOrientation.Vertical : eOrientation.Horizontal; }
        }

        /// <summary>
        /// Adds one item; it must be a ribbon item.
        /// </summary>
        public void AddItem(IMenuBaseItem item)
        {
            SubItems.Add((BaseItem)item);
        }

        /// <summary>
        /// Adds the given items that are ribbon items.
        /// </summary>
        public void AddItems(IMenuBaseItem[] items)
        {
            SubItems.AddRange(items.OfType<BaseItem>().ToArray());
        }

        /// <summary>
        /// Removes one item.
        /// </summary>
        public void RemoveItem(IMenuBaseItem item)
        {
            SubItems.Remove((BaseItem)item);
        }

        /// <summary>
        /// Removes all items.
        /// </summary>
        public void ClearItems()
        {
            SubItems.Clear();
        }
    }
}
