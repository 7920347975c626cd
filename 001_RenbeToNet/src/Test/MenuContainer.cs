/*
 * A menu item used as a submenu: IMenuBaseItem children are added to and removed from its
 * DropDownItems. CenterAlignmentEnabled always reports true and VerticalLayout always reports
 * false, and both setters discard their values.
 */
using PluginInterface;
using System.Linq;
using System.Windows.Forms;

namespace RenbeTo.Net.Test
{
    public class MenuContainer : ToolStripMenuItem, IMenuContainer, IMenuBaseItem
    {
        public MenuContainer(string name)
        {
            Name = name;
            Checked = false;
            CheckOnClick = false;
            Name = name;
            Text = name;
        }

        public bool CenterAlignmentEnabled 
        { 
            get 
            {
                return true;
            } 
            set 
            {
            } 
        }
        public void AddItem(IMenuBaseItem item)
        {
            // Casts directly, so an item that is not a ToolStripItem throws InvalidCastException
            // here.
            this.DropDownItems.Add((ToolStripItem)item);
        }

        public void AddItems(IMenuBaseItem[] items)
        {
            // Unlike AddItem, this filters with OfType, so items that are not ToolStripItems are
            // skipped silently.
            this.DropDownItems.AddRange(items.OfType<ToolStripItem>().ToArray());
        }

        public void RemoveItem(IMenuBaseItem item)
        {
            this.DropDownItems.Remove((ToolStripItem)item);
        }

        public void ClearItems()
        {
            this.DropDownItems.Clear();
        }

        public bool VerticalLayout 
        { 
            get 
            {
                return false;
            }
            set 
            {
            }
        }

        string IMenuBaseItem.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
    }
}
