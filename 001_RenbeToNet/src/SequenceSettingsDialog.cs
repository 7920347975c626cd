/*
 * Shows a SequenceSettings object in a two-column table of controls and copies the edited values
 * back into that same object only when OK is clicked; Cancel leaves it untouched. The constructor
 * builds the rows through AddRow and then calls ShowSettings, so every control exists before
 * values are put into it. Store relies on the file name parts list holding one entry per
 * Attributes element, in the order ShowSettings added them. The hotkey is kept in a field, because
 * the read-only text box only shows the key's name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// Edits the image sequence settings: target folder, file name prefix and parts, image
    /// format, interval, end of the sequence and the hotkey. OK writes them back.
    /// </summary>
    public class SequenceSettingsDialog : Form
    {
        /// <summary>
        /// Names of the ImageFormat properties offered as formats.
        /// </summary>
        private static readonly string[] FORMATS = { "Png", "Jpeg", "Bmp", "Tiff", "Gif" };

        /// <summary>
        /// Edited in place: Store writes into the object the caller passed in, not into a copy.
        /// </summary>
        private readonly SequenceSettings _settings;
        private readonly TableLayoutPanel _table;
        private readonly TextBox _targetDir = new TextBox() { Width = 260 };
        private readonly TextBox _prefix = new TextBox() { Width = 260 };
        private readonly ComboBox _format = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly CheckedListBox _attributes = new CheckedListBox() { Width = 260, Height = 60, CheckOnClick = true };
        /// <summary>
        /// These ranges bound what can be shown. Loaded settings must lie inside them, because
        /// NumericUpDown.Value throws on values outside Minimum..Maximum; for example, an
        /// IntervallSeconds of 75 would throw.
        /// </summary>
        private readonly NumericUpDown _intervalMinutes = new NumericUpDown() { Maximum = 1440, Width = 60 };
        private readonly NumericUpDown _intervalSeconds = new NumericUpDown() { Maximum = 59, Width = 60 };
        private readonly CheckBox _endAfterFramesEnabled = new CheckBox() { Text = "End after images", AutoSize = true };
        private readonly NumericUpDown _endAfterFrames = new NumericUpDown() { Minimum = 1, Maximum = 1000000, Width = 80 };
        private readonly CheckBox _endAfterIntervallEnabled = new CheckBox() { Text = "End after time", AutoSize = true };
        private readonly NumericUpDown _endAfterMinutes = new NumericUpDown() { Maximum = 100000, Width = 60 };
        private readonly NumericUpDown _endAfterSeconds = new NumericUpDown() { Maximum = 59, Width = 60 };
        private readonly TextBox _hotKey = new TextBox() { ReadOnly = true, Width = 120 };
        /// <summary>
        /// Holds the chosen key. ShowSettings and HotKey_KeyDown set it, and Store writes it back.
        /// </summary>
        private Keys _hotKeyValue;

        /// <summary>
        /// Shows the given settings; OK stores the edits in them.
        /// </summary>
        public SequenceSettingsDialog(SequenceSettings settings)
        {
            _settings = settings;
            Text = "Image sequence settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // With two columns, each AddRow call fills exactly one row: a caption control in the
            // first column and a flow panel of controls in the second.
            _table = new TableLayoutPanel() { ColumnCount = 2, AutoSize = true, Padding = new Padding(8), Location = new Point(0, 0) };

            var browse = new Button() { Text = "...", Width = 30 };
            browse.Click += Browse_Click;
            AddRow("Target folder", _targetDir, browse);
            AddRow("File name prefix", _prefix);
            AddRow("File name parts", _attributes);
            _format.Items.AddRange(FORMATS);
            AddRow("Image format", _format);
            AddRow("Interval (min, s)", _intervalMinutes, _intervalSeconds);
            AddRow(_endAfterFramesEnabled, _endAfterFrames);
            AddRow(_endAfterIntervallEnabled, _endAfterMinutes, _endAfterSeconds);
            _hotKey.KeyDown += HotKey_KeyDown;
            AddRow("Hotkey (press a key)", _hotKey);

            var ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            // Store runs on the click, before the form closes with DialogResult OK. Cancel has no
            // handler, so nothing is written back.
            ok.Click += (s, e) => Store();
            var cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // An empty label takes the caption column, so the buttons line up with the other rows'
            // controls.
            AddRow(new Label(), ok, cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(_table);

            ShowSettings(settings);
        }

        private void AddRow(string label, params Control[] controls)
        {
            AddRow(new Label() { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, controls);
        }

        private void AddRow(Control first, params Control[] controls)
        {
            // Turning off wrapping keeps a row's controls on one line, such as minutes and seconds
            // side by side.
            var flow = new FlowLayoutPanel() { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            flow.Controls.AddRange(controls);
            _table.Controls.Add(first);
            _table.Controls.Add(flow);
        }

        /// <summary>
        /// Puts the settings into the controls.
        /// </summary>
        private void ShowSettings(SequenceSettings settings)
        {
            _targetDir.Text = settings.TargetDir;
            _prefix.Text = settings.FilenamePrefix;
            foreach (var attr in settings.Attributes)
            {
                // Item i of this list matches Attributes[i]; Store reads the check marks back by
                // that index.
                _attributes.Items.Add(attr.Kind, attr.Enabled);
            }
            // A format name not in FORMATS gives IndexOf -1. That becomes index 0, so Png is
            // selected, and OK then stores Png.
            _format.SelectedIndex = Math.Max(0, Array.IndexOf(FORMATS, settings.ImageFormatName));
            _intervalMinutes.Value = settings.IntervallMinutes;
            _intervalSeconds.Value = settings.IntervallSeconds;
            _endAfterFramesEnabled.Checked = settings.EndAfterFramesEnabled;
            _endAfterFrames.Value = settings.EndAfterFrames;
            _endAfterIntervallEnabled.Checked = settings.EndAfterIntervallEnabled;
            _endAfterMinutes.Value = settings.EndAfterMinutes;
            _endAfterSeconds.Value = settings.EndAfterSeconds;
            _hotKeyValue = settings.HotKey;
            _hotKey.Text = _hotKeyValue.ToString();
        }

        /// <summary>
        /// Writes the controls' values into the settings.
        /// </summary>
        private void Store()
        {
            _settings.TargetDir = _targetDir.Text;
            _settings.FilenamePrefix = _prefix.Text;
            for (int i = 0; i < _settings.Attributes.Length; i++)
            {
                _settings.Attributes[i].Enabled = _attributes.GetItemChecked(i);
            }
            // The ImageFormatName setter turns this name back into an ImageFormat.
            _settings.ImageFormatName = FORMATS[_format.SelectedIndex];
            // NumericUpDown.Value is a decimal, and the cast to int drops any fraction.
            _settings.IntervallMinutes = (int)_intervalMinutes.Value;
            _settings.IntervallSeconds = (int)_intervalSeconds.Value;
            _settings.EndAfterFramesEnabled = _endAfterFramesEnabled.Checked;
            _settings.EndAfterFrames = (int)_endAfterFrames.Value;
            _settings.EndAfterIntervallEnabled = _endAfterIntervallEnabled.Checked;
            _settings.EndAfterMinutes = (int)_endAfterMinutes.Value;
            _settings.EndAfterSeconds = (int)_endAfterSeconds.Value;
            _settings.HotKey = _hotKeyValue;
        }

        private void Browse_Click(object sender, EventArgs e)
        {
            // The folder browser starts at the typed folder. The text box changes only when the
            // user confirms a choice.
            using (var dlg = new FolderBrowserDialog() { SelectedPath = _targetDir.Text })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    _targetDir.Text = dlg.SelectedPath;
                }
            }
        }

        private void HotKey_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the key code is kept, without Shift, Ctrl or Alt. Pressing Ctrl+F5 stores F5,
            // and pressing Ctrl alone stores ControlKey.
            _hotKeyValue = e.KeyCode;
            _hotKey.Text = _hotKeyValue.ToString();
            // Suppressing the key press stops the key from also arriving as typed input in the
            // text box.
            e.SuppressKeyPress = true;
        }
    }
}
