using System;
using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon check box handed to the plug-ins; it raises its own CheckedChanged with itself
    /// as sender.
    /// </summary>
    public class MenuCheckBox : CheckBoxItem, IMenuCheckBox
    {
        /// <summary>
        /// Hides the ribbon's event; raised from it.
        /// </summary>
        public new event EventHandler CheckedChanged;

        /// <summary>
        /// Creates an unchecked box whose name and text are the given name.
        /// </summary>
        public MenuCheckBox(string name)
        {
            Name = name;
            Text = name;
            base.CheckedChanged += (s, e) => CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
