using System;
using System.Linq;
using DevComponents.DotNetBar;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// A ribbon button whose drop-down lists Items as checkable sub-items; only the item
    /// matching SelectedItem is checked.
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

        private void OnSelectedIndexChanged()
        {
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Properties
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
        #endregion

        #region Methods
        /// <summary>
        /// Checks only the entry of the selected object.
        /// </summary>
        private void UpdateChecks()
        {
            foreach (var item in SubItems.OfType<ButtonItem>())
            {
                item.Checked = _selectedItem != null && item.Text == _selectedItem.ToString();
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
                subItem.Click += (s, e) => SelectedItem = subItem.Tag;
                SubItems.Add(subItem);
            }
            UpdateChecks();
        }
        #endregion
    }
}
