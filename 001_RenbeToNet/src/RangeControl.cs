using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// Label, slider and spin box for an integer value in [Minimum, Maximum]. Slider and box follow
    /// each other; a change made by the user raises ValueChanged, a Value set from code does not.
    /// </summary>
    public class RangeControl : UserControl, IPropertyControl
    {
        private TrackBar trackBar1;
        private NumericUpDown numericUpDown1;
        private Label label1;

        /// <summary>
        /// Set while one control is moved to follow the other or to a value from code, so the
        /// handler that move triggers does nothing.
        /// </summary>
        private bool skip;

        /// <summary>
        /// Raised when the user moves the slider or changes the box.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Creates the control with the range 0..100.
        /// </summary>
        public RangeControl()
        {
            InitializeComponent();
            trackBar1.ValueChanged += trackBar1_ValueChanged;
            numericUpDown1.ValueChanged += numericUpDown1_ValueChanged;
        }

        protected void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            if (skip)
                return;
            skip = true;
            numericUpDown1.Value = trackBar1.Value;
            skip = false;
            OnValueChanged();
        }

        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            if (skip)
                return;
            skip = true;
            trackBar1.Value = (int)numericUpDown1.Value;
            skip = false;
            OnValueChanged();
        }

        /// <summary>
        /// Lower bound of slider and box.
        /// </summary>
        public int Minimum
        {
            get { return trackBar1.Minimum; }
            set
            {
                skip = true;
                trackBar1.Minimum = value;
                numericUpDown1.Minimum = trackBar1.Minimum;
                skip = false;
            }
        }

        /// <summary>
        /// Upper bound of slider and box.
        /// </summary>
        public int Maximum
        {
            get { return trackBar1.Maximum; }
            set
            {
                skip = true;
                trackBar1.Maximum = value;
                numericUpDown1.Maximum = trackBar1.Maximum;
                skip = false;
            }
        }

        /// <summary>
        /// The value shown. A value set from code is clamped to [Minimum, Maximum] and raises no
        /// ValueChanged.
        /// </summary>
        public int Value
        {
            get { return trackBar1.Value; }
            set
            {
                skip = true;
                trackBar1.Value = Math.Min(Maximum, Math.Max(Minimum, value));
                numericUpDown1.Value = trackBar1.Value;
                skip = false;
            }
        }

        /// <summary>
        /// The caption left of the slider.
        /// </summary>
        public override string Text
        {
            get { return label1.Text; }
            set { label1.Text = value; }
        }

        private void InitializeComponent()
        {
            this.trackBar1 = new TrackBar();
            this.numericUpDown1 = new NumericUpDown();
            this.label1 = new Label();
            ((ISupportInitialize)(this.trackBar1)).BeginInit();
            ((ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar1
            // 
            this.trackBar1.Location = new Point(116, 3);
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new Size(117, 45);
            this.trackBar1.TabIndex = 3;
            this.trackBar1.TickStyle = TickStyle.None;
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.BorderStyle = BorderStyle.None;
            this.numericUpDown1.Location = new Point(236, 3);
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new Size(80, 23);
            this.numericUpDown1.TabIndex = 4;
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
            // RangeControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.trackBar1);
            this.Name = "RangeControl";
            this.Size = new Size(320, 31);
            ((ISupportInitialize)(this.trackBar1)).EndInit();
            ((ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
