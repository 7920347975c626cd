using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// Starts and stops the timed snapping of an image sequence and shows its progress: images
    /// taken, time to the next image, running time and the last file name.
    /// </summary>
    public class SequenceTimerDialog : Form
    {
        /// <summary>
        /// Time between two updates of the shown state in milliseconds.
        /// </summary>
        private const int UPDATE_MILLISECS = 200;

        private readonly ImageSequenceProces _process;
        private readonly System.Windows.Forms.Timer _timer;
        private readonly Label _state = new Label() { AutoSize = true };
        private readonly ProgressBar _progress = new ProgressBar() { Width = 300, Maximum = 1000 };
        private readonly Button _start = new Button() { Text = "Start" };
        private readonly Button _stop = new Button() { Text = "Stop" };
        private volatile string _lastFile = string.Empty;

        /// <summary>
        /// Shows the state of the process.
        /// </summary>
        public SequenceTimerDialog(ImageSequenceProces process)
        {
            _process = process;
            Text = "Image sequence";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var buttons = new FlowLayoutPanel() { AutoSize = true, WrapContents = false };
            buttons.Controls.Add(_start);
            buttons.Controls.Add(_stop);
            var layout = new FlowLayoutPanel() { AutoSize = true, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8), WrapContents = false };
            layout.Controls.Add(_state);
            layout.Controls.Add(_progress);
            layout.Controls.Add(buttons);
            Controls.Add(layout);

            // Start runs on a pool thread: it takes the first image at once.
            _start.Click += (s, e) =>
            {
                _start.Enabled = false;
                ThreadPool.QueueUserWorkItem(o => _process.Start());
            };
            _stop.Click += (s, e) => _process.Stop();
            _process.ImageSnaped += Process_ImageSnaped;

            _timer = new System.Windows.Forms.Timer() { Interval = UPDATE_MILLISECS };
            _timer.Tick += (s, e) => UpdateState();
            Load += (s, e) =>
            {
                UpdateState();
                _timer.Start();
            };
            FormClosed += (s, e) =>
            {
                _timer.Dispose();
                _process.ImageSnaped -= Process_ImageSnaped;
            };
        }

        private void Process_ImageSnaped(object sender, ImageSequenceSnapEventArgs e)
        {
            _lastFile = Path.GetFileName(e.Filename);
        }

        /// <summary>
        /// Shows the process's state. The progress bar shows the images taken of the image limit,
        /// else the time run of the time limit, else the time to the next image.
        /// </summary>
        public void UpdateState()
        {
            var settings = _process.Settings;
            bool running = _process.IsRunning;
            _start.Enabled = !running && settings != null;
            _stop.Enabled = running;
            if (settings == null)
            {
                _state.Text = "No device.";
                return;
            }
            long runMillisecs = running ? _process.Millisecs - _process.StartTime : 0;
            long endMillisecs = (settings.EndAfterMinutes * 60L + settings.EndAfterSeconds) * 1000L;
            _state.Text = string.Format("{0}\nImages: {1}{2}\nNext image in: {3:0.0} s\nRunning for: {4}\nLast file: {5}",
                running ? "Running" : "Stopped",
                _process.FrameCount,
                settings.EndAfterFramesEnabled ? " of " + settings.EndAfterFrames : string.Empty,
                Math.Max(0, _process.TimeToNextImage) / 1000.0,
                TimeSpan.FromMilliseconds(runMillisecs).ToString(@"hh\:mm\:ss"),
                _lastFile);

            double progress;
            if (settings.EndAfterFramesEnabled)
            {
                progress = (double)_process.FrameCount / settings.EndAfterFrames;
            }
            else if (settings.EndAfterIntervallEnabled)
            {
                progress = endMillisecs > 0 ? (double)runMillisecs / endMillisecs : 1;
            }
            else
            {
                progress = running && _process.SnapMillisecs > 0 ? 1 - (double)_process.TimeToNextImage / _process.SnapMillisecs : 0;
            }
            _progress.Value = (int)(Math.Max(0, Math.Min(1, progress)) * _progress.Maximum);
        }
    }
}
