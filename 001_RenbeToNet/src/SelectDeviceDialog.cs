using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// Lets the user pick one of the listed devices.
    /// </summary>
    public class SelectDeviceDialog : Form
    {
        private ListBox lstDevices;
        private Button cmdOK;
        private Button cmdCancel;

        /// <summary>
        /// A dialog listing the devices.
        /// </summary>
        public SelectDeviceDialog(IEnumerable<string> devices)
        {
            Text = "Select Device";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 230);

            lstDevices = new ListBox() { Location = new Point(10, 10), Size = new Size(300, 170) };
            foreach (var d in devices)
            {
                lstDevices.Items.Add(d);
            }
            cmdOK = new Button() { Text = "OK", Location = new Point(150, 192), Size = new Size(75, 26), DialogResult = DialogResult.OK, Enabled = false };
            cmdCancel = new Button() { Text = "Cancel", Location = new Point(235, 192), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            // OK needs a selection; a double click on a device chooses it.
            lstDevices.SelectedIndexChanged += (s, e) => cmdOK.Enabled = lstDevices.SelectedIndex >= 0;
            lstDevices.DoubleClick += (s, e) =>
            {
                if (lstDevices.SelectedIndex >= 0)
                {
                    DialogResult = DialogResult.OK;
                }
            };
            Controls.Add(lstDevices);
            Controls.Add(cmdOK);
            Controls.Add(cmdCancel);
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
        }

        /// <summary>
        /// The chosen device; null when none is selected.
        /// </summary>
        public string SelectedDevice
        {
            get { return lstDevices.SelectedItem as string; }
        }
    }
}
