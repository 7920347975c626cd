using System;
using System.Collections.Generic;
using System.Linq;
using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon button whose drop-down lists Items as checkable sub-items; in single-select mode
    /// only the item matching SelectedItem is checked.
    /// </summary>
    public class MenuListButton : MenuButton, IMenuListButton
    {
        private object _selectedItem;

        /// <summary>
        /// Creates the button with an empty list.
        /// </summary>
        public MenuListButton(string name)
            : base(name)
        {
            MultiSelectEnabled = false;
            ShowSubItems = true;
            AutoExpandOnClick = true;
            // Every change of Items rebuilds the sub-items through UpdateCollection.
            Items = new Test.ItemCollection(this);
        }

        #region Events
        /// <summary>
        /// Raised when the selection moves to another item.
        /// </summary>
        public event EventHandler SelectedIndexChanged;
        /// <summary>
        /// Raised when an entry becomes checked.
        /// </summary>
        public event EventHandler ItemCheck;
        /// <summary>
        /// Raised for every click on an entry, with an IMenuListItem as sender.
        /// </summary>
        public event EventHandler ItemClick;

        private void OnSelectedIndexChanged()
        {
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnItemCheck()
        {
            ItemCheck?.Invoke(this, EventArgs.Empty);
        }

        private void OnItemClick(IMenuListItem item)
        {
            ItemClick?.Invoke(item, EventArgs.Empty);
        }
        #endregion

        #region Properties
        /// <summary>
        /// True when several entries may be checked.
        /// </summary>
        public bool MultiSelectEnabled { get; set; }

        /// <summary>
        /// The listed objects.
        /// </summary>
        public IItemCollection Items { get; private set; }

        /// <summary>
        /// The selected object. Values not in Items, or equal to the selection, are ignored and
        /// raise no event.
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value && Items.OfType<object>().Contains(value))
                {
                    _selectedItem = value;
                    UpdateChecks();
                    OnSelectedIndexChanged();
                }
            }
        }

        /// <summary>
        /// Index of the selected object (matched by text), -1 with no selection.
        /// </summary>
        public int SelectedIndex
        {
            get { return Items.OfType<object>().ToList().FindIndex(obj => _selectedItem != null && obj.ToString() == _selectedItem.ToString()); }
            set { SelectedItem = Items[value]; }
        }

        /// <summary>
        /// Snapshot of the drop-down entries.
        /// </summary>
        public IEnumerable<IMenuListItem> MenuListItems
        {
            get { return SubItems.OfType<ButtonItem>().Select(item => (IMenuListItem)new Test.MenuListItem { Object = item.Tag, Checked = item.Checked }).ToList(); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the check of the entry at index; an index out of range changes nothing.
        /// </summary>
        public void SetItemChecked(int index, bool _checked)
        {
            var item = SubItems.OfType<ButtonItem>().ElementAtOrDefault(index);
            if (item != null)
            {
                item.Checked = _checked;
            }
        }

        /// <summary>
        /// In single-select mode checks only the entry of the selected object.
        /// </summary>
        private void UpdateChecks()
        {
            if (!MultiSelectEnabled)
            {
                foreach (var item in SubItems.OfType<ButtonItem>())
                {
                    item.Checked = _selectedItem != null && item.Text == _selectedItem.ToString();
                }
            }
        }

        /// <summary>
        /// Rebuilds the drop-down from Items.
        /// </summary>
        public void UpdateCollection()
        {
            SubItems.Clear();
            foreach (object obj in Items)
            {
                var subItem = new ButtonItem(obj.ToString(), obj.ToString());
                subItem.Tag = obj;
                subItem.Checked = !MultiSelectEnabled && _selectedItem != null && _selectedItem.ToString() == obj.ToString();
                // Single-select: only this entry ends checked and ItemCheck is raised when it was
                // not checked before. Multi-select: the entry toggles and ItemCheck is raised when
                // it becomes checked. The selection then moves to the entry's object.
                subItem.Click += (s, e) =>
                {
                    bool wasChecked = subItem.Checked;
                    if (!MultiSelectEnabled)
                    {
                        foreach (var item in SubItems.OfType<ButtonItem>())
                        {
                            item.Checked = false;
                        }
                        subItem.Checked = true;
                    }
                    else
                    {
                        subItem.Checked = !subItem.Checked;
                    }
                    OnItemClick(new Test.MenuListItem { Object = subItem.Tag, Checked = subItem.Checked });
                    if (subItem.Checked && !wasChecked)
                    {
                        OnItemCheck();
                    }
                    SelectedItem = subItem.Tag;
                };
                SubItems.Add(subItem);
            }
        }
        #endregion
    }
}
