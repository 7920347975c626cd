// Stand-in for the DevComponents DotNetBar ribbon control library (outside code, not served).
// This file: the non-button items. LabelItem shows text, CheckBoxItem a check box, SliderItem a
// slider (TrackBar) with its text, ControlContainerItem hosts any control, ItemContainer lays out
// its sub-items in a row or column, ComboBoxItem and TextBoxItem show a combo box and a text box.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A text label.</summary>
    public class LabelItem : BaseItem
    {
        private Color _foreColor = Color.Empty;
        private int _width;
        private bool _stretch;

        /// <summary>Text colour; empty for the holder's colour.</summary>
        public Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; Changed(); }
        }

        /// <summary>Fixed width; 0 to fit the text.</summary>
        public int Width
        {
            get { return _width; }
            set { _width = value; Changed(); }
        }

        /// <summary>The label takes the free width of its row.</summary>
        public bool Stretch
        {
            get { return _stretch; }
            set { _stretch = value; Changed(); }
        }

        internal override bool Stretches
        {
            get { return _stretch; }
        }

        protected override Control CreateView()
        {
            return new Label { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft, BackColor = Color.Transparent, UseMnemonic = false };
        }

        protected override void UpdateView(Control view)
        {
            base.UpdateView(view);
            view.Text = PlainText(Text);
            view.ForeColor = _foreColor;
        }

        internal override Size PreferredSize
        {
            get
            {
                Size t = TextRenderer.MeasureText(PlainText(Text), View.Font);
                return new Size(_width > 0 ? _width : t.Width + 4, t.Height + 4);
            }
        }
    }

    /// <summary>A check box; CheckedChanged is raised when Checked changes.</summary>
    public class CheckBoxItem : BaseItem
    {
        private bool _checked;

        /// <summary>Whether the box is checked.</summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value) return;
                _checked = value;
                Changed();
                CheckedChanged?.Invoke(this, new CheckBoxChangeEventArgs());
            }
        }

        /// <summary>Raised after Checked changed.</summary>
        public event CheckBoxChangeEventHandler CheckedChanged;

        protected override Control CreateView()
        {
            var box = new CheckBox { AutoSize = true, BackColor = Color.Transparent, UseMnemonic = false };
            box.CheckedChanged += (s, e) => Checked = box.Checked;
            return box;
        }

        protected override void UpdateView(Control view)
        {
            base.UpdateView(view);
            view.Text = PlainText(Text);
            ((CheckBox)view).Checked = _checked;
        }
    }

    /// <summary>A slider with its text; ValueChanged is raised when Value changes.</summary>
    public class SliderItem : BaseItem
    {
        private int _minimum;
        private int _maximum = 100;
        private int _value;
        private int _step = 1;
        private Color _textColor = Color.Empty;

        /// <summary>Smallest value.</summary>
        public int Minimum
        {
            get { return _minimum; }
            set { _minimum = value; Value = _value; Changed(); }
        }

        /// <summary>Largest value.</summary>
        public int Maximum
        {
            get { return _maximum; }
            set { _maximum = value; Value = _value; Changed(); }
        }

        /// <summary>Current value, kept between Minimum and Maximum.</summary>
        public int Value
        {
            get { return _value; }
            set
            {
                int v = Math.Max(_minimum, Math.Min(_maximum, value));
                if (v == _value) return;
                _value = v;
                Changed();
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Amount one step of the slider moves.</summary>
        public int Step
        {
            get { return _step; }
            set { _step = value; Changed(); }
        }

        /// <summary>Colour of the text.</summary>
        public Color TextColor
        {
            get { return _textColor; }
            set { _textColor = value; Changed(); }
        }

        /// <summary>Raised after Value changed.</summary>
        public event EventHandler ValueChanged;

        protected override Control CreateView()
        {
            return new SliderView(this);
        }

        protected override void UpdateView(Control view)
        {
            base.UpdateView(view);
            ((SliderView)view).UpdateFrom(this);
        }

        internal override Size PreferredSize
        {
            get
            {
                Size t = TextRenderer.MeasureText(PlainText(Text), View.Font);
                return new Size(t.Width + 4 + 100, Math.Max(t.Height + 2, 20));
            }
        }

        /// <summary>The text left of a TrackBar.</summary>
        private sealed class SliderView : Control
        {
            private readonly Label _label = new Label { AutoSize = false, TextAlign = ContentAlignment.MiddleRight, BackColor = Color.Transparent, UseMnemonic = false };
            private readonly TrackBar _track = new TrackBar { AutoSize = false, TickStyle = TickStyle.None };
            private bool _updating;

            public SliderView(SliderItem item)
            {
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                BackColor = Color.Transparent;
                Controls.Add(_label);
                Controls.Add(_track);
                _track.ValueChanged += (s, e) =>
                {
                    if (!_updating) item.Value = _track.Value;
                };
            }

            public void UpdateFrom(SliderItem item)
            {
                _updating = true;
                try
                {
                    _label.Text = PlainText(item.Text);
                    _label.ForeColor = item.TextColor;
                    _track.Minimum = item.Minimum;
                    _track.Maximum = item.Maximum;
                    _track.SmallChange = item.Step;
                    _track.LargeChange = item.Step;
                    _track.Value = item.Value;
                }
                finally
                {
                    _updating = false;
                }
                PerformLayout();
            }

            protected override void OnLayout(LayoutEventArgs e)
            {
                base.OnLayout(e);
                int lw = TextRenderer.MeasureText(_label.Text, Font).Width + 4;
                _label.Bounds = new Rectangle(0, 0, lw, Height);
                _track.Bounds = new Rectangle(lw, 0, Math.Max(0, Width - lw), Height);
            }
        }
    }

    /// <summary>Hosts a Windows Forms control at its own size.</summary>
    public class ControlContainerItem : BaseItem
    {
        private Control _control;
        private Control _empty;

        /// <summary>The hosted control.</summary>
        public Control Control
        {
            get { return _control; }
            set
            {
                if (_control != null) _control.SizeChanged -= ControlSizeChanged;
                _control = value;
                if (_control != null) _control.SizeChanged += ControlSizeChanged;
                Changed();
            }
        }

        /// <summary>Whether the holder may resize the control; stored only.</summary>
        public bool AllowItemResize { get; set; }

        /// <summary>Menu visibility; stored only.</summary>
        public eMenuVisibility MenuVisibility { get; set; }

        internal override Control View
        {
            get { return _control ?? (_empty ?? (_empty = new Control { Size = Size.Empty })); }
        }

        internal override Size PreferredSize
        {
            get { return _control == null ? Size.Empty : _control.Size; }
        }

        private void ControlSizeChanged(object sender, EventArgs e)
        {
            NotifyHost();
        }
    }

    /// <summary>Lays out its sub-items in a row (Horizontal) or a column (Vertical).</summary>
    public class ItemContainer : BaseItem
    {
        private eOrientation _orientation;
        private eVerticalItemsAlignment _verticalItemAlignment;

        /// <summary>Row or column.</summary>
        public eOrientation LayoutOrientation
        {
            get { return _orientation; }
            set { _orientation = value; OnSubItemsChanged(); }
        }

        /// <summary>Vertical placement of the items of a row.</summary>
        public eVerticalItemsAlignment VerticalItemAlignment
        {
            get { return _verticalItemAlignment; }
            set { _verticalItemAlignment = value; OnSubItemsChanged(); }
        }

        /// <summary>Background look; stored only.</summary>
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();

        /// <summary>Title look; stored only.</summary>
        public ElementStyle TitleStyle { get; } = new ElementStyle();

        internal const int Spacing = 2;

        protected override Control CreateView()
        {
            return new ContainerView(this);
        }

        internal override Size PreferredSize
        {
            get
            {
                Size s = ItemArranger.Measure(SubItems.Cast<BaseItem>(), _orientation == eOrientation.Vertical, Spacing);
                return new Size(s.Width + 2, s.Height + 2);
            }
        }

        protected internal override void OnSubItemsChanged()
        {
            if (HasView) View.PerformLayout();
            base.OnSubItemsChanged();
        }

        /// <summary>The panel that shows the sub-items.</summary>
        private sealed class ContainerView : Control
        {
            private readonly ItemContainer _item;
            private readonly ItemArranger _arranger;

            public ContainerView(ItemContainer item)
            {
                _item = item;
                _arranger = new ItemArranger(this);
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                BackColor = Color.Transparent;
            }

            protected override void OnLayout(LayoutEventArgs e)
            {
                base.OnLayout(e);
                Rectangle area = ClientRectangle;
                area.Inflate(-1, -1);
                _arranger.Arrange(_item.SubItems.Cast<BaseItem>(), area, _item._orientation == eOrientation.Vertical, Spacing, _item._verticalItemAlignment);
            }
        }
    }

    /// <summary>A combo box.</summary>
    public class ComboBoxItem : BaseItem
    {
        private readonly ComboBox _combo = new ComboBox { Width = 120 };

        /// <summary>Creates the item with its combo box.</summary>
        public ComboBoxItem()
        {
            _combo.SelectedIndexChanged += (s, e) => SelectedIndexChanged?.Invoke(this, e);
        }

        /// <summary>The entries.</summary>
        public ComboBox.ObjectCollection Items
        {
            get { return _combo.Items; }
        }

        /// <summary>Index of the selected entry, -1 for none.</summary>
        public int SelectedIndex
        {
            get { return _combo.SelectedIndex; }
            set { _combo.SelectedIndex = value; }
        }

        /// <summary>The selected entry.</summary>
        public object SelectedItem
        {
            get { return _combo.SelectedItem; }
            set { _combo.SelectedItem = value; }
        }

        /// <summary>Whether text can be typed.</summary>
        public ComboBoxStyle DropDownStyle
        {
            get { return _combo.DropDownStyle; }
            set { _combo.DropDownStyle = value; }
        }

        /// <summary>Raised when the selection changes.</summary>
        public event EventHandler SelectedIndexChanged;

        protected override Control CreateView()
        {
            return _combo;
        }

        internal override Size PreferredSize
        {
            get { return _combo.Size; }
        }
    }

    /// <summary>A text box; Text is its content and TextChanged is raised as the user types.</summary>
    public class TextBoxItem : BaseItem
    {
        private readonly TextBox _box = new TextBox { Width = 120 };

        /// <summary>Creates the item with its text box.</summary>
        public TextBoxItem()
        {
            _box.TextChanged += (s, e) => base.Text = _box.Text;
        }

        protected override Control CreateView()
        {
            return _box;
        }

        protected override void UpdateView(Control view)
        {
            base.UpdateView(view);
            if (_box.Text != Text) _box.Text = Text;
        }

        internal override Size PreferredSize
        {
            get { return _box.Size; }
        }
    }
}
