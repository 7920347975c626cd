/*
 * Puts ScrollZoomWindow on a real form and feeds it one still picture again and again, as a camera
 * would. The tests check rotation and mirroring of snapshots, the mapping between image and window
 * points, zoom limits and wheel steps, and shutdown. Host owns the form, the view and the image.
 * Its Pump loops feed a frame, process window messages and sleep, so painting and the render
 * thread can progress while the test thread waits. Screen grabs what the view shows with
 * DrawToBitmap; colours there are checked with a tolerance, and snapshot pixels exactly.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using BRARERIX.Image;
using ScrollZoomWindow;
using Xunit;

namespace Tests.Part006
{
    /// <summary>
    /// The live view on a form under Xvfb, fed through UpdateImage and drawn by the renderer
    /// stand-in on its render thread.
    /// </summary>
    public class ScrollZoomWindowTests
    {
        /// <summary>
        /// A ScrollZoomWindow whose mouse wheel a test can turn.
        /// </summary>
        class WheelWindow : ScrollZoomWindow.ScrollZoomWindow
        {
            public void Wheel(int delta)
            {
                // With no point given, the wheel turns at the view's centre, in client
                // coordinates.
                Wheel(delta, new Point(Width / 2, Height / 2));
            }

            public void Wheel(int delta, Point at)
            {
                // OnMouseWheel is protected, so the subclass raises it directly with a delta (120
                // is one notch) and a point in client coordinates.
                OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, delta));
            }
        }

        /// <summary>
        /// A 400x300 form holding the view in Live state, fed one picture like a camera.
        /// </summary>
        class Host : IDisposable
        {
            public readonly Form Form;
            public readonly WheelWindow View;
            /// <summary>
            /// Wraps the picture once. Every Step feeds this same descriptor, and Dispose frees it.
            /// </summary>
            readonly ImageDescriptor _image;

            public Host(Bitmap picture, int angle = 0, bool hflip = false, bool vflip = false)
            {
                _image = new ImageDescriptor(picture);
                // A 400x300 client area at the screen origin, so the view that fills it is 400x300
                // too.
                Form = new Form { ClientSize = new Size(400, 300), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
                View = new WheelWindow { Dock = DockStyle.Fill };
                // Angle and flips are set before Start and before the first frame.
                View.Angle = angle;
                View.HFlip = hflip;
                View.VFlip = vflip;
                Form.Controls.Add(View);
                View.Start();
                Form.Show();
                // Feeds frames until the view has taken the picture's size, then feeds 250 ms more
                // so that drawing can catch up.
                Pump(() => View.ImageSize == picture.Size);
                Pump(250);
            }

            /// <summary>
            /// Feeds frames and processes messages until cond holds (fails after 10 s).
            /// </summary>
            public void Pump(Func<bool> cond)
            {
                var sw = Stopwatch.StartNew();
                while (!cond())
                {
                    Assert.True(sw.ElapsedMilliseconds < 10000, "timed out");
                    Step();
                }
            }

            /// <summary>
            /// Feeds frames and processes messages for a time.
            /// </summary>
            public void Pump(int ms)
            {
                var sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < ms)
                {
                    Step();
                }
            }

            void Step()
            {
                // Feeds the same frame on every step, as a live camera keeps sending.
                View.UpdateImage(_image, true);
                // DoEvents processes the form's pending messages, such as paint, on the test
                // thread.
                Application.DoEvents();
                // The short sleep leaves the render thread time between frames.
                System.Threading.Thread.Sleep(10);
            }

            /// <summary>
            /// What the window shows.
            /// </summary>
            public Bitmap Screen()
            {
                // Feeds frames first, so the view has drawn its latest state before it is
                // captured.
                Pump(250);
                // Sized to the view; the caller disposes the bitmap.
                var bmp = new Bitmap(View.Width, View.Height);
                View.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                return bmp;
            }

            public void Dispose()
            {
                Form.Close();
                Form.Dispose();
                // The image is freed last, after the form and the view that were fed it are gone.
                _image.Dispose();
            }
        }

        // Every pixel different: red by x, green by y.
        static Bitmap Gradient(int w, int h)
        {
            // The channels are x * 4 and y * 8, so the picture can be at most 64 wide and 32 high
            // before FromArgb throws. The 40x20 pictures used here reach at most 156 red and 152
            // green.
            var bmp = new Bitmap(w, h, PixelFormat.Format32bppRgb);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    bmp.SetPixel(x, y, Color.FromArgb(x * 4, y * 8, 128));
                }
            }
            return bmp;
        }

        // Grey with a 10x10 block in each corner: red top left, green top right, blue bottom
        // left, yellow bottom right.
        static Bitmap Corners(int w, int h)
        {
            var bmp = new Bitmap(w, h, PixelFormat.Format32bppRgb);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Gray);
                g.FillRectangle(Brushes.Red, 0, 0, 10, 10);
                // Lime is pure green (0, 255, 0); Brushes.Green would be a darker green.
                g.FillRectangle(Brushes.Lime, w - 10, 0, 10, 10);
                g.FillRectangle(Brushes.Blue, 0, h - 10, 10, 10);
                g.FillRectangle(Brushes.Yellow, w - 10, h - 10, 10, 10);
            }
            return bmp;
        }

        static void AssertColor(Color expected, Color actual, string where)
        {
            // Each channel may differ by up to 39; alpha is not compared.
            Assert.True(Math.Abs(expected.R - actual.R) < 40 && Math.Abs(expected.G - actual.G) < 40 && Math.Abs(expected.B - actual.B) < 40,
                string.Format("{0}: expected {1}, got {2}", where, expected, actual));
        }

        [Theory]
        [InlineData(0, false, false)]
        [InlineData(90, false, false)]
        [InlineData(0, true, false)]
        [InlineData(0, false, true)]
        [InlineData(90, true, false)]
        public void TransformedSnapshot_IsTheImageMirroredThenRotatedClockwise(int angle, bool hflip, bool vflip)
        {
            const int w = 40, h = 20;
            using (var picture = Gradient(w, h))
            using (var host = new Host(picture, angle, hflip, vflip))
            {
                var plugin = host.View.RenderPlugin;
                // The first call comes before frames are pumped. The bitmap is read by the second
                // call, after the render thread has run for 300 ms and been stopped.
                plugin.GetTransformedImage();
                host.Pump(300);
                // With the render thread stopped the grabbed bitmap is not written again.
                host.View.Stop();
                var snap = plugin.GetTransformedImage();

                bool swap = angle == 90 || angle == 270;
                // At 90 or 270 degrees, width and height swap: 40x20 becomes 20x40.
                Assert.Equal(swap ? new Size(h, w) : new Size(w, h), snap.Size);
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        // Source pixel (x, y) is mirrored first, and the mirrored point is then
                        // turned clockwise. At 90 degrees with no flip, (0, 0) lands at (19, 0),
                        // the top right of the 20x40 snapshot.
                        int fx = hflip ? w - 1 - x : x;
                        int fy = vflip ? h - 1 - y : y;
                        Point d = angle == 90 ? new Point(h - 1 - fy, fx)
                            : angle == 180 ? new Point(w - 1 - fx, h - 1 - fy)
                            : angle == 270 ? new Point(fy, w - 1 - fx)
                            : new Point(fx, fy);
                        // An exact match with no tolerance, because the snapshot is pixel data,
                        // not a drawn screen.
                        Assert.Equal(picture.GetPixel(x, y).ToArgb(), snap.GetPixel(d.X, d.Y).ToArgb());
                    }
                }
            }
        }

        [Fact]
        public void SnapImageAsync_ReturnsTheNextFrameUntransformed()
        {
            using (var picture = Gradient(40, 20))
            using (var host = new Host(picture, 90, true, false))
            {
                // The task completes only as frames arrive, and frames come only from Pump on this
                // thread. So the test pumps until the task is done rather than blocking on it.
                var task = host.View.RenderPlugin.SnapImageAsync();
                host.Pump(() => task.IsCompleted);

                var snap = task.Result;
                // Even with the view turned 90 degrees and mirrored, the snap has the picture's
                // 40x20 size and each pixel in its own place.
                Assert.Equal(picture.Size, snap.Size);
                Assert.Equal(picture.GetPixel(0, 0).ToArgb(), snap.GetPixel(0, 0).ToArgb());
                Assert.Equal(picture.GetPixel(39, 19).ToArgb(), snap.GetPixel(39, 19).ToArgb());
                Assert.Equal(picture.GetPixel(7, 13).ToArgb(), snap.GetPixel(7, 13).ToArgb());
            }
        }

        [Fact]
        public void DataAndWindowPoints_MapTheImageCorners_AtZoom2()
        {
            using (var picture = Corners(100, 60))
            using (var host = new Host(picture))
            {
                host.View.ZoomFactor = 2;

                // The 200x120 image is centred in the 400x300 window.
                Assert.Equal(new PointF(100, 90), host.View.WindowPointFromDataPoint(new PointF(0, 0)));
                // Zoomed 2x, the image is 200x120, so it starts at ((400 - 200) / 2, (300 - 120) /
                // 2) = (100, 90), and its far corner (100, 60) lands at (300, 210).
                Assert.Equal(new PointF(300, 210), host.View.WindowPointFromDataPoint(new PointF(100, 60)));
                // Back the other way: ((150 - 100) / 2, (120 - 90) / 2) = (25, 15).
                Assert.Equal(new PointF(25, 15), host.View.DataPointFromWindowPoint(new PointF(150, 120)));

                using (var screen = host.Screen())
                {
                    // Each corner block is 10 data pixels wide, 20 on screen. The samples sit 4 to
                    // 5 pixels inside the image corners, well within a block.
                    AssertColor(Color.Red, screen.GetPixel(104, 94), "top left");
                    AssertColor(Color.Lime, screen.GetPixel(295, 94), "top right");
                    AssertColor(Color.Blue, screen.GetPixel(104, 205), "bottom left");
                    AssertColor(Color.Yellow, screen.GetPixel(295, 205), "bottom right");
                    // (95, 85) lies 5 pixels above and left of the image, on the white background.
                    AssertColor(Color.White, screen.GetPixel(95, 85), "outside");
                    // Window point (200, 150) maps to data point (50, 30), the grey middle.
                    AssertColor(Color.Gray, screen.GetPixel(200, 150), "centre");
                }
            }
        }

        [Fact]
        public void DataAndWindowPoints_MapTheImageCorners_AfterRotation()
        {
            using (var picture = Corners(100, 60))
            using (var host = new Host(picture))
            {
                host.View.ZoomFactor = 2;
                host.View.Angle = 90;

                // Turned clockwise the image is 60x100, drawn 120x200 in the window's centre.
                Assert.Equal(new Size(60, 100), host.View.DataSize);
                // Drawn 120x200, the image starts at ((400 - 120) / 2, (300 - 200) / 2) = (140,
                // 50), and the far corner (60, 100) of the turned data lands at (260, 250).
                Assert.Equal(new PointF(140, 50), host.View.WindowPointFromDataPoint(new PointF(0, 0)));
                Assert.Equal(new PointF(260, 250), host.View.WindowPointFromDataPoint(new PointF(60, 100)));
                // Data points are in the turned frame, so window (260, 250) maps back to (60,
                // 100).
                Assert.Equal(new PointF(60, 100), host.View.DataPointFromWindowPoint(new PointF(260, 250)));

                using (var screen = host.Screen())
                {
                    // Turning clockwise moves bottom left to top left, top left to top right, top
                    // right to bottom right and bottom right to bottom left. That puts blue, red,
                    // lime and yellow where they are checked.
                    AssertColor(Color.Blue, screen.GetPixel(144, 54), "top left");
                    AssertColor(Color.Red, screen.GetPixel(255, 54), "top right");
                    AssertColor(Color.Yellow, screen.GetPixel(144, 245), "bottom left");
                    AssertColor(Color.Lime, screen.GetPixel(255, 245), "bottom right");
                    AssertColor(Color.White, screen.GetPixel(135, 45), "outside");
                }
            }
        }

        [Fact]
        public void ZoomFactor_IsCappedAt50_AndTheWheelAt25()
        {
            using (var picture = Corners(100, 60))
            using (var host = new Host(picture))
            {
                // A direct set above the limit is clamped to 50.
                host.View.ZoomFactor = 100;
                Assert.Equal(50f, host.View.ZoomFactor);

                host.View.ZoomFactor = 24.5f;
                // One notch up from 24.5 stops at 25, the wheel's own limit, even though a direct
                // set can reach 50.
                host.View.Wheel(120);
                Assert.Equal(25f, host.View.ZoomFactor);
            }
        }

        [Theory]
        [InlineData(0.9f, 120, 1.0f)]
        [InlineData(1.1f, -120, 1.0f)]
        [InlineData(1.8f, 120, 2.0f)]
        [InlineData(1.0f, 120, 1.2f)]
        public void WheelStep_StopsAtTheZoomLevels(float start, int delta, float expected)
        {
            using (var picture = Corners(2000, 1500))
            using (var host = new Host(picture))
            {
                // One notch gives, to four decimals: from 0.9 up 1.0, from 1.1 down 1.0, from 1.8
                // up 2.0, from 1.0 up 1.2.
                host.View.ZoomFactor = start;
                host.View.Wheel(delta);
                Assert.Equal(expected, host.View.ZoomFactor, 4);
            }
        }

        [Fact]
        public void WheelZoom_CentresThePointUnderTheMouse_WhenTheViewIsNotAtItsParentsOrigin()
        {
            using (var picture = Corners(2000, 1500))
            using (var host = new Host(picture))
            {
                // Undocked and moved to (50, 40) in the form, so the view's client coordinates
                // differ from the form's.
                host.View.Dock = DockStyle.None;
                host.View.Bounds = new Rectangle(50, 40, 300, 200);
                // Pumps so the new bounds take effect before measuring.
                host.Pump(100);
                host.View.ZoomFactor = 1;
                // The data point under the mouse at client point (100, 60), before the zoom.
                var under = host.View.DataPointFromWindowPoint(new PointF(100, 60));

                host.View.Wheel(120, new Point(100, 60));

                // The point that was under the mouse is now at (150, 100), the centre of the
                // 300x200 view.
                Assert.Equal(under, host.View.DataPointFromWindowPoint(new PointF(150, 100)));
            }
        }

        [Fact]
        public void Dispose_StopsTheRenderThreadAndTheTimers()
        {
            using (var picture = Corners(100, 60))
            {
                var host = new Host(picture);
                var view = host.View;
                // Switched on before disposal, so the check below covers the waiting state too.
                view.IsWaiting = true;
                host.Dispose();

                var flags = BindingFlags.Instance | BindingFlags.NonPublic;
                var type = typeof(ScrollZoomWindow.ScrollZoomWindow);
                // The private fields are read by reflection; the render thread object is checked
                // through its IsRunning property.
                var thread = type.GetField("_renderThread", flags).GetValue(view);
                Assert.False((bool)thread.GetType().GetProperty("IsRunning").GetValue(thread));
                foreach (var name in new[] { "_timer", "_waittimer" })
                {
                    var timer = (System.Threading.Timer)type.GetField(name, flags).GetValue(view);
                    bool runs;
                    try
                    {
                        // Change returns true only on a live timer, which it re-arms for one 16 ms
                        // tick. A null timer counts as stopped, and so does a disposed one,
                        // whether Change throws or returns false.
                        runs = timer != null && timer.Change(16, -1);
                    }
                    catch (ObjectDisposedException)
                    {
                        runs = false;
                    }
                    Assert.False(runs, name + " still runs");
                }
            }
        }
    }
}
