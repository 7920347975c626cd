/*
 * Provides a menu button whose drop-down holds a slider, a numeric field and an optional Auto
 * checkbox, hosted through a DotNetBar ItemContainer and ControlContainerItem. The nested
 * SliderCtrl stores its value as the slider's integer position, scaled by factor, and keeps the
 * numeric field in step with it. A shared skip flag stops the two change handlers from echoing
 * each other, and it keeps Value writes from raising ValueChanged. A user edit that moves the
 * slider ends in the slider's handler, which raises ValueChanged, while each checkbox toggle
 * raises AutoChanged. The outer button forwards its range, value and auto properties to the
 * SliderCtrl and re-raises both events with itself as sender.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace RenbeTo.Net
{
    public class MenuAbsoluteSliderButton : MenuButton, PluginInterface.IMenuAbsSliderButton
    {
        /// <summary>
        /// Pairs a slider and a numeric field, with an optional Auto checkbox that locks both, and
        /// exposes them as one double Value.
        /// </summary>
        public class SliderCtrl : UserControl
        {
            #region Constructor
            private System.Windows.Forms.CheckBox chkAuto;
            private System.Windows.Forms.TrackBar trackBar1;
            private System.Windows.Forms.NumericUpDown numericUpDown1;
            private System.Windows.Forms.Label label1;
            /// <summary>
            /// Scale between Value and slider positions: position 123456 reads as 1.23456, so the
            /// slider moves in steps of 0.00001.
            /// </summary>
            private const int factor = 100000;
            /// <summary>
            /// Builds and places the child controls and hooks the field's handler; the constructor
            /// calls it first, then sets the ranges and hooks the slider and checkbox handlers.
            /// </summary>
            private void InitializeComponent()
            {
                this.trackBar1 = new System.Windows.Forms.TrackBar();
                this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
                this.label1 = new System.Windows.Forms.Label();
                ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
                this.SuspendLayout();
                // 
                // trackBar1
                // 
                this.trackBar1.Location = new System.Drawing.Point(0, 3);
                this.trackBar1.Name = "trackBar1";
                this.trackBar1.Size = new System.Drawing.Size(165, 45);
                this.trackBar1.TabIndex = 3;
                this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
                this.trackBar1.Value = 5;
                // 
                // numericUpDown1
                // 
                this.numericUpDown1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                this.numericUpDown1.DecimalPlaces = 4;
                this.numericUpDown1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.numericUpDown1.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
                this.numericUpDown1.Location = new System.Drawing.Point(170, 3);
                this.numericUpDown1.Name = "numericUpDown1";
                this.numericUpDown1.Size = new System.Drawing.Size(64, 22);
                this.numericUpDown1.TabIndex = 4;
                this.numericUpDown1.ThousandsSeparator = true;
                this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
                // 
                // label1
                // 
                this.label1.AutoSize = true;
                this.label1.Location = new System.Drawing.Point(-35, 5);
                this.label1.Name = "label1";
                this.label1.Size = new System.Drawing.Size(35, 13);
                this.label1.TabIndex = 3;
                this.label1.Text = " ";
                // 
                // chkAuto
                // 
                chkAuto = new CheckBox();
                chkAuto.Location = new System.Drawing.Point(240, 5);
                chkAuto.Text = "Auto";
                chkAuto.AutoSize = true;
                // 
                // RangeControl
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.Controls.Add(this.label1);
                this.Controls.Add(this.numericUpDown1);
                this.Controls.Add(this.trackBar1);
                this.Controls.Add(chkAuto);
                this.Name = "RangeControl";
                this.Size = new System.Drawing.Size(300, 29);
                this.BackColor = SystemColors.ControlLightLight;
                ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
                this.ResumeLayout(false);
                this.PerformLayout();
            }

            /// <summary>
            /// Width without the checkbox, scaled for DPI: with a factor of 1.5 this gives 360 by
            /// 43, since 43.5 is truncated.
            /// </summary>
            public Size NormalSize { get { return new Size((int)(240 * DPI.ScalingFactor), (int)(29 * DPI.ScalingFactor)); } }
            public Size ExtendedSize
            {
                get
                {
                    // Leaves room for the checkbox by adding its scaled width to a base of 250.
                    return new Size((int)(250 * DPI.ScalingFactor + chkAuto.Width * DPI.ScalingFactor), (int)(29 * DPI.ScalingFactor));
                    
                }
            }

            /// <summary>
            /// Raised from the slider's handler after a user change has been copied into the field.
            /// </summary>
            public event EventHandler ValueChanged;
            protected void OnValueChanged()
            {
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            }

            /// <summary>
            /// Raised after each change of the checkbox's state, whether clicked or set through
            /// AutoValue.
            /// </summary>
            public event EventHandler AutoChanged;
            protected void OnAutoChanged()
            {
                if (AutoChanged != null) AutoChanged(this, EventArgs.Empty);
            }

            /// <summary>
            /// Starts true to match the visible checkbox, so HasAuto = false is the first write
            /// that hides it and shrinks the control.
            /// </summary>
            private bool _hasAuto = true;

            public SliderCtrl()
            {
                InitializeComponent();
                // Slider limits are in scaled units, so these make Minimum and Maximum read as
                // -100 and 100.
                trackBar1.Minimum = -10000000;
                trackBar1.Maximum = 10000000;
                trackBar1.ValueChanged += new EventHandler(this.trackBar1_ValueChanged);
                numericUpDown1.Minimum = Convert.ToDecimal(-10000000);
                numericUpDown1.Maximum = Convert.ToDecimal(10000000);
                chkAuto.CheckedChanged += chkAuto_CheckedChanged;
            }

            /// <summary>
            /// Reapplies the state through AutoValue to enable or disable the slider and field; its
            /// write back to chkAuto.Checked finds no change, so this runs once per toggle.
            /// </summary>
            private void chkAuto_CheckedChanged(object sender, EventArgs e)
            {
                AutoValue = chkAuto.Checked;
                OnAutoChanged();
            }
            #endregion

            /// <summary>
            /// Set just before a programmatic write to the other control so that control's handler
            /// skips syncing; each handler clears it on exit, so one setting covers one handler
            /// run.
            /// </summary>
            private bool skip;
            private void numericUpDown1_ValueChanged(object sender, EventArgs e)
            {
                if (!this.skip)
                {
                    try
                    {
                        double dval = (double)(double)this.numericUpDown1.Value;
                        // Scales the field value by factor and clamps it to the scaled range
                        // before moving the slider, so 0.5 becomes 50000 and a value above Maximum
                        // is pinned to the top. The slider's own change handler then runs with
                        // skip false, writes the value back and raises ValueChanged, which is how
                        // a typed value gets snapped to the slider's resolution.
                        this.trackBar1.Value = Math.Min((int)(Maximum * factor), Math.Max((int)(Minimum * factor), (int)(dval * factor)));
                    }
                    catch
                    {

                    }
                }
                this.skip = false;
            }

            public double Value
            {
                get
                {
                    // Converts the slider position back, so position 50000 returns 0.5.
                    return Math.Round((double)this.trackBar1.Value / (double)factor, 6);
                }
                set
                {
                    // Keeps the slider's handler from writing the field or raising ValueChanged
                    // for this programmatic change.
                    this.skip = true;
                    double dval = Math.Round(value, 6);
                    this.trackBar1.Value = Math.Min((int)(Maximum * factor), Math.Max((int)(Minimum * factor), (int)(dval * factor)));
                    // The flag is set again because the slider's handler has already cleared it.
                    // If the slider value did not change, no handler ran and the flag is still set
                    // from before. The field gets the value clamped to its range, like the slider,
                    // since a value outside it throws. A write that changes nothing runs no
                    // handler, so the flag is cleared at the end for the user's next change.
                    this.skip = true;
                    this.numericUpDown1.Value = Math.Min(numericUpDown1.Maximum, Math.Max(numericUpDown1.Minimum, Convert.ToDecimal(dval)));
                    this.skip = false;
                }
            }

            /// <summary>
            /// Copies Value, clamped to Minimum and Maximum, into the field and then raises
            /// ValueChanged. The field's handler then writes the slider back, and when that lands
            /// on the same position no further event follows. If the field write throws, the catch
            /// skips ValueChanged as well.
            /// </summary>
            private void trackBar1_ValueChanged(object sender, System.EventArgs e)
            {
                if (!this.skip)
                {
                    double value = Math.Round(Value, 6);
                    try
                    {
                        this.numericUpDown1.Value = Convert.ToDecimal(Math.Min(Maximum, Math.Max(Minimum, value)));
                        OnValueChanged();
                    }
                    catch
                    {
                        
                    }
                   
                }
                this.skip = false;
            }

            /// <summary>
            /// Sets the field's limit to the rounded value and the slider's to that value times
            /// factor, so -2.5 puts the slider limit at -250000.
            /// </summary>
            public double Minimum
            {
                get { return (double)trackBar1.Minimum / factor; }
                set
                {
                    double dval = Math.Round(value, 6);
                    this.numericUpDown1.Minimum = Convert.ToDecimal(dval);
                    this.trackBar1.Minimum = (int)(dval * factor);
                }
            }

            /// <summary>
            /// Scaled the same way as Minimum, so 2.5 becomes a slider limit of 250000.
            /// </summary>
            public double Maximum
            {
                get { return (double)trackBar1.Maximum / factor; }
                set
                {
                    double dval = Math.Round(value, 6);
                    this.numericUpDown1.Maximum = Convert.ToDecimal(dval);
                    this.trackBar1.Maximum = (int)(dval * factor);
                }
            }

            public bool HasAuto
            {
                get { return _hasAuto; }
                // Only a real change resizes, switching between ExtendedSize with the checkbox and
                // NormalSize without it.
                set
                {
                    if (value != _hasAuto)
                    {
                        _hasAuto = value;
                        chkAuto.Enabled = _hasAuto;
                        chkAuto.Visible = _hasAuto;
                        this.Size = _hasAuto ? ExtendedSize : NormalSize;
                    }
                }
            }
            public bool AutoValue
            {
                get
                {
                    return chkAuto.Checked;
                }

                // While true, the slider and field are disabled so the value can't be edited.
                // Setting a new state also fires CheckedChanged on the checkbox, so AutoChanged is
                // raised for programmatic changes too.
                set
                {
                    trackBar1.Enabled = !value;
                    numericUpDown1.Enabled = !value;
                    chkAuto.Checked = value;
                }
            }
        }

        /// <summary>
        /// The single hosted control; the outer range, value and auto properties read and write it
        /// directly.
        /// </summary>
        SliderCtrl _sliderItem;

        /// <summary>
        /// Places the SliderCtrl in a ControlContainerItem inside an ItemContainer that becomes the
        /// button's only sub-item, so it shows as the button's pop-up. HasAuto is set false, which
        /// hides the checkbox and gives the control its normal size.
        /// </summary>
        public MenuAbsoluteSliderButton(string name)
            : base(name)
        {
            //All of these classes comes from the DotNetBar-2 /Ribbon parts and therefore have their own
            //set of containingfunctions different from the elements in a ContextMenuStrip
            //The best what I could find to fit this is ItemContainer...

            ItemContainer itemContainer = new DevComponents.DotNetBar.ItemContainer();
            ControlContainerItem ctrlContainer = new ControlContainerItem();

            _sliderItem = new SliderCtrl();
            _sliderItem.HasAuto = false;
            _sliderItem.ValueChanged += (s, e) =>
            {
                OnValueChanged();
            };
            _sliderItem.AutoChanged += (s, e) =>
            {
                OnAutoChanged();
            };

            itemContainer.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            itemContainer.SubItems.AddRange(new BaseItem[] { ctrlContainer });
            itemContainer.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;

            ctrlContainer.AllowItemResize = true;
            ctrlContainer.MenuVisibility = DevComponents.DotNetBar.eMenuVisibility.VisibleAlways;
            ctrlContainer.Control = _sliderItem;

            // Gives the slider control focus each time the pop-up opens.
            PopupOpen += (s, e) => { _sliderItem.Focus(); };

            base.AutoExpandOnClick = true;
            this.CanCustomize = false;
            base.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            base.ButtonImagePosition = PluginInterface.ImagePosition.Left;
            base.RibbonWordWrap = false;
            base.ShowSubItems = false;
            base.SubItemsExpandWidth = 14;
            base.SubItems.AddRange(new BaseItem[] { itemContainer });
        }

        /// <summary>
        /// Limits are applied before the value so that the value is clamped to the new range.
        /// </summary>
        public void UpdateRangeProperty(int minimum, int maximum, int value)
        {
            _sliderItem.Minimum = minimum;
            _sliderItem.Maximum = maximum;
            _sliderItem.Value = value;
        }

        #region IMenuSliderButton Members

        public double Minimum
        {
            get { return _sliderItem.Minimum; }
            set { _sliderItem.Minimum = value; }
        }
        public double Maximum
        {
            get { return _sliderItem.Maximum; }
            set { _sliderItem.Maximum = value; }
        }

        public double Value
        {
            get { return _sliderItem.Value; }
            set
            {
                _sliderItem.Value = value;
                // Also stores the number's text as the control's Text.
                _sliderItem.Text = value.ToString();
            }
        }

        public bool HasAuto
        {
            get { return _sliderItem.HasAuto; }
            set { _sliderItem.HasAuto = value; }
        }
        public bool AutoValue
        {
            get { return _sliderItem.AutoValue; }
            set
            {
                _sliderItem.AutoValue = value;
            }
        }
        #endregion
        /// <summary>
        /// Explicit interface members expose the base button's Click and Image to plugin code.
        /// </summary>
        event EventHandler PluginInterface.IMenuButton.Click
        {
            add { base.Click += value; }
            remove { base.Click -= value; }
        }
        Image PluginInterface.IMenuButton.Image
        {
            get { return base.Image; }
            set { base.Image = value; }
        }

        /// <summary>
        /// Re-raised from the SliderCtrl's event with this button as sender, so subscribers see the
        /// menu button rather than the inner control.
        /// </summary>
        public event EventHandler ValueChanged;
        protected void OnValueChanged()
        {
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
        }

        public event EventHandler AutoChanged;
        protected void OnAutoChanged()
        {
            if (AutoChanged != null) AutoChanged(this, EventArgs.Empty);
        }
    }
}
