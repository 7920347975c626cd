/*
 * A menu item that toggles its own check mark on click. It re-raises the inherited check change
 * through its own CheckedChanged event, with this item as sender and empty args.
 */
using PluginInterface;
using System.Windows.Forms;

namespace RenbeTo.Net.Test
{
    public class MenuCheckBox : ToolStripMenuItem, IMenuCheckBox, IMenuBaseItem
    {
        /// <summary>
        /// Declared on this class, so only handlers subscribed through a MenuCheckBox-typed
        /// reference or the interface receive the re-raised event.
        /// </summary>
        public event System.EventHandler CheckedChanged;
        public MenuCheckBox(string name)
        {
            Name = name;
            Checked = false;
            CheckOnClick = true;
            this.Name = name;
            this.Text = name;
            // Subscribed once in the constructor, so every inherited check change is forwarded,
            // whether it comes from a click or from a direct assignment.
            base.CheckedChanged += MenuCheckBox_CheckedChanged;
        }

        private void MenuCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if(CheckedChanged != null)
            {
                CheckedChanged(this, System.EventArgs.Empty);
            }
        }

        bool IMenuCheckBox.Checked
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
