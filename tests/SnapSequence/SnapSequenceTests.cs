/*
 * Tests snapping, timed and hot-key image sequences and the histogram by driving the main view
 * through MainViewHarness. Each test gets a fresh temporary folder and a 40 by 30 PNG with a known
 * pixel pattern. The constructor hands the PNG's path to the controller as the device and waits
 * for a frame buffer, so every test starts with that image loaded. The tests then call private
 * view handlers and public controller methods by name, and answer the WinForms save dialog through
 * its private members. Results are checked by reading the written files back pixel by pixel, by
 * reading DNG tags with LibTiff, or by counting threads under /proc.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BitMiracle.LibTiff.Classic;
using RenbeTo.Net;
using Tests.Part001;
using Xunit;

namespace Tests.SnapSequence
{
    /// <summary>
    /// Snap and save, image sequences and the histogram, driven through the main view behind the
    /// licence check with an image file as the device.
    /// </summary>
    [Collection("WinForms")]
    public class SnapSequenceTests : IDisposable
    {
        /// <summary>
        /// The sizes are small enough that the pattern below stays within a byte: red tops out at
        /// 39 * 6 = 234 and green at 29 * 8 = 232.
        /// </summary>
        private const int W = 40;
        private const int H = 30;

        private readonly string _dir;
        private readonly string _source;
        private readonly MainViewHarness _h;
        private readonly object _controller;

        public SnapSequenceTests()
        {
            // A new folder per test instance keeps Files(prefix) from seeing files that other
            // tests wrote.
            _dir = Path.Combine(Path.GetTempPath(), "snapseq_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            _source = Path.Combine(_dir, "source.png");
            using (var bmp = new Bitmap(W, H, PixelFormat.Format24bppRgb))
            {
                // The pattern is what later asserts rely on. For example, pixel (5, 1) is red 30,
                // green 8 and blue 255, because 5 + 1 is even.
                for (int y = 0; y < H; y++)
                    for (int x = 0; x < W; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(x * 6, y * 8, (x + y) % 2 == 0 ? 255 : 0));
                bmp.Save(_source, ImageFormat.Png);
            }
            _h = MainViewHarness.StartBehindCheck();
            // The controller sits in a private field of the view, so it is read by reflection and
            // then reached only through Controller().
            _controller = _h.GetField<object>("_controller");
            _h.Invoke(() => Controller("OnDeviceChange", _source));
            // The tests snap from the device's active buffer, so they cannot start until the image
            // file has produced one.
            Assert.True(MainViewHarness.WaitFor(() => Model.Device != null && Model.Device.ImageActiveBuffer != null), "no frames from the image file");
        }

        public void Dispose()
        {
            _h.Dispose();
        }

        /// <summary>
        /// Each access reads the static MainViewModel.Instance, whose settings the tests change
        /// directly.
        /// </summary>
        private MainViewModel Model { get { return MainViewModel.Instance; } }

        private object Controller(string method, params object[] args)
        {
            // GetMethod(string) finds only public methods and throws if the name is overloaded.
            // Invoke returns null for void methods. The call runs on the calling thread, so
            // callers wrap it in _h.Invoke or BeginInvoke when it touches the view.
            return _controller.GetType().GetMethod(method).Invoke(_controller, args);
        }

        /// <summary>
        /// Runs the snap button's controller call and answers the save dialog with the file name.
        /// </summary>
        private void SnapAs(string filename)
        {
            // BeginInvoke is used because the snap call opens the save dialog and does not return
            // while it is open. A blocking Invoke here would never come back to answer the dialog.
            _h.View.BeginInvoke((MethodInvoker)(() => Controller("OnSnapImage")));
            Form form = null;
            // The assignment inside the lambda keeps the dialog form that was found for use after
            // the wait.
            Assert.True(MainViewHarness.WaitFor(() => (form = _h.Invoke(() => Application.OpenForms.Cast<Form>()
                .FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible))) != null), "no save dialog");
            _h.Invoke(() =>
            {
                // The form's private "owner" field holds the FileDialog. The combo box and the
                // button handler are private members of the System.Windows.Forms implementation in
                // use. Setting the text and then calling the handler acts like typing the name and
                // pressing Save.
                var dialog = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                var fileDialog = typeof(FileDialog);
                ((ComboBox)fileDialog.GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = filename;
                fileDialog.GetMethod("OnClickOpenSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
            });
            // The snap is saved on the view's thread once the dialog is gone.
            Assert.True(MainViewHarness.WaitFor(() => !_h.Invoke(() => form.Visible)), "save dialog stays open");
            // This empty call is queued behind the running snap call on the view thread. It
            // returns only once that call has given the thread back.
            _h.Invoke(() => { });
        }

        private static void AssertSamePixels(Bitmap expected, string file)
        {
            Assert.True(MainViewHarness.WaitFor(() => File.Exists(file)), file + " not written");
            // The pause gives the writer time to finish the file after it first appears, before it
            // is opened.
            System.Threading.Thread.Sleep(300);
            using (var saved = new Bitmap(file))
            {
                // Comparing sizes first makes a wrongly rotated file fail cleanly instead of
                // hitting out-of-range pixels in the loop.
                Assert.Equal(expected.Size, saved.Size);
                for (int y = 0; y < expected.Height; y++)
                    for (int x = 0; x < expected.Width; x++)
                        Assert.Equal(expected.GetPixel(x, y).ToArgb(), saved.GetPixel(x, y).ToArgb());
            }
        }

        [Fact]
        public void Snap_Png_HoldsFilePixels_RotatedAsTheView()
        {
            var plain = Path.Combine(_dir, "plain.png");
            SnapAs(plain);
            using (var original = new Bitmap(_source))
            {
                AssertSamePixels(original, plain);
            }

            // Rotate right turns the view's angle to 90: the view shows the image turned a
            // quarter clockwise (the top left corner comes top right), and so it is saved.
            _h.Invoke(() => _h.Call("cmdRotateRight_Click"));
            var rotated = Path.Combine(_dir, "rotated.png");
            SnapAs(rotated);
            using (var original = new Bitmap(_source))
            using (var expected = new Bitmap(H, W))
            {
                // The expected image is 30 wide and 40 tall, with expected(x, y) = original(y, H -
                // 1 - x). The source's bottom right corner (39, 29) ends up at (0, 39), the bottom
                // left.
                for (int y = 0; y < W; y++)
                    for (int x = 0; x < H; x++)
                        expected.SetPixel(x, y, original.GetPixel(y, H - 1 - x));
                AssertSamePixels(expected, rotated);
            }

            // A mirrored view is mirrored before the turn, as the view draws it.
            _h.Invoke(() => _h.Call("cmdHFlip_Click"));
            var mirrored = Path.Combine(_dir, "mirrored.png");
            SnapAs(mirrored);
            using (var original = new Bitmap(_source))
            using (var expected = new Bitmap(H, W))
            {
                // The rotation from the previous step still applies, so the flip and the quarter
                // turn combine. With original(W - 1 - y, H - 1 - x), the source's top left (0, 0)
                // lands at (29, 39), the bottom right.
                for (int y = 0; y < W; y++)
                    for (int x = 0; x < H; x++)
                        expected.SetPixel(x, y, original.GetPixel(W - 1 - y, H - 1 - x));
                AssertSamePixels(expected, mirrored);
            }
        }

        [Fact]
        public void Snap_UnknownExtension_ShowsUnknownFormatError()
        {
            var file = Path.Combine(_dir, "image.xyz");
            SnapAs(file);
            Assert.True(MainViewHarness.WaitFor(() => _h.Messages.Contains(RenbeTo.Net.Localization.String_UnknownFileFormat)), "no error message");
            // Besides the message, nothing may be written under the unknown name.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void Snap_Dng_WritesReadableRawFileOfTheBufferSize()
        {
            var file = Path.Combine(_dir, "raw.dng");
            SnapAs(file);
            // Waiting for more than 40 * 30 * 3 = 3600 bytes, the raw RGB samples alone, keeps
            // LibTiff from opening a file that is still incomplete.
            Assert.True(MainViewHarness.WaitFor(() => File.Exists(file) && new FileInfo(file).Length > W * H * 3), "no DNG written");
            using (var tif = Tiff.Open(file, "r"))
            {
                Assert.NotNull(tif);
                Assert.Equal(W, tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                Assert.Equal(H, tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
                Assert.NotNull(tif.GetField(TiffTag.DNGVERSION));
                // The first line holds the buffer's first line, in R G B order.
                int samples = tif.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                Assert.Equal(3, samples);
                var line = new byte[tif.ScanlineSize()];
                // Row index 1 is read, which holds pixels with y = 1.
                Assert.True(tif.ReadScanline(line, 1));
                // Bytes 15 to 17 are pixel x = 5: red 5 * 6 = 30, green 1 * 8 = 8, and blue 255
                // because 5 + 1 is even.
                Assert.Equal(new byte[] { 5 * 6, 1 * 8, 255 }, line.Skip(5 * 3).Take(3).ToArray());
            }
        }

        /// <summary>
        /// Sets up a sequence of PNG files without limits, with the interval in seconds.
        /// </summary>
        private SequenceSettings SequenceOf(string prefix, int seconds)
        {
            // The shared settings object is changed in place and returned so a test can set a
            // limit on top. With both end conditions off, the sequence runs until it is stopped.
            var settings = Model.SequenceSettings;
            settings.TargetDir = _dir;
            settings.FilenamePrefix = prefix;
            settings.IntervallMinutes = 0;
            settings.IntervallSeconds = seconds;
            settings.EndAfterFramesEnabled = false;
            settings.EndAfterIntervallEnabled = false;
            settings.ImageFormatName = "Png";
            return settings;
        }

        private string[] Files(string prefix)
        {
            return Directory.GetFiles(_dir, prefix + "*").Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// The sequence's snap threads now running, by the names Mono gives the system's threads.
        /// </summary>
        private static int SnapThreads()
        {
            // On Linux each entry under /proc/self/task is a thread of this process, and its comm
            // file holds the thread's name. A thread may exit between the listing and the read,
            // which is why IOException counts as "not a snap thread".
            return Directory.GetDirectories("/proc/self/task").Count(d =>
            {
                try
                {
                    return File.ReadAllText(Path.Combine(d, "comm")).Trim() == "SnapThread";
                }
                catch (IOException)
                {
                    return false;
                }
            });
        }

        [Fact]
        public void Sequence_OneSecondEndAfterThree_WritesThreeNumberedFiles()
        {
            var settings = SequenceOf("seq", 1);
            settings.EndAfterFramesEnabled = true;
            settings.EndAfterFrames = 3;

            // The timer dialog's Start button starts the timed snapping.
            _h.Invoke(() => Controller("ShowSequenceTimerDialog"));
            // Single requires exactly one open timer dialog.
            var dialog = _h.Invoke(() => Application.OpenForms.OfType<SequenceTimerDialog>().Single());
            _h.Invoke(() => Tests.Part007props.OpenCamera.All(dialog).OfType<Button>().Single(b => b.Text == "Start").PerformClick());
            // Waiting for the start first matters, because the later wait for "not running" would
            // pass at once before the process starts.
            Assert.True(MainViewHarness.WaitFor(() => Model.ImageSequenceProces.IsRunning, 5000), "not started");
            Assert.True(MainViewHarness.WaitFor(() => !Model.ImageSequenceProces.IsRunning, 10000), "not ended");
            // The pause allows the last frame's file to be written after the process reports that
            // it has ended.
            System.Threading.Thread.Sleep(1500);

            // Numbering starts at 0, and three frames give exactly these three names.
            Assert.Equal(new[] { "seq_0.png", "seq_1.png", "seq_2.png" }, Files("seq"));
            using (var original = new Bitmap(_source))
            {
                AssertSamePixels(original, Path.Combine(_dir, "seq_2.png"));
            }
        }

        [Fact]
        public void Sequence_StopEndsTheSnapThread_NoIntervalSnapsEachNumberOnce()
        {
            SequenceOf("wait", 1);
            // Threads are counted relative to the present number, so snap threads that already
            // exist in the process do not skew the check.
            int before = SnapThreads();
            Model.ImageSequenceProces.Start();
            Assert.True(MainViewHarness.WaitFor(() => SnapThreads() == before + 1, 3000), "no snap thread");
            Model.ImageSequenceProces.Stop();
            Assert.True(MainViewHarness.WaitFor(() => SnapThreads() == before, 3000), "the snap thread waits on");
            // Stopping within the first one-second interval leaves a single file. This shows the
            // first image is taken at start, before any wait.
            Assert.Equal(new[] { "wait_0.png" }, Files("wait"));

            // Without an interval the snap thread snaps one image after the other.
            var settings = SequenceOf("fast", 0);
            settings.EndAfterFramesEnabled = true;
            settings.EndAfterFrames = 3;
            Model.ImageSequenceProces.Start();
            Assert.True(MainViewHarness.WaitFor(() => !Model.ImageSequenceProces.IsRunning, 10000), "not ended");
            System.Threading.Thread.Sleep(500);
            Assert.Equal(new[] { "fast_0.png", "fast_1.png", "fast_2.png" }, Files("fast"));
            // The frame count matches the three files written.
            Assert.Equal(3, Model.ImageSequenceProces.FrameCount);
        }

        [Fact]
        public void SequenceHotKey_SavesOneNumberedImage()
        {
            var settings = Model.SequenceSettings;
            settings.TargetDir = _dir;
            settings.FilenamePrefix = "key";
            settings.ImageFormatName = "Bmp";
            // The key event carries the configured hot key. It is expected to save one numbered
            // image without leaving a sequence running.
            _h.Invoke(() => Controller("OnKeyDown", new KeyEventArgs(settings.HotKey)));
            Assert.True(MainViewHarness.WaitFor(() => File.Exists(Path.Combine(_dir, "key_0.bmp"))), "no image saved");
            Assert.Equal(1, Model.ImageSequenceProces.FrameCount);
            Assert.False(Model.ImageSequenceProces.IsRunning);
        }

        [Fact]
        public void SequenceSnap_IntoMissingFolder_ShowsSaveError()
        {
            var settings = Model.SequenceSettings;
            settings.TargetDir = Path.Combine(_dir, "missing");
            settings.FilenamePrefix = "io";
            _h.Invoke(() => _h.Call("btnSaveToSequence_Click"));
            Assert.True(MainViewHarness.WaitFor(() => _h.Messages.Contains(RenbeTo.Net.Localization.String_FailedToSaveImage)), "no error message");
            // The failed save must not create the missing folder.
            Assert.False(Directory.Exists(settings.TargetDir));
        }

        [Fact]
        public void HistogramDialog_CountsTheCurrentImage()
        {
            _h.Invoke(() => _h.Call("cmdShowHistogram_Click_1"));
            var dialog = _h.Invoke(() => Application.OpenForms.OfType<HistogramDialog>().Single());
            int[][] histogram = null;
            var field = typeof(HistogramDialog).GetField("_histogram", BindingFlags.NonPublic | BindingFlags.Instance);
            // The dialog's private histogram may be filled after the dialog opens, so it is polled
            // until it is set.
            Assert.True(MainViewHarness.WaitFor(() => (histogram = (int[][])field.GetValue(dialog)) != null), "no histogram");
            // Index 2 is blue, and its counts add up to one per pixel: 40 * 30 = 1200.
            Assert.Equal(W * H, histogram[2].Sum());
            // Blue is 255 on every other pixel and 0 on the rest.
            Assert.Equal(W * H / 2, histogram[2][255]);
            Assert.Equal(W * H / 2, histogram[2][0]);
            // Green is y * 8: one line of W pixels per value.
            Assert.Equal(W, histogram[1][8]);
        }
    }
}
