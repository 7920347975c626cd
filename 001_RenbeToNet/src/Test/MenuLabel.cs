/*
 * A tool strip label exposed as IMenuLabel, whose interface Name forwards to the inherited Name.
 */
using PluginInterface;
using System.Windows.Forms;

namespace RenbeTo.Net.Test
{
    public class MenuLabel : ToolStripLabel, IMenuLabel, IMenuBaseItem
    {
        public MenuLabel(string name)
        {
            Name = name;
        }
        string IMenuBaseItem.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
    }
}
