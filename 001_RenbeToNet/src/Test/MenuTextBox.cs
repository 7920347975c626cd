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
        /// Reads and writes Width and Height one by one instead of the base Size property.
        /// </summary>
        public override Size Size 
        { 
            get 
            {
                return new Size(this.Width, this.Height);
            }
            set 
            {
                this.Width = value.Width;
                this.Height = value.Height;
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
