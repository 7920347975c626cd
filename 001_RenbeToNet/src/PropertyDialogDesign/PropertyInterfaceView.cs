using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RenbeTo.Net;

namespace PropertyDialogDesign
{
    /// <summary>
    /// Value view of a row. Its Tag holds the PropertyInterface it edits; ValueChanged is raised
    /// when the user changed the value (or pushed the button).
    /// </summary>
    class PropertyInterfaceView : UserControl
    {
        /// <summary>
        /// Raised on a change made by the user.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Creates an empty view sized to its content.
        /// </summary>
        public PropertyInterfaceView()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        protected void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Puts the editing control into the view and makes its caption empty: the row's
        /// PropertyLabel names the value.
        /// </summary>
        protected void SetContent(Control ctrl)
        {
            ctrl.Text = string.Empty;
            ctrl.Location = new Point(0, 0);
            ctrl.Parent = this;
        }
    }

    /// <summary>
    /// Row view for a value chosen from a list of strings.
    /// </summary>
    class MapStringView : PropertyInterfaceView
    {
        private MapStringsControl _ctrl = new MapStringsControl();

        /// <summary>
        /// Creates the view with the strings to choose from.
        /// </summary>
        public MapStringView(IEnumerable<string> items)
        {
            _ctrl.Items = items;
            SetContent(_ctrl);
            _ctrl.SelectedItemChanged += (s, e) => OnValueChanged();
        }

        /// <summary>
        /// The selected string.
        /// </summary>
        public string Value
        {
            get { return _ctrl.Value; }
            set { _ctrl.Value = value; }
        }
    }

    /// <summary>
    /// Row view for an absolute value, with slider and typed input (shutter fractions for the
    /// exposure).
    /// </summary>
    class AbsoluteValueView : PropertyInterfaceView
    {
        private AbsoluteValueControl _ctrl;
        private double _value;

        /// <summary>
        /// Creates the view for the interface's range, unit and scale.
        /// </summary>
        public AbsoluteValueView(ImageSource.AbsoluetValueInterface itf)
        {
            _ctrl = itf.Element.Property.ID == ImageSource.PropertyID.Exposure ? new AbsoluteValueControlExposureCtrl() : new AbsoluteValueControl();
            _ctrl.Unit = itf.Unit;
            _ctrl.DimFunction = itf.DimFunction;
            _ctrl.Minimum = itf.Minimum;
            _ctrl.Maximum = itf.Maximum;
            SetContent(_ctrl);
            _ctrl.ValueChanged += (s, e) =>
            {
                _value = _ctrl.Value;
                OnValueChanged();
            };
        }

        /// <summary>
        /// The value, in the interface's unit. Setting it moves slider and box to it.
        /// </summary>
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _ctrl.SliderValue = value;
                _ctrl.NumericUpDownValue = Math.Min(_ctrl.Maximum, Math.Max(_ctrl.Minimum, value));
            }
        }
    }

    /// <summary>
    /// Row view for an integer range value.
    /// </summary>
    class RangeValueView : PropertyInterfaceView
    {
        private RangeControl _ctrl = new RangeControl();

        /// <summary>
        /// Creates the view for the interface's range.
        /// </summary>
        public RangeValueView(ImageSource.RangeInterface itf)
        {
            _ctrl.Minimum = itf.Minimum;
            _ctrl.Maximum = itf.Maximum;
            SetContent(_ctrl);
            _ctrl.ValueChanged += (s, e) => OnValueChanged();
        }

        /// <summary>
        /// The value shown.
        /// </summary>
        public int Value
        {
            get { return _ctrl.Value; }
            set { _ctrl.Value = value; }
        }
    }

    /// <summary>
    /// Row view for an on/off switch.
    /// </summary>
    class SwitchView : PropertyInterfaceView
    {
        private SwitchControl _ctrl = new SwitchControl();

        /// <summary>
        /// Creates the view.
        /// </summary>
        public SwitchView()
        {
            SetContent(_ctrl);
            _ctrl.CheckedChanged += (s, e) => OnValueChanged();
        }

        /// <summary>
        /// The switch state.
        /// </summary>
        public bool Switch
        {
            get { return _ctrl.Checked; }
            set { _ctrl.Checked = value; }
        }
    }

    /// <summary>
    /// A view holding one push button; Text is the button's caption and a click raises
    /// ValueChanged.
    /// </summary>
    class ButtonControl : PropertyInterfaceView
    {
        private PushControl _button = new PushControl();

        /// <summary>
        /// Creates the button.
        /// </summary>
        public ButtonControl()
        {
            SetContent(_button);
            _button.Pushed += (s, e) => OnValueChanged();
        }

        /// <summary>
        /// The button's caption.
        /// </summary>
        public override string Text
        {
            get { return _button.Text; }
            set { _button.Text = value; }
        }
    }

    /// <summary>
    /// Row view for a push button interface.
    /// </summary>
    class ButtonView : ButtonControl
    {
    }
}
