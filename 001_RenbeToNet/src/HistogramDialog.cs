using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BRARERIX.Image;

namespace RenbeTo.Net
{
    /// <summary>
    /// Shows the red, green and blue histogram of the current image (one grey curve for grey
    /// images) and follows new frames.
    /// </summary>
    public class HistogramDialog : Form
    {
        /// <summary>
        /// Time between two updates in milliseconds.
        /// </summary>
        private const int UPDATE_MILLISECS = 250;

        private readonly Func<ImageDescriptor> _getImage;
        private readonly Timer _timer;
        private readonly Panel _plot;
        private readonly Label _info;
        private int[][] _histogram;
        private bool _gray;

        /// <summary>
        /// Shows the histogram of the images getImage returns (null when there is none).
        /// </summary>
        public HistogramDialog(Func<ImageDescriptor> getImage)
        {
            _getImage = getImage;
            Text = "Histogram";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(532, 300);

            _plot = new Panel() { Dock = DockStyle.Fill, BackColor = Color.White };
            _plot.Paint += Plot_Paint;
            _plot.Resize += (s, e) => _plot.Invalidate();
            _info = new Label() { Dock = DockStyle.Bottom, Height = 22, TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(_plot);
            Controls.Add(_info);

            _timer = new Timer() { Interval = UPDATE_MILLISECS };
            _timer.Tick += (s, e) => UpdateHistogram();
            Load += (s, e) =>
            {
                UpdateHistogram();
                _timer.Start();
            };
            FormClosed += (s, e) => _timer.Dispose();
        }

        /// <summary>
        /// Reads the current image and redraws its histogram.
        /// </summary>
        public void UpdateHistogram()
        {
            using (var image = _getImage())
            {
                if (image == null)
                {
                    return;
                }
                using (var bmp = image.CreateRGB32Bitmap())
                {
                    _histogram = Compute(bmp, out _gray);
                }
                _info.Text = string.Format("{0} x {1}, {2}", image.Width, image.Height, image.Type);
            }
            _plot.Invalidate();
        }

        /// <summary>
        /// Counts of the 256 values of red, green and blue (in that order) of an RGB32 bitmap;
        /// gray is true when every pixel has equal red, green and blue.
        /// </summary>
        public static unsafe int[][] Compute(Bitmap bmp, out bool gray)
        {
            var histogram = new int[][] { new int[256], new int[256], new int[256] };
            gray = true;
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            try
            {
                for (int y = 0; y < data.Height; y++)
                {
                    byte* p = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (int x = 0; x < data.Width; x++, p += 4)
                    {
                        histogram[0][p[2]]++;
                        histogram[1][p[1]]++;
                        histogram[2][p[0]]++;
                        gray &= p[0] == p[1] && p[1] == p[2];
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return histogram;
        }

        /// <summary>
        /// Draws one curve per channel, scaled to the highest count.
        /// </summary>
        private void Plot_Paint(object sender, PaintEventArgs e)
        {
            var histogram = _histogram;
            if (histogram == null)
            {
                return;
            }
            int max = 1;
            foreach (var channel in histogram)
            {
                foreach (var count in channel)
                {
                    max = Math.Max(max, count);
                }
            }
            float w = _plot.ClientSize.Width - 1;
            float h = _plot.ClientSize.Height - 1;
            Color[] colors = _gray ? new[] { Color.Black } : new[] { Color.Red, Color.Green, Color.Blue };
            for (int c = 0; c < colors.Length; c++)
            {
                var points = new PointF[256];
                for (int i = 0; i < 256; i++)
                {
                    points[i] = new PointF(i * w / 255, h - histogram[c][i] * h / max);
                }
                using (var pen = new Pen(colors[c]))
                {
                    e.Graphics.DrawLines(pen, points);
                }
            }
        }
    }
}
