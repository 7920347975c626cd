using PluginInterface;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTo.Net.Test
{
    public class MenuTextBox : ToolStripTextBox, IMenuTextBox, IMenuBaseItem
    {
        public MenuTextBox(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Reads and writes the base Size property (Width and Height go through Size, so using
        /// them here would recurse).
        /// </summary>
        public override Size Size 
        { 
            get 
            {
                return base.Size;
            }
            set 
            {
                base.Size = value;
            } 
        }

        event EventHandler IMenuTextBox.TextChanged
        {
            add => this.TextChanged += value;
            remove => this.TextChanged -= value;
        }

        string IMenuBaseItem.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
    }
}
