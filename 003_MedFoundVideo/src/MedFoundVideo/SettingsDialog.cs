/*
 * A fixed-size form with a quality slider from 0 to 100, a label that echoes the slider value, a
 * hardware-encoding checkbox and an OK button. The constructor stores the starting values and then
 * builds the controls in Init. Event handlers keep the two fields in step with the controls, and
 * Value and HardwareEncodingEnabled expose those fields after the form closes. Only the OK button
 * sets DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MedFoundVideo
{
	internal class SettingsDialog : Form
	{
		/// <summary>
		/// The fields must be set before Init runs, because Init copies them into the controls. If
		/// Init throws, the partly built form is disposed and the exception is rethrown.
		/// </summary>
		public SettingsDialog(int value, bool hardwareEncoding)
		{
			try
			{
				this.__value = value;
				this.__hardwareEncodingEnabled = hardwareEncoding;
				this.Init();
				base.DialogResult = DialogResult.None;
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Scroll fires on user moves but not when Init assigns Value in code, which is why Init
		/// sets the label text itself.
		/// </summary>
		public void trackBar1_Scroll(object sender, EventArgs e)
		{
			int value = this._trackBar1.Value;
			this._label2.Text = value.ToString();
			this.__value = this._trackBar1.Value;
		}

		public void button1_Click(object sender, EventArgs e)
		{
			// Assigning DialogResult on a modally shown form closes it.
			base.DialogResult = DialogResult.OK;
		}

		public void checkBox1_checkChanged(object sender, EventArgs e)
		{
			this.__hardwareEncodingEnabled = this._checkBox1.Checked;
		}

		public int Value
		{
			get
			{
				return this.__value;
			}
		}

		public void Init()
		{
			this._label1 = new Label();
			this._trackBar1 = new TrackBar();
			this._label2 = new Label();
			this._button1 = new Button();
			this._checkBox1 = new CheckBox();
			this._label1.AutoSize = true;
			this._label1.Location = new Point(12, 18);
			this._label1.Size = new Size(46, 13);
			this._label1.TabIndex = 0;
			this._label1.Text = "Quality:";
			this._trackBar1.Location = new Point(64, 12);
			// Minimum stays at its default of 0, so the range is 0 to 100, and assigning a Value
			// outside that range throws ArgumentOutOfRangeException.
			this._trackBar1.Maximum = 100;
			this._trackBar1.Size = new Size(317, 32);
			this._trackBar1.TabIndex = 1;
			this._trackBar1.TickFrequency = 2;
			this._trackBar1.Scroll += this.trackBar1_Scroll;
			// Value is assigned after Maximum because the default Maximum of 10 would reject a
			// stored quality such as 50.
			this._trackBar1.Value = this.__value;
			this._label2.AutoSize = true;
			this._label2.Location = new Point(387, 18);
			this._label2.Size = new Size(13, 13);
			this._label2.TabIndex = 3;
			int value = this.__value;
			this._label2.Text = value.ToString();
			this._checkBox1.Text = "Hardware encoding";
			this._checkBox1.Location = new Point(12, 96);
			this._checkBox1.TabIndex = 2;
			this._checkBox1.AutoSize = true;
			this._checkBox1.Checked = this.__hardwareEncodingEnabled;
			this._checkBox1.CheckedChanged += this.checkBox1_checkChanged;
			this._button1.Location = new Point(325, 94);
			this._button1.Size = new Size(75, 23);
			this._button1.TabIndex = 4;
			this._button1.Text = "OK";
			this._button1.UseVisualStyleBackColor = true;
			this._button1.Click += this.button1_Click;
			// Scaling is based on a 6 × 13 font cell, so the pixel positions below grow with the
			// system font.
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(417, 129);
			base.Controls.Add(this._button1);
			base.Controls.Add(this._label2);
			base.Controls.Add(this._trackBar1);
			base.Controls.Add(this._checkBox1);
			base.Controls.Add(this._label1);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			// Combined with the hidden minimize and maximize boxes, this border keeps the form
			// from being resized.
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.Text = "H264-Settings";
		}

		public bool HardwareEncodingEnabled
		{
			get
			{
				return this.__hardwareEncodingEnabled;
			}
		}

		private Label _label1;

		private TrackBar _trackBar1;

		private Label _label2;

		private Button _button1;

		private CheckBox _checkBox1;

		private int __value;

		private bool __hardwareEncodingEnabled;
	}
}
