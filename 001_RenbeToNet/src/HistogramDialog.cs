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
                _histogram = Compute(image, out _gray);
                _info.Text = string.Format("{0} x {1}, {2}", image.Width, image.Height, image.Type);
            }
            _plot.Invalidate();
        }

        /// <summary>
        /// Counts of the 256 values of red, green and blue (in that order) of the image; 16 bit
        /// samples count by their high byte. gray is true for single plane images. Types other
        /// than Y800, Y16, RGB24, RGB32 and RGB64 give null.
        /// </summary>
        public static unsafe int[][] Compute(ImageDescriptor image, out bool gray)
        {
            var histogram = new int[][] { new int[256], new int[256], new int[256] };
            gray = image.Type == ImageType.Y800 || image.Type == ImageType.Y16;
            using (var data = image.GetImageData(ImageLockMode.ReadOnly))
            {
                for (int y = 0; y < data.Height; y++)
                {
                    byte* row = data.BytePtr + (long)y * data.Stride;
                    for (int x = 0; x < data.Width; x++)
                    {
                        switch (image.Type)
                        {
                            case ImageType.Y800:
                                Count(histogram, row[x], row[x], row[x]);
                                break;
                            case ImageType.Y16:
                                int v = ((ushort*)row)[x] >> 8;
                                Count(histogram, v, v, v);
                                break;
                            case ImageType.RGB24:
                                Count(histogram, row[x * 3 + 2], row[x * 3 + 1], row[x * 3]);
                                break;
                            case ImageType.RGB32:
                                Count(histogram, row[x * 4 + 2], row[x * 4 + 1], row[x * 4]);
                                break;
                            case ImageType.RGB64:
                                ushort* p = (ushort*)row + x * 4;
                                Count(histogram, p[2] >> 8, p[1] >> 8, p[0] >> 8);
                                break;
                            default:
                                return null;
                        }
                    }
                }
            }
            return histogram;
        }

        private static void Count(int[][] histogram, int r, int g, int b)
        {
            histogram[0][r]++;
            histogram[1][g]++;
            histogram[2][b]++;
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
