/*
 * A tool strip combo box locked to DropDownList style, so the user can only pick listed entries.
 * The explicit IMenuComboBox members forward to the hosted combo's Items, selection,
 * SelectedIndexChanged event and Tag.
 */
using PluginInterface;
using System.Windows.Forms;

namespace RenbeTo.Net.Test
{
    public class MenuComboBox : ToolStripComboBox, IMenuComboBox, IMenuBaseItem
    {
        public MenuComboBox(string name)
        {
            Name = name;
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        event System.EventHandler IMenuComboBox.SelectedIndexChanged
        {
            add => this.SelectedIndexChanged += value;
            remove => this.SelectedIndexChanged -= value;
        }

        /// <summary>
        /// Hands out the live ComboBox item collection, so changes made through the interface show
        /// up in the drop-down immediately.
        /// </summary>
        System.Windows.Forms.ComboBox.ObjectCollection IMenuComboBox.Items
        {
            get => Items;
        }

        object IMenuComboBox.SelectedItem
        {
            get => SelectedItem;
            set => SelectedItem = value;
        }
        int IMenuComboBox.SelectedIndex
        {
            get => SelectedIndex;
            set => SelectedIndex = value;
        }

        object IMenuComboBox.Tag 
        { 
            get => Tag;
            set
            {
                this.Tag = value;
            }
        }
        string IMenuBaseItem.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
    }
}
