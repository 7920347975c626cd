// Stand-in for the DevComponents DotNetBar ribbon control library (outside code, not served).
// This file: BaseItem, the base of every ribbon item, its SubItemsCollection, and the layout helper.
// Each item shows itself through one Windows Forms control (its view); the control or container that
// holds the item places the views of its visible items in a row or column and lays them out again
// whenever an item is added, removed, shown, hidden or changes its text or image.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A control or container that shows a list of items and lays them out again on change.</summary>
    internal interface IItemHost
    {
        void ItemsChanged();
    }

    /// <summary>
    /// Base of all ribbon items: name, text, visibility, enabled state, sub-items and Click.
    /// </summary>
    public class BaseItem : Component
    {
        private string _text = "";
        private bool _visible = true;
        private bool _enabled = true;
        private eItemAlignment _itemAlignment;
        private Control _view;
        private ToolStripControlHost _menuHost;

        /// <summary>Creates an item without sub-items.</summary>
        public BaseItem()
        {
            SubItems = new SubItemsCollection(this);
        }

        /// <summary>Name by which the item is found.</summary>
        public string Name { get; set; }

        /// <summary>Text shown by the item.</summary>
        public virtual string Text
        {
            get { return _text; }
            set
            {
                if (_text == (value ?? "")) return;
                _text = value ?? "";
                Changed();
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Whether the item is shown.</summary>
        public bool Visible
        {
            get { return _visible; }
            set { if (_visible != value) { _visible = value; Changed(); } }
        }

        /// <summary>Whether the item can be used.</summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { if (_enabled != value) { _enabled = value; Changed(); } }
        }

        /// <summary>Far puts the item at the right end of its row.</summary>
        public eItemAlignment ItemAlignment
        {
            get { return _itemAlignment; }
            set { _itemAlignment = value; Changed(); }
        }

        /// <summary>Whether the user may customize the item; stored only.</summary>
        public bool CanCustomize { get; set; }

        /// <summary>User data.</summary>
        public object Tag { get; set; }

        /// <summary>The item whose SubItems hold this item, or null.</summary>
        public BaseItem Parent { get; internal set; }

        /// <summary>The items shown inside (container) or in the drop-down (button) of this item.</summary>
        public SubItemsCollection SubItems { get; private set; }

        /// <summary>Raised when the user clicks the item.</summary>
        public event EventHandler Click;

        /// <summary>Raised when Text changes.</summary>
        public event EventHandler TextChanged;

        /// <summary>The control or container whose Items hold this item (set for top-level items).</summary>
        internal IItemHost Host { get; set; }

        /// <summary>Runs a click: raises Click.</summary>
        protected internal virtual void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }

        #region View

        /// <summary>The control that shows the item, created on first use.</summary>
        internal virtual Control View
        {
            get
            {
                if (_view == null)
                {
                    _view = CreateView();
                    UpdateView(_view);
                }
                return _view;
            }
        }

        /// <summary>Whether the view was created.</summary>
        internal bool HasView
        {
            get { return _view != null; }
        }

        /// <summary>Creates the control that shows the item.</summary>
        protected virtual Control CreateView()
        {
            return new Control();
        }

        /// <summary>Copies the item's state into its view.</summary>
        protected virtual void UpdateView(Control view)
        {
            view.Enabled = Enabled;
            view.Invalidate();
        }

        /// <summary>Size the item wants in its row.</summary>
        internal virtual Size PreferredSize
        {
            get { return View.GetPreferredSize(Size.Empty); }
        }

        /// <summary>Whether the item fills the free width of its row.</summary>
        internal virtual bool Stretches
        {
            get { return false; }
        }

        /// <summary>Brings the view up to date and has the holder lay its items out again.</summary>
        protected void Changed()
        {
            if (_view != null) UpdateView(_view);
            NotifyHost();
        }

        /// <summary>Has whatever holds this item lay out again.</summary>
        internal void NotifyHost()
        {
            if (Parent != null) Parent.OnSubItemsChanged();
            else Host?.ItemsChanged();
        }

        /// <summary>Called when SubItems or one of them changed.</summary>
        protected internal virtual void OnSubItemsChanged()
        {
            NotifyHost();
        }

        /// <summary>The entry that shows this item in a drop-down menu: by default its view hosted in the menu.</summary>
        internal virtual ToolStripItem CreateMenuEntry()
        {
            Control v = View;
            v.Size = PreferredSize;
            if (_menuHost == null) _menuHost = new ToolStripControlHost(v) { AutoSize = false, Margin = Padding.Empty };
            _menuHost.Size = v.Size;
            return _menuHost;
        }

        /// <summary>Fills a drop-down menu with entries for the visible items.</summary>
        internal static void FillMenu(ToolStripItemCollection target, SubItemsCollection items)
        {
            target.Clear();
            foreach (BaseItem item in items)
            {
                if (item.Visible) target.Add(item.CreateMenuEntry());
            }
        }

        /// <summary>Text without the markup tags the library allows in texts (e.g. "Device &lt;expand/&gt;").</summary>
        internal static string PlainText(string text)
        {
            return Regex.Replace(text ?? "", "<[^>]*>", "").Trim();
        }

        /// <summary>Disposes the view with the item.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _view != null)
            {
                _view.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// The items of a control or the sub-items of an item. Adding or removing updates what is shown.
    /// </summary>
    public class SubItemsCollection : CollectionBase
    {
        private readonly BaseItem _ownerItem;
        private readonly IItemHost _ownerHost;

        internal SubItemsCollection(BaseItem owner)
        {
            _ownerItem = owner;
        }

        internal SubItemsCollection(IItemHost owner)
        {
            _ownerHost = owner;
        }

        /// <summary>The item at index.</summary>
        public BaseItem this[int index]
        {
            get { return (BaseItem)List[index]; }
        }

        /// <summary>The item with this name, or null.</summary>
        public BaseItem this[string name]
        {
            get { int i = IndexOf(name); return i < 0 ? null : this[i]; }
        }

        /// <summary>Adds an item at the end.</summary>
        public int Add(BaseItem item)
        {
            return List.Add(item);
        }

        /// <summary>Adds items at the end.</summary>
        public void AddRange(BaseItem[] items)
        {
            foreach (BaseItem item in items) List.Add(item);
        }

        /// <summary>Removes an item.</summary>
        public void Remove(BaseItem item)
        {
            List.Remove(item);
        }

        /// <summary>Removes the item with this name; throws when there is none.</summary>
        public void Remove(string name)
        {
            RemoveAt(IndexOf(name));
        }

        /// <summary>Whether an item with this name is in the collection.</summary>
        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        /// <summary>Index of the item with this name, or -1.</summary>
        private int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == name) return i;
            }
            return -1;
        }

        protected override void OnInsertComplete(int index, object value)
        {
            Attach((BaseItem)value);
            Notify();
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            Detach((BaseItem)value);
            Notify();
        }

        protected override void OnClear()
        {
            foreach (BaseItem item in InnerList) Detach(item);
        }

        protected override void OnClearComplete()
        {
            Notify();
        }

        private void Attach(BaseItem item)
        {
            item.Parent = _ownerItem;
            item.Host = _ownerHost;
        }

        private static void Detach(BaseItem item)
        {
            item.Parent = null;
            item.Host = null;
        }

        private void Notify()
        {
            if (_ownerItem != null) _ownerItem.OnSubItemsChanged();
            else _ownerHost?.ItemsChanged();
        }
    }

    /// <summary>
    /// Places the views of a list of items in one row or column of a host control: views of items
    /// no longer shown are taken out, items aligned Far go to the right end, a stretching item takes
    /// the free width.
    /// </summary>
    internal sealed class ItemArranger
    {
        private readonly Control _host;
        private readonly List<Control> _placed = new List<Control>();
        private bool _busy;

        public ItemArranger(Control host)
        {
            _host = host;
        }

        /// <summary>Size a row (or column) of the visible items needs.</summary>
        public static Size Measure(IEnumerable<BaseItem> items, bool vertical, int spacing)
        {
            int along = 0, across = 0, n = 0;
            foreach (BaseItem item in items.Where(i => i.Visible))
            {
                Size s = item.PreferredSize;
                along += vertical ? s.Height : s.Width;
                across = Math.Max(across, vertical ? s.Width : s.Height);
                n++;
            }
            along += Math.Max(0, n - 1) * spacing;
            return vertical ? new Size(across, along) : new Size(along, across);
        }

        /// <summary>Places the views inside area and returns the size used.</summary>
        public Size Arrange(IEnumerable<BaseItem> items, Rectangle area, bool vertical, int spacing, eVerticalItemsAlignment align)
        {
            if (_busy) return Size.Empty;
            _busy = true;
            try
            {
                List<BaseItem> shown = items.Where(i => i.Visible).ToList();
                List<Control> views = shown.Select(i => i.View).ToList();
                foreach (Control c in _placed)
                {
                    if (!views.Contains(c) && c.Parent == _host) _host.Controls.Remove(c);
                }
                _placed.Clear();
                _placed.AddRange(views);
                // Views join the host before they are measured, so they measure in the host's font.
                foreach (Control v in views)
                {
                    if (v.Parent != _host) _host.Controls.Add(v);
                }

                List<Size> sizes = shown.Select(i => i.PreferredSize).ToList();
                Size used = Measure(shown, vertical, spacing);
                int stretch = shown.FindIndex(i => i.Stretches);
                if (!vertical && stretch >= 0 && area.Width > used.Width)
                {
                    sizes[stretch] = new Size(sizes[stretch].Width + area.Width - used.Width, sizes[stretch].Height);
                }

                int near = vertical ? area.Y : area.X;
                int far = area.Right;
                for (int i = 0; i < shown.Count; i++)
                {
                    Size s = sizes[i];
                    Rectangle r;
                    if (vertical)
                    {
                        r = new Rectangle(area.X, near, Math.Max(s.Width, 0), s.Height);
                        near += s.Height + spacing;
                    }
                    else
                    {
                        int free = area.Height - s.Height;
                        int y = area.Y + (align == eVerticalItemsAlignment.Top ? 0 : align == eVerticalItemsAlignment.Bottom ? free : free / 2);
                        if (shown[i].ItemAlignment == eItemAlignment.Far)
                        {
                            far -= s.Width;
                            r = new Rectangle(far, y, s.Width, s.Height);
                            far -= spacing;
                        }
                        else
                        {
                            r = new Rectangle(near, y, s.Width, s.Height);
                            near += s.Width + spacing;
                        }
                    }
                    Control v = views[i];
                    v.Bounds = r;
                    v.Visible = true;
                }
                return used;
            }
            finally
            {
                _busy = false;
            }
        }
    }
}
