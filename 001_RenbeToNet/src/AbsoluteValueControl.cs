/*
 * Edits one double through a labelled slider and a numeric box that both run on integer positions
 * 0 to 100, mapping Minimum..Maximum onto them linearly or, when DimFunction is Exponential, by
 * natural logarithm. Typed text is parsed, clamped, stored in Value and pushed into both controls.
 * Slider and spinner changes go the other way, turning a position back into Value through
 * newSliderPos and snapValue. The _ignore flag keeps the change handlers from overwriting a typed
 * value while it is written back. Subclasses change snapping and display through snapValue and
 * getValueText.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace RenbeTo.Net
{
    /// <summary>
    /// Shows ValueText as the edit text, because NumericUpDown calls UpdateEditText whenever it
    /// refreshes its text, so the formatted number never appears; Unit is not read by this class.
    /// </summary>
    public class _CustomNumericUpDown : NumericUpDown
    {
        public string Unit { get; set; }
        public string ValueText { get; set; }

        protected override void UpdateEditText()
        {
            Text = ValueText;
        }
    }

    public class AbsoluteValueControl : UserControl, IAbsoluteValueControl, IPropertyControl
    {
        protected const int ABSVAL_SLIDER_MIN = 0;
        protected const int ABSVAL_SLIDER_MAX = 100;
        protected const int ABSVAL_SLIDER_TICKS = 100;

        private double _min;
        private double _max;

        private IContainer components;
        private CustomNumericUpDown numericUpDown1;
        private TrackBar trackBar1;
        private Label label1;

        public event EventHandler ValueChanged;

        protected void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }

        public AbsoluteValueControl()
        {
            InitializeComponent();
            // These limits last only until Minimum or Maximum is set, since those setters reset
            // the slider to 0 and 100.
            trackBar1.Minimum = -10000000;
            trackBar1.Maximum = 10000000;
            trackBar1.Scroll += trackBar1_Scroll;

            numericUpDown1.ValueChanged += numericUpDown1_ValueChanged;
            numericUpDown1.TextInput += numericUpDown1_TextInput;
        }

        public double Value { get; private set; }

        /// <summary>
        /// Set only while typed text is written back, so that setting numericUpDown1.Value there
        /// does not make numericUpDown1_ValueChanged recompute Value from the rounded position.
        /// </summary>
        private volatile bool _ignore = false;
        private string _inputText = String.Empty;

        /// <summary>
        /// A parsed entry keeps its exact value in Value, and only the two controls move to the
        /// nearest position. Text that does not parse changes nothing and raises no event.
        /// </summary>
        void numericUpDown1_TextInput(object sender, EventArgs e)
        {
            _ignore = true;
            double value = 0.0;
            if (parseValue(numericUpDown1.DisplayText, ref value))
            {
                Value = value;
                trackBar1.Value = getSliderPos(Value);
                numericUpDown1.Value = getSliderPos(Value);
                
                numericUpDown1.DisplayText = getValueText(Value) + " " + Unit;
                OnValueChanged();
            }
            _ignore = false;
        }

        void trackBar1_Scroll(object sender, EventArgs e)
        {
            if (_ignore)
                return;
            Value = newSliderPos((int)numericUpDown1.Value);
            numericUpDown1.Value = trackBar1.Value;
            numericUpDown1.DisplayText = getValueText(Value) + " " + Unit;

            OnValueChanged();
        }

        void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            if (_ignore)
                return;
            Value = newSliderPos((int)numericUpDown1.Value);
            numericUpDown1.DisplayText = getValueText(Value) + " " + Unit;

            // The positions differ only when the change came from the spinner itself, so this
            // moves the slider and raises ValueChanged; a change echoed from a scroll stops here.
            if (trackBar1.Value != (int)numericUpDown1.Value)
            {
                trackBar1.Value = (int)numericUpDown1.Value;
                OnValueChanged();
            }
        }

        /// <summary>
        /// Set/Get Value Range, in SI unit
        /// </summary>
        public double Minimum
        {
            get { return _min; }
            set
            {
                // Only the SI limit is stored, and the controls stay on positions 0..100;
                // getSliderPos reads both limits, so it maps against whatever pair is set at the
                // time.
                numericUpDown1.Minimum = ABSVAL_SLIDER_MIN;
                trackBar1.Minimum = ABSVAL_SLIDER_MIN;
                _min = value;
            }
        }

        /// <summary>
        /// Set/Get Value Range, in SI unit
        /// </summary>
        public double Maximum
        {
            get { return _max; }
            set
            {
                numericUpDown1.Maximum = ABSVAL_SLIDER_MAX;
                trackBar1.Maximum = ABSVAL_SLIDER_MAX;
                _max = value;
            }
        }

        /// <summary>
        /// Maps a value to the nearest position by its share of dim(max) - dim(min). Linear 0 to 10
        /// with value 2.5 gives 100 / 10 * 2.5 = 25; exponential 0.001 to 1 with value 0.01 gives
        /// (ln 0.01 - ln 0.001) / (ln 1 - ln 0.001) = 1/3, so 33. The result is clamped to 0..100,
        /// and any exception gives 0.
        /// </summary>
        private int getSliderPos(double value)
        {
            try
            {
                Func<double, double> dim;
                if (DimFunction == ImageSource.AbsoluteValueDimFunction.Exponential)
                    dim = (val) => Math.Log(val);
                else
                    dim = (val) => val;

                var min = Minimum;
                var max = Maximum;
                var current = value;
                var sl = dim(max) - dim(min);
                var ret = ABSVAL_SLIDER_TICKS / sl * (dim(current) - dim(min));

                ret = (int)(ret + 0.5);

                // int.MinValue can come from casting a result that is out of int range or not a
                // number; it is sent to the top position instead of being clamped to 0.
                if (ret == int.MinValue)
                {
                    ret = ABSVAL_SLIDER_TICKS;
                }

                // for exponential settings, it may occasional occur that an overflow happens. In this case, we simply return the maximum value
                return Math.Min(ABSVAL_SLIDER_MAX, Math.Max((int)(ret + 0.5), 0));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Inverse of getSliderPos: position 25 over linear 0 to 10 gives 2.5, and position 50 over
        /// exponential 0.001 to 1 gives exp(ln 0.001 + 0.5 * ln 1000) ≈ 0.0316. The result is
        /// clamped to Minimum..Maximum before snapValue, and any exception yields Minimum.
        /// </summary>
        private double newSliderPos(int pos)
        {
            try
            {
                Func<double, double> dim;
                Func<double, double> dim_inv;
                if (DimFunction == ImageSource.AbsoluteValueDimFunction.Exponential)
                {
                    dim = (val) => Math.Log(val);
                    dim_inv = (val) => Math.Exp(val);
                }
                else
                {
                    dim = (val) => val;
                    dim_inv = (val) => val;
                }

                var min = Minimum;
                var max = Maximum;
                var sl = dim(max) - dim(min);
                var ret = dim_inv(dim(min) + (sl / ABSVAL_SLIDER_TICKS) * pos);
                if (ret > max)
                    ret = max;
                if (ret < min)
                    ret = min;
                return snapValue(ret);
            }
            catch
            {
                return Minimum;
            }
        }

        protected virtual double snapValue(double value)
        {
            return value;
        }

        protected virtual String getValueText(double x)
        {
            return Math.Round(x, 3).ToString();
        }

        /// <summary>
        /// Reading returns the value of the slider position, so it is quantized to a step; writing
        /// moves only the slider and neither changes Value nor raises ValueChanged.
        /// </summary>
        public double SliderValue
        {
            get { return newSliderPos(trackBar1.Value); }
            set
            {
                var sp = getSliderPos(value);
                trackBar1.Value = sp;
            }
        }

        public double NumericUpDownValue
        {
            get { return newSliderPos(trackBar1.Value); }
            // Rounds to a position first and shows the text for that position's value, so the box
            // shows what the slider can hold, not the exact input.
            set
            {
                var sp = getSliderPos(value);
                numericUpDown1.DisplayText = getValueText(newSliderPos(sp)) + " " + Unit;
                numericUpDown1.Value = sp;
            }
        }


        /// <summary>
        /// Set/Get SI unit, f.E. "m", or "s"
        /// </summary>
        public string Unit { get; set; }
        public ImageSource.AbsoluteValueDimFunction DimFunction { get; set; }

        public override string Text
        {
            get { return label1.Text; }
            set { label1.Text = value; }
        }

        /// <summary>
        /// Accepts a decimal number or an integer fraction such as 1/250 (0.004) and clamps it to
        /// Minimum..Maximum; on failure it returns false and result is left untouched.
        /// </summary>
        private bool parseValue(string str, ref double result)
        {
            var unit = Unit == null ? string.Empty : Unit;
            // Trim strips any leading or trailing characters that occur in Unit, not Unit as a
            // whole: with Unit "ms", "20 ms" becomes "20 ", and number parsing accepts the
            // trailing space.
            var tmp = str.Trim(unit.ToArray());
            var ind = tmp.IndexOf('/');
            
            double value = 0;

            bool parsed = false;

            if (ind >= 0)
            {
                var f1 = tmp.Substring(0, ind);
                var f2 = tmp.Substring(ind + 1);

                try
                {
                    var f1Value = Convert.ToInt32(f1);
                    var f2Value = Convert.ToInt32(f2);

                    if (f2Value != 0)
                    {
                        value = f1Value;
                        value /= f2Value;
                        parsed = true;
                    }
                }
                catch { }
            }
            else
            {
                try
                {
                    value = Convert.ToDouble(tmp);
                    parsed = true;
                }
                catch { }
            }

            if (parsed)
            {
                try
                {
                    value = Math.Min(value, Maximum);
                    value = Math.Max(value, Minimum);

                    result = value;
                    return true;
                }
                catch { }
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.numericUpDown1 = new CustomNumericUpDown();
            this.trackBar1 = new TrackBar();
            this.label1 = new Label();
            ((ISupportInitialize)(this.trackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.BorderStyle = BorderStyle.None;
            this.numericUpDown1.AutoScaleMode = AutoScaleMode.Dpi;
            this.numericUpDown1.AutoSize = false;
            this.numericUpDown1.Location = new Point(236, 3);
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new Size(80, 23);
            this.numericUpDown1.TabIndex = 4;
            // 
            // trackBar1
            // 
            this.trackBar1.Location = new Point(116, 3);
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new Size(117, 45);
            this.trackBar1.TabIndex = 3;
            this.trackBar1.TickStyle = TickStyle.None;
            this.trackBar1.Value = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(-2, 5);
            this.label1.Name = "label1";
            this.label1.Size = new Size(35, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "label1";
            // 
            // AbsoluteValueControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.trackBar1);
            this.Name = "AbsoluteValueControl";
            this.Size = new Size(320, 31);
            ((ISupportInitialize)(this.trackBar1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
