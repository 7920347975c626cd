/*
 * Builds a drop-down menu button whose entries are regenerated from an ItemCollection each time
 * that collection changes. In single-select mode exactly one entry is checked, matched to
 * SelectedItem by ToString text. In multi-select mode each entry toggles on its own. Clicking an
 * entry raises ItemCheck and ItemClick, then assigns SelectedItem, which may raise
 * SelectedIndexChanged.
 */
using PluginInterface;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RenbeTo.Net.Test
{
    public class MenuListItem : IMenuListItem
    {
        public object Object { get; set; }
        public bool Checked { get; set; }
        public override string ToString()
        {
            // Throws if Object is null, since it calls ToString on it directly.
            return Object.ToString();
        }
    }
    public class MenuListButton :MenuButton, IMenuListButton, IMenuButton, IMenuBaseItem
    {
        private object _selectedItem;
        public bool MultiSelectEnabled { get; set; }
        public event System.EventHandler SelectedIndexChanged;
        public event System.EventHandler ItemCheck;
        public event System.EventHandler ItemClick;

        protected void OnItemClick(MenuListItem sender)
        {
            if (ItemClick != null)
            {
                ItemClick(sender, System.EventArgs.Empty);
            }
        }

        protected void OnItemCheck()
        {
            if (ItemCheck != null)
            {
                ItemCheck(this, System.EventArgs.Empty);
            }
        }
        protected void OnSelectedIndexChanged()
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, System.EventArgs.Empty);
            }
        }
        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // The != test compares references, while Contains uses Equals. The value is stored
                // only if it is a different object that some item equals; otherwise the assignment
                // is ignored silently and no event fires.
                if (_selectedItem != value && Items.OfType<object>().ToList().Contains(value))
                {
                    _selectedItem = value;
                    UpdateInternal();
                    OnSelectedIndexChanged();
                }
            }
        }
        public IEnumerable<IMenuListItem> MenuListItems
        {
            get
            {
                // Builds a new snapshot on each read from the current entries, using each entry's
                // Tag (the original item) and its check state.
                return DropDownItems.OfType<ToolStripMenuItem>().Select(item => new MenuListItem { Object = item.Tag, Checked = item.Checked }).ToList();
            }
        }

        public void SetItemChecked(int index, bool _checked)
        {
            try
            {
                // ElementAt throws for an index outside the entries; the empty catch turns that
                // into a no-op.
                var item = DropDownItems.OfType<ToolStripMenuItem>().ElementAt(index);
                if (item != null)
                {
                    item.Checked = _checked;
                }
            }
            catch
            {
 
            }
        }
        public int SelectedIndex
        {
            set
            {
                // The indexer throws for an out-of-range value. Selecting the object that is
                // already selected raises nothing.
                if (Items[value] != _selectedItem)
                {
                    _selectedItem = Items[value];
                    UpdateInternal();
                    OnSelectedIndexChanged();
                }
            }
            get
            {
                // Matches by ToString text, so with items "A" and "B" and "B" selected this
                // returns 1. It returns -1 when nothing is selected, and the first match when two
                // items share the same text.
                return Items.OfType<object>().ToList().FindIndex(obj => SelectedItem != null && obj.ToString() == SelectedItem.ToString());
            }
        }

        void UpdateInternal()
        {
            // In multi-select mode the check marks are left as the user toggled them.
            if (!MultiSelectEnabled)
            {
                // deselect all
                foreach (ToolStripMenuItem item in DropDownItems)
                {
                    if (item != null)
                    {
                        item.Checked = false;
                    }
                }

                //select the selected one
                var i = DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(item => item.Text == _selectedItem.ToString());
                if (i != null)
                {
                    i.Checked = true;
                }
            }
        }

        /// <summary>
        /// Items is assigned after the base constructor runs, so the collection already has its
        /// owner before anything can be added.
        /// </summary>
        public MenuListButton(string name):base(name)
        {
            MultiSelectEnabled = false;
            this.Text = name;
            Items = new ItemCollection(this);
        }
        public IItemCollection Items { get; private set; }
        /// <summary>
        /// Clears and recreates every entry, so checks set by the user in multi-select mode are
        /// lost. In single-select mode, only the entry whose text matches SelectedItem is
        /// re-checked.
        /// </summary>
        public void UpdateCollection()
        {
            this.DropDownItems.Clear();
            // Each item is cast to string, so adding a non-string item makes the rebuild throw
            // InvalidCastException.
            foreach (string item in Items)
            {
                var subItem = new System.Windows.Forms.ToolStripMenuItem();
                if (!MultiSelectEnabled && SelectedItem != null && SelectedItem.ToString() == item.ToString())
                {
                    subItem.Checked = true;
                }
                subItem.Text = item.ToString();
                subItem.Tag = item;
                subItem.Click += (s, e) => 
                {
                    if (!MultiSelectEnabled)
                    {
                        bool wasChecked = subItem.Checked;
                        foreach (var i in DropDownItems)
                        {
                            ((ToolStripMenuItem)i).Checked = false;
                        }
                        subItem.Checked = true;
                        // In single-select mode, clicking the entry that is already checked raises
                        // ItemClick but not ItemCheck.
                        if (!wasChecked)
                        {
                            OnItemCheck();
                        }
                        OnItemClick(new MenuListItem { Object = subItem.Tag, Checked = subItem.Checked});
                    }
                    else
                    {
                        subItem.Checked = !subItem.Checked;
                        OnItemClick(new MenuListItem { Object = subItem.Tag, Checked = subItem.Checked });
                        // In multi-select mode, ItemClick always fires, but ItemCheck fires only
                        // when the toggle turned the check on.
                        if (subItem.Checked)
                        {
                            OnItemCheck();
                        }

                    }
                    // Runs after both events, so their handlers still see the previous
                    // SelectedItem. If the tag differs, UpdateInternal and SelectedIndexChanged
                    // follow.
                    SelectedItem = ((System.Windows.Forms.ToolStripMenuItem)s).Tag;
                };
                DropDownItems.Add(subItem);
            }
        }

        /// <summary>
        /// Reimplemented here so the interface members forward to this class's inherited members,
        /// just as they do in MenuButton.
        /// </summary>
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
