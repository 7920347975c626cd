using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ImageSource;

namespace RenbeTo.Net
{
    /// <summary>
    /// Asks for the video format (a size "WxH"), frame rate, video norm and input channel a
    /// device is to be started with. Lists the device lacks stay empty and disabled.
    /// </summary>
    public class DeviceDialog : Form
    {
        private ComboBox cboVideoformat;
        private ComboBox cboFramerate;
        private ComboBox cboVideonorm;
        private ComboBox cboInputChannel;

        /// <summary>
        /// A dialog showing the device's lists with its current settings selected.
        /// </summary>
        public DeviceDialog(VideoCaptureDevice device)
        {
            Text = device.ToString();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(330, 175);

            cboVideoformat = AddList(0, PropertyID.Videoformat.ToFriendlyString(), device.VideoformatAvailable,
                () => device.VideoformatObjects.Select(f => f.Width.ToString() + "x" + f.Height.ToString()).Distinct(),
                () => device.VideoFormatCurrrent != null ? device.VideoFormatCurrrent.Width.ToString() + "x" + device.VideoFormatCurrrent.Height.ToString() : null);
            cboFramerate = AddList(1, PropertyID.Framerate.ToFriendlyString(), device.FramerateAvailable,
                () => device.Framerates, () => device.Framerate);
            cboVideonorm = AddList(2, PropertyID.Videonorm.ToFriendlyString(), device.VideoNormAvailable,
                () => device.VideoNorms, () => device.VideoNorm);
            cboInputChannel = AddList(3, PropertyID.InputChannel.ToFriendlyString(), device.InputChannelAvailable,
                () => device.InputChannels, () => device.InputChannel);

            var cmdOK = new Button() { Text = "OK", Location = new Point(160, 140), Size = new Size(75, 26), DialogResult = DialogResult.OK };
            var cmdCancel = new Button() { Text = "Cancel", Location = new Point(245, 140), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            Controls.Add(cmdOK);
            Controls.Add(cmdCancel);
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
        }

        private ComboBox AddList(int row, string title, bool available, Func<System.Collections.Generic.IEnumerable<string>> items, Func<string> current)
        {
            Controls.Add(new Label() { Text = title, Location = new Point(10, 13 + row * 30), Size = new Size(120, 20) });
            var cbo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(135, 10 + row * 30), Size = new Size(185, 24), Enabled = available };
            if (available)
            {
                cbo.Items.AddRange(items().Cast<object>().ToArray());
                cbo.SelectedItem = current();
            }
            Controls.Add(cbo);
            return cbo;
        }

        /// <summary>Chosen video format size, "WxH"; empty when none.</summary>
        public string VideoFormat { get { return Selected(cboVideoformat); } }

        /// <summary>Chosen frame rate; empty when none.</summary>
        public string Framerate { get { return Selected(cboFramerate); } }

        /// <summary>Chosen video norm; empty when none.</summary>
        public string VideoNorm { get { return Selected(cboVideonorm); } }

        /// <summary>Chosen input channel; empty when none.</summary>
        public string InputChannel { get { return Selected(cboInputChannel); } }

        private static string Selected(ComboBox cbo)
        {
            return cbo.SelectedItem != null ? cbo.SelectedItem.ToString() : string.Empty;
        }
    }
}
