using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace RenbeTo.Net
{
    /// <summary>
    /// Finds and creates the ribbon's menu items by name: a tab is a RibbonPanel, a group is a
    /// RibbonBar on it, and the controls are the bar's items.
    /// </summary>
    public class RibbonMenuUtil
    {
        private RibbonControl _ribbon;

        /// <summary>
        /// Works on the given ribbon.
        /// </summary>
        public RibbonMenuUtil(RibbonControl ribbon)
        {
            _ribbon = ribbon;
        }

        #region Lookup
        /// <summary>
        /// The panel of the named tab; a new tab with that name when there is none.
        /// </summary>
        private RibbonPanel GetPanel(string tabName)
        {
            var panel = _ribbon.Controls.OfType<RibbonPanel>().FirstOrDefault(p => p.Name == tabName);
            if (panel == null)
            {
                panel = _ribbon.CreateRibbonTab(tabName, tabName).Panel;
            }
            return panel;
        }

        /// <summary>
        /// The named group (bar) on the named tab; a new one at the tab's right end when there
        /// is none.
        /// </summary>
        private RibbonBar GetBar(string tabName, string groupName)
        {
            var panel = GetPanel(tabName);
            var bar = panel.Controls.OfType<RibbonBar>().FirstOrDefault(b => b.Name == groupName);
            if (bar == null)
            {
                bar = new RibbonBar()
                {
                    Name = groupName,
                    Text = string.Empty,
                    Dock = DockStyle.Left,
                    AutoSize = true,
                };
                panel.Controls.Add(bar);
                // Docking runs from the last control in the list to the first, so the new bar is
                // moved to the front of the list to be docked last, right of the existing ones.
                panel.Controls.SetChildIndex(bar, 0);
            }
            return bar;
        }

        /// <summary>
        /// All items of all bars on all tabs, with their sub-items.
        /// </summary>
        private IEnumerable<BaseItem> AllItems()
        {
            var roots = _ribbon.Controls.OfType<RibbonPanel>()
                .SelectMany(p => p.Controls.OfType<RibbonBar>())
                .SelectMany(b => b.Items.OfType<BaseItem>());
            return roots.SelectMany(Flatten);
        }

        private static IEnumerable<BaseItem> Flatten(BaseItem item)
        {
            yield return item;
            foreach (var sub in item.SubItems.OfType<BaseItem>().SelectMany(Flatten))
            {
                yield return sub;
            }
        }
        #endregion

        #region Services
        /// <summary>
        /// Removes every item of that name from its bar or parent item.
        /// </summary>
        public void RemoveMenuItem(string itemName)
        {
            foreach (var bar in _ribbon.Controls.OfType<RibbonPanel>().SelectMany(p => p.Controls.OfType<RibbonBar>()).ToList())
            {
                foreach (var item in bar.Items.OfType<BaseItem>().Where(i => i.Name == itemName).ToList())
                {
                    bar.Items.Remove(item);
                }
                bar.RecalcLayout();
            }
            foreach (var item in AllItems().Where(i => i.Name == itemName && i.Parent != null).ToList())
            {
                item.Parent.SubItems.Remove(item);
            }
        }

        /// <summary>
        /// Enables or disables every item of that name.
        /// </summary>
        public void SetMenuItemEnabled(string itemName, bool enabled)
        {
            foreach (var item in AllItems().Where(i => i.Name == itemName))
            {
                item.Enabled = enabled;
            }
        }

        /// <summary>
        /// Enables or disables the named tab: its panel and its tab item. Unknown names are
        /// ignored.
        /// </summary>
        public void SetMenuEnabled(string itemName, bool enabled)
        {
            foreach (var panel in _ribbon.Controls.OfType<RibbonPanel>().Where(p => p.Name == itemName))
            {
                panel.Enabled = enabled;
                foreach (var tab in _ribbon.Items.OfType<RibbonTabItem>().Where(t => t.Panel == panel))
                {
                    tab.Enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Removes all items of a group; a group that does not exist is not created.
        /// </summary>
        public void ClearMenu(string tabName, string groupName)
        {
            var bar = _ribbon.Controls.OfType<RibbonPanel>().Where(p => p.Name == tabName)
                .SelectMany(p => p.Controls.OfType<RibbonBar>()).FirstOrDefault(b => b.Name == groupName);
            if (bar != null)
            {
                bar.Items.Clear();
                bar.RecalcLayout();
            }
        }

        /// <summary>
        /// The panel hosted by the named control container item of a group, created with both
        /// when missing.
        /// </summary>
        public Panel GetMenuPanel(string tabName, string groupName, string controlName)
        {
            var bar = GetBar(tabName, groupName);
            var item = bar.Items.OfType<ControlContainerItem>().FirstOrDefault(i => i.Name == controlName);
            if (item == null)
            {
                item = new ControlContainerItem() { Name = controlName, Control = new Panel() { Name = controlName } };
                bar.Items.Add(item);
                bar.RecalcLayout();
            }
            return item.Control as Panel;
        }

        /// <summary>
        /// The named item of a group; when the group has none, a new T (created with the name)
        /// is added. Null when the name belongs to an item of another type.
        /// </summary>
        public T GetMenuControl<T>(string tabName, string groupName, string controlName) where T : BaseItem
        {
            var bar = GetBar(tabName, groupName);
            if (bar.Items.Contains(controlName))
            {
                return bar.Items[controlName] as T;
            }
            var item = (T)Activator.CreateInstance(typeof(T), controlName);
            bar.Items.Add(item);
            bar.RecalcLayout();
            return item;
        }
        #endregion
    }
}
