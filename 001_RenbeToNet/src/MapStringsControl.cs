using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// Label and drop-down list for a value chosen from a list of strings. A change of the
    /// selection, by the user or through Value, raises SelectedItemChanged.
    /// </summary>
    public class MapStringsControl : UserControl, IPropertyControl
    {
        private ComboBox comboBox1;
        private Label label1;

        /// <summary>
        /// Raised when the selected string changes.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Creates an empty list.
        /// </summary>
        public MapStringsControl()
        {
            InitializeComponent();
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedItemChanged != null)
                SelectedItemChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The strings to choose from; setting it replaces the list.
        /// </summary>
        public IEnumerable<string> Items
        {
            set
            {
                comboBox1.Items.Clear();
                comboBox1.Items.AddRange(value.ToArray());
            }
        }

        /// <summary>
        /// The selected string; null when nothing is selected. A string not in Items clears the
        /// selection.
        /// </summary>
        public string Value
        {
            get { return comboBox1.SelectedItem as string; }
            set { comboBox1.SelectedIndex = comboBox1.Items.IndexOf(value); }
        }

        /// <summary>
        /// The caption left of the list.
        /// </summary>
        public override string Text
        {
            get { return label1.Text; }
            set { label1.Text = value; }
        }

        private void InitializeComponent()
        {
            this.comboBox1 = new ComboBox();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.Location = new Point(116, 3);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(200, 21);
            this.comboBox1.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(-2, 5);
            this.label1.Name = "label1";
            this.label1.Size = new Size(35, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "label1";
            // 
            // MapStringsControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox1);
            this.Name = "MapStringsControl";
            this.Size = new Size(320, 29);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
