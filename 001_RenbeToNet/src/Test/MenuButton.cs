/*
 * Adapts a ToolStripMenuItem to the IMenuButton and IMenuBaseItem interfaces; MenuItem points back
 * at the button itself. The explicit interface members forward to the inherited Click, Tag,
 * Checked and Name. The item does not toggle its check on click unless AutoCheckOnClick is set.
 */
using PluginInterface;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTo.Net.Test
{
    public class MenuButton : ToolStripMenuItem, IMenuButton, IMenuBaseItem
    {
        public ToolStripMenuItem MenuItem { get; private set; }
        public MenuButton(string name)
        {
            MenuItem = this;
            MenuItem.Checked = false;
            MenuItem.CheckOnClick = false;
            MenuItem.Name = name;
            MenuItem.Text = name;
        }

        public override Image Image
        {
            get { return base.Image; }
            set { base.Image = value; }
        }

        /// <summary>
        /// Maps directly to CheckOnClick, which the constructor starts as false.
        /// </summary>
        public bool AutoCheckOnClick
        {
            get 
            {
                return MenuItem.CheckOnClick;
            }
            set 
            {
                MenuItem.CheckOnClick = value;
            }
        }

        /// <summary>
        /// Always reports Left; assigned values are ignored.
        /// </summary>
        public ImagePosition ButtonImagePosition
        { 
            get
            {
                return ImagePosition.Left;
            }
            set
            {
            }
        }

        event System.EventHandler IMenuButton.Click
        {
            add => this.Click += value;
            remove => this.Click -= value;
        }

        object IMenuButton.Tag
        {
            get => this.Tag;
            set => this.Tag = value;
        }
        bool IMenuButton.Checked
        {
            get { return this.Checked; }
            set { this.Checked = value; }
        }

        string IMenuBaseItem.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
    }
}
