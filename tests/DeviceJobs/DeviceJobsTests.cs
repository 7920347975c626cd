/*
 * Drives the main view end to end through MainViewHarness. An image file or a simulated camera is
 * chosen as the device, and the tests check what reaches the screen: the live view's image size,
 * the status bar labels, the magnifier picture box, the render plug-in's snapshot and the ribbon's
 * device menus. Each test starts its own harness in a using block and reaches private handlers and
 * fields by reflection on the view's thread through h.Invoke. Because frames arrive over time,
 * tests poll with MainViewHarness.WaitFor. Image files go into a per-instance temporary folder,
 * and Dispose deletes it and reconnects the colour camera.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BRARERIX.Imaging;
using DevComponents.DotNetBar;
using RenbeTo.Net;
using Tests.Part001;
using Xunit;

namespace Tests.DeviceJobs
{
    /// <summary>
    /// Picking a device and seeing it live, in the real view behind the licence check: the
    /// device menu, frames in the live view, the device tab's menus, device lost and the view
    /// transforms.
    /// </summary>
    [Collection("WinForms")]
    public class DeviceJobsTests : IDisposable
    {
        /// <summary>
        /// Full text of the device menu entry; ChooseDevice compares menu items by exact Text, so
        /// the whole string must match, while SimulatedCameras.SetConnected is given only the part
        /// before the parenthesis.
        /// </summary>
        private const string ColorCam = "SimCam Color 1 (30914077)";
        private const string MonoCam = "SimCam Mono 2 (30914078)";
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own folder and
        /// never sees another test's image files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "DeviceJobs_" + Guid.NewGuid().ToString("N"));

        public DeviceJobsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Reconnecting first, before any delete can throw, means a failed assertion in the
            // unplug test cannot leave the colour camera disconnected for the tests that follow.
            SimulatedCameras.SetConnected("SimCam Color 1", true);
            try
            {
                // Only IOException is swallowed, so a file still held open leaves the folder
                // behind instead of failing an otherwise passing test.
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }

        #region helpers
        /// <summary>An image (200x100 unless given): red, blue on top, green, yellow below.</summary>
        private string WriteQuadImage(ImageFormat format, string ext, int width = 200, int height = 100)
        {
            // The caller's extension names the file, and the format argument decides its encoding,
            // so the PNG and BMP tests each write their own quad file.
            string file = Path.Combine(_dir, "quad" + ext);
            using (var bmp = new Bitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The nested ternary picks the quarter from the halves: at the default
                        // 200x100, (150, 20) has x >= 100 and y < 50 and is blue, and (10, 90) has
                        // x < 100 and y >= 50 and is lime.
                        bmp.SetPixel(x, y, x < width / 2 ? (y < height / 2 ? Color.Red : Color.Lime) : (y < height / 2 ? Color.Blue : Color.Yellow));
                    }
                }
                bmp.Save(file, format);
            }
            return file;
        }

        /// <summary>Chooses the device as the device menu's entry does.</summary>
        private static void ChooseDevice(MainViewHarness h, string name)
        {
            // Every UI access is wrapped in h.Invoke because the view's controls belong to the
            // harness's UI thread.
            h.Invoke(() =>
            {
                // Null when the name is a file path or the device is not listed; only an exact
                // Text match counts.
                var entry = h.GetField<ButtonItem>("cmdDevice").SubItems.OfType<ButtonItem>().FirstOrDefault(b => b.Text == name);
                if (entry != null)
                {
                    // BaseItem.OnClick is non-public, so reflection runs the same path a user's
                    // click on the entry would.
                    typeof(BaseItem).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(entry, null);
                }
                else
                {
                    // An image file is not listed: it is opened by its path.
                    var controller = h.GetField<object>("_controller");
                    // The controller is held in a private field typed as object here, so its
                    // OnDeviceChange is looked up by reflection and given the path as the device
                    // name.
                    controller.GetType().GetMethod("OnDeviceChange").Invoke(controller, new object[] { name });
                }
            });
        }

        private static ScrollZoomWindow.ScrollZoomWindow LiveView(MainViewHarness h)
        {
            // The tests read ImageSize, Angle, the flips, State, Name and RenderPlugin through
            // this cast.
            return (ScrollZoomWindow.ScrollZoomWindow)h.View.LiveView;
        }

        private static bool WaitForImageSize(MainViewHarness h, Size size)
        {
            // Reads ImageSize on the view's thread at each poll; the result is false only when
            // WaitFor gives up without seeing the size.
            return MainViewHarness.WaitFor(() => h.Invoke(() => LiveView(h).ImageSize) == size);
        }

        /// <summary>
        /// The displayed image (rotated and flipped, not zoomed) as the view's snapshot shows it.
        /// Stops the live view's rendering, so it is the last look at the view.
        /// </summary>
        private static Bitmap Snapshot(MainViewHarness h)
        {
            // The first wait lets frames be drawn. The first GetTransformedImage result is thrown
            // away, and only the image read after the second wait and after stopping the view is
            // kept.
            Thread.Sleep(500);
            var plugin = h.Invoke(() => LiveView(h).RenderPlugin);
            plugin.GetTransformedImage();
            Thread.Sleep(700);
            h.Invoke(() => LiveView(h).Stop());
            // new Bitmap copies the image into a bitmap the caller owns and disposes, so it stays
            // usable after the view has stopped.
            return new Bitmap(plugin.GetTransformedImage());
        }

        private static MenuListButton MenuList(MainViewHarness h, string name)
        {
            var ribbon = h.GetField<RibbonControl>("ribbonControl1");
            // Walks each ribbon panel's bars and their items; returns null when no bar holds a
            // MenuListButton of that Name, which lets the menu test check that a menu is gone.
            return ribbon.Controls.OfType<RibbonPanel>().SelectMany(p => p.Controls.OfType<RibbonBar>())
                .SelectMany(b => b.Items.OfType<BaseItem>()).OfType<MenuListButton>().FirstOrDefault(i => i.Name == name);
        }

        /// <summary>The mouse moves over the live view to a point of the image.</summary>
        private static void MoveMouseTo(MainViewHarness h, PointF dataPoint)
        {
            h.Invoke(() =>
            {
                // The view turns the image point into a window point, so tests can name image
                // pixels even when the view is turned or flipped.
                var at = h.View.WindowPointFromDataPoint(dataPoint);
                // Calls the view's private mouse-move handler with a MouseEventArgs at that point,
                // truncated to whole pixels, instead of moving the real cursor.
                typeof(ZalnevikMainView).GetMethod("scrollZoomWindow1_Move", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(h.View, new object[] { LiveView(h), new MouseEventArgs(MouseButtons.None, 0, (int)at.X, (int)at.Y, 0) });
            });
        }

        private static string StatusText(MainViewHarness h, string label)
        {
            return h.Invoke(() => h.GetField<LabelItem>(label).Text);
        }
        #endregion

        [Fact]
        public void ChoosingAnImageFile_ShowsItsPixelsInTheView()
        {
            string file = WriteQuadImage(ImageFormat.Bmp, ".bmp");
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, file);
                // 200x100 is the size WriteQuadImage drew, so seeing it means the file's frame has
                // reached the view.
                Assert.True(WaitForImageSize(h, new Size(200, 100)), "the file's image is not shown");
                Assert.Equal(file, StatusText(h, "lblDevice"));
                Assert.Equal("200x100", StatusText(h, "lblVideoformat"));
                // The mouse over the blue quarter: the status bar reads the pixel there.
                MoveMouseTo(h, new PointF(150, 20));
                // The point (150, 20) lies in the top-right quarter, which WriteQuadImage paints
                // blue, read as (0, 0, 255).
                Assert.Equal("RGB = (0, 0, 255)", StatusText(h, "lblColor"));

                using (var snap = Snapshot(h))
                {
                    // The snapshot is neither rotated nor zoomed here, so it keeps the image size;
                    // every probe sits 10 pixels inside a corner, clear of the quarter borders at
                    // x = 100 and y = 50.
                    Assert.Equal(new Size(200, 100), snap.Size);
                    Assert.Equal(Color.Red.ToArgb(), snap.GetPixel(10, 10).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), snap.GetPixel(190, 10).ToArgb());
                    Assert.Equal(Color.Lime.ToArgb(), snap.GetPixel(10, 90).ToArgb());
                    Assert.Equal(Color.Yellow.ToArgb(), snap.GetPixel(190, 90).ToArgb());
                }
            }
        }

        [Fact]
        public void Magnifier_ShowsTheAreaUnderTheMouseAndFollowsTheSlider()
        {
            // Red left of x = 200, blue from there on.
            string file = Path.Combine(_dir, "halves.bmp");
            using (var bmp = new Bitmap(400, 300))
            using (var g = Graphics.FromImage(bmp))
            {
                // Blue over the whole image first, then red over x 0 to 199, so x = 200 is the
                // first blue column.
                g.Clear(Color.Blue);
                g.FillRectangle(Brushes.Red, 0, 0, 200, 300);
                bmp.Save(file, ImageFormat.Bmp);
            }
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, file);
                Assert.True(WaitForImageSize(h, new Size(400, 300)));
                // Ten pixels right of the border, so the magnifier's centre is blue with red to
                // its left.
                MoveMouseTo(h, new PointF(210, 150));
                // Red pixels in the magnifier's middle row: 10 source pixels left of the mouse
                // are red, so fewer show the more it magnifies. -1 until a frame is drawn.
                Func<int> redInMiddleRow = () => h.Invoke(() =>
                {
                    var img = (Bitmap)h.GetField<PictureBox>("pictureBox1").Image;
                    // Returning -1 when the centre is not blue keeps out a picture of any other
                    // area, or no picture at all, so only a frame of the spot under the mouse is
                    // counted.
                    if (img == null || img.GetPixel(img.Width / 2, img.Height / 2).ToArgb() != Color.Blue.ToArgb())
                    {
                        return -1;
                    }
                    return Enumerable.Range(0, img.Width).Count(x => img.GetPixel(x, img.Height / 2).ToArgb() == Color.Red.ToArgb());
                });
                Assert.True(MainViewHarness.WaitFor(() => redInMiddleRow() > 0), "the magnifier does not show the area under the mouse");
                // The count at the starting magnification, which the slider change must lower.
                int before = redInMiddleRow();

                h.Invoke(() =>
                {
                    // Setting Value in code raises ValueChanged but not TrackBar.Scroll, so the
                    // private Scroll handler is called explicitly.
                    h.GetField<TrackBar>("sldZoomPanel").Value = 250;
                    h.Call("sldZoomPanel_Scroll");
                });
                // Passes once the count is still positive but below the first one, with the centre
                // still blue.
                Assert.True(MainViewHarness.WaitFor(() => redInMiddleRow() > 0 && redInMiddleRow() < before), "the magnifier does not follow the slider");
            }
        }

        [Fact]
        public void TurnedAndFlippedView_StatusBarAndMagnifierShowTheColourUnderTheMouse()
        {
            // Quarters of 200x150, larger than the magnifier's window.
            string file = WriteQuadImage(ImageFormat.Bmp, ".bmp", 400, 300);
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, file);
                Assert.True(WaitForImageSize(h, new Size(400, 300)));
                // Moves the mouse, checks the status bar at once, then polls until the magnifier's
                // centre pixel shows the same colour.
                Action<PointF, Color> shownUnderMouse = (point, shown) =>
                {
                    MoveMouseTo(h, point);
                    Assert.Equal(string.Format("RGB = ({0}, {1}, {2})", shown.R, shown.G, shown.B), StatusText(h, "lblColor"));
                    Assert.True(MainViewHarness.WaitFor(() => h.Invoke(() =>
                    {
                        var img = (Bitmap)h.GetField<PictureBox>("pictureBox1").Image;
                        return img != null && img.GetPixel(img.Width / 2, img.Height / 2).ToArgb() == shown.ToArgb();
                    })), "the magnifier's centre is not " + shown.Name);
                };
                // Mirrored left to right, then turned a quarter right: yellow is shown top left.
                h.Invoke(() =>
                {
                    // The corners follow from mirroring first: blue and red swap with yellow and
                    // lime on each row, giving blue top-left and yellow bottom-left, and the
                    // quarter turn right then brings yellow to the top left.
                    h.Call("cmdHFlip_Click");
                    h.Call("cmdRotateRight_Click");
                });
                shownUnderMouse(new PointF(75, 100), Color.Yellow);
                // Turned on to 180, still mirrored: lime is shown top left.
                h.Invoke(() => h.Call("cmdRotateRight_Click"));
                shownUnderMouse(new PointF(100, 75), Color.Lime);
            }
        }

        [Fact]
        public void ChoosingACameraAndAnotherVideoFormat_ChangesTheFrameSize()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, ColorCam);
                // The colour camera first delivers 640x480 frames.
                Assert.True(WaitForImageSize(h, new Size(640, 480)), "no live frames from the camera");
                h.Invoke(() =>
                {
                    var formats = MenuList(h, "Video Format");
                    // The list must hold exactly these two formats in this order; setting
                    // SelectedItem is what asks the device for the new size.
                    Assert.Equal(new object[] { "640x480", "1280x960" }, formats.Items.OfType<object>().ToArray());
                    formats.SelectedItem = formats.Items.OfType<object>().First(o => o.ToString() == "1280x960");
                });
                Assert.True(WaitForImageSize(h, new Size(1280, 960)), "the frame size did not change");
                Assert.Equal("RGB32 (1280x960)", StatusText(h, "lblVideoformat"));
                // No message was recorded while the format changed.
                Assert.Empty(h.Messages);
            }
        }

        [Fact]
        public void RotateAndFlip_ChangeTheSnapshot()
        {
            string file = WriteQuadImage(ImageFormat.Png, ".png");
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, file);
                Assert.True(WaitForImageSize(h, new Size(200, 100)));
                h.Invoke(() =>
                {
                    // The expected corners follow from mirroring first, even though the turn is
                    // clicked first: the vertical mirror gives lime and yellow on top and red and
                    // blue below, and the quarter turn right brings red to the top left and lime
                    // to the top right.
                    h.Call("cmdRotateRight_Click");
                    h.Call("cmdVFlip_Click");
                });
                using (var snap = Snapshot(h))
                {
                    // Mirrored top to bottom, then turned a quarter right.
                    Assert.Equal(new Size(100, 200), snap.Size);
                    Assert.Equal(Color.Red.ToArgb(), snap.GetPixel(10, 10).ToArgb());
                    Assert.Equal(Color.Lime.ToArgb(), snap.GetPixel(90, 10).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), snap.GetPixel(10, 190).ToArgb());
                    Assert.Equal(Color.Yellow.ToArgb(), snap.GetPixel(90, 190).ToArgb());
                }
            }
        }

        [Fact]
        public void LostDevice_DisablesTheSnapButtonAndLeavesTheDeviceList()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, ColorCam);
                Assert.True(WaitForImageSize(h, new Size(640, 480)));
                // Precondition: snapping is enabled while the camera delivers frames.
                Assert.True(h.Invoke(() => h.GetField<ButtonItem>("cmdSnapTool").Enabled));

                // The camera reports the loss on the thread that unplugs it.
                var unplug = new Thread(() => SimulatedCameras.SetConnected("SimCam Color 1", false));
                // A Join that returns false after 20 s fails the test rather than hanging it.
                unplug.Start();
                Assert.True(unplug.Join(20000));

                Assert.False(h.Invoke(() => h.GetField<ButtonItem>("cmdSnapTool").Enabled));
                Assert.False(h.Invoke(() => h.GetField<ButtonItem>("cmdRotateRight").Enabled));
                // The loss shows up as a recorded message naming the camera. The camera also
                // leaves the device menu, and the device label becomes empty.
                Assert.Contains(h.Messages, m => m.Contains("SimCam Color 1"));
                Assert.DoesNotContain(ColorCam, h.Invoke(() => h.GetField<ButtonItem>("cmdDevice").SubItems.OfType<ButtonItem>().Select(b => b.Text).ToList()));
                Assert.Equal(string.Empty, StatusText(h, "lblDevice"));

                // Once reconnected, the entry is back in the menu; Dispose reconnects too, in case
                // an assertion above fails first.
                SimulatedCameras.SetConnected("SimCam Color 1", true);
                Assert.Contains(ColorCam, h.Invoke(() => h.GetField<ButtonItem>("cmdDevice").SubItems.OfType<ButtonItem>().Select(b => b.Text).ToList()));
            }
        }

        [Fact]
        public void GrayCamera_Y16FramesAreShown()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, MonoCam);
                Assert.True(WaitForImageSize(h, new Size(640, 480)));
                Assert.Equal("16Bit (640x480)", StatusText(h, "lblVideoformat"));
                using (var snap = Snapshot(h))
                {
                    // The test pattern's lower half is dark gray, not the view's white background.
                    var c = snap.GetPixel(100, 400);
                    // Equal R, G and B mean gray; at y = 400 the probe is in the lower half of the
                    // 480 rows, and a red value below 200 rules out the view's white background.
                    Assert.Equal(c.R, c.G);
                    Assert.Equal(c.G, c.B);
                    Assert.True(c.R < 200, "no image drawn: " + c);
                }
            }
        }

        [Fact]
        public void GrayCamera_FilteredFramesAreShown()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, MonoCam);
                Assert.True(WaitForImageSize(h, new Size(640, 480)));
                // The same warm-up as Snapshot but without stopping the view, so rendering goes on
                // after the filter is switched on.
                Thread.Sleep(500);
                var plugin = h.Invoke(() => LiveView(h).RenderPlugin);
                plugin.GetTransformedImage();
                Thread.Sleep(700);
                // The red level at the probe before brightening; the later snapshot must exceed it
                // by more than 20.
                int before = new Bitmap(plugin.GetTransformedImage()).GetPixel(100, 400).R;
                h.Invoke(() =>
                {
                    // Brightness / Contrast turns the Y16 frames into YUV16planar ones.
                    var list = h.GetField<CheckedListBox>("checkedListBox1");
                    // The filter is found by type name among the list's items, and its Brightness
                    // is set before it is checked so it is active as soon as it applies.
                    var filter = list.Items.Cast<IImageTransform>().First(f => f.GetType().Name == "BrightnessContrast");
                    filter.GetType().GetProperty("Brightness").SetValue(filter, 1.0f);
                    list.SetItemChecked(list.Items.IndexOf(filter), true);
                });
                using (var snap = Snapshot(h))
                {
                    Assert.True(snap.GetPixel(100, 400).R > before + 20, "the brightened frames are not shown: " + before + " " + snap.GetPixel(100, 400));
                }
            }
        }

        [Fact]
        public void DeviceMenus_AreRebuiltForEachDevice()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, ColorCam);
                Assert.True(WaitForImageSize(h, new Size(640, 480)));
                // Switching to the other camera and back checks that each device builds its own
                // menus; the label is matched by prefix because it may carry more than the name.
                ChooseDevice(h, MonoCam);
                Assert.True(MainViewHarness.WaitFor(() => StatusText(h, "lblDevice").StartsWith("SimCam Mono 2")));
                ChooseDevice(h, ColorCam);
                Assert.True(MainViewHarness.WaitFor(() => StatusText(h, "lblDevice").StartsWith("SimCam Color 1")));
                h.Invoke(() =>
                {
                    Assert.Equal(new object[] { "640x480", "1280x960" }, MenuList(h, "Video Format").Items.OfType<object>().ToArray());
                    // Commas are turned into dots so the rates compare equal in any culture, e.g.
                    // "7,5" and "7.5".
                    Assert.Equal(new object[] { "7.5", "15", "30" }, MenuList(h, "Frame Rate").Items.OfType<object>().Select(o => o.ToString().Replace(',', '.')).ToArray());
                    // The mono camera's norms and inputs are gone.
                    Assert.Null(MenuList(h, "Video Norm"));
                    Assert.Null(MenuList(h, "Input Channel"));
                });
            }
        }

        [Fact]
        public void FrameRateMenu_InACommaCulture_SetsTheChosenRate()
        {
            // The culture flows into the calls run on the view's thread.
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so the menu entry reads "7,5".
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (var h = MainViewHarness.StartBehindCheck())
                {
                    ChooseDevice(h, ColorCam);
                    Assert.True(WaitForImageSize(h, new Size(640, 480)));
                    h.Invoke(() =>
                    {
                        var rates = MenuList(h, "Frame Rate");
                        rates.SelectedItem = rates.Items.OfType<object>().First(o => o.ToString() == "7,5");
                    });
                    var rate = h.Invoke(() => MainViewModel.Instance.Device.Framerate);
                    // The stored rate is normalised to a dot and parsed invariantly, so the check
                    // passes whether it is kept as "7.5" or "7,5".
                    Assert.Equal(7.5f, float.Parse(rate.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            finally
            {
                // Restores the thread's culture even when an assertion throws, so later tests run
                // in the original culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void VideoNormOfTheMonoCamera_ChangesTheFrameSize()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, MonoCam);
                Assert.True(WaitForImageSize(h, new Size(640, 480)));
                h.Invoke(() =>
                {
                    var norms = MenuList(h, "Video Norm");
                    norms.SelectedItem = norms.Items.OfType<object>().First(o => o.ToString() == "PAL_B");
                });
                // After PAL_B is chosen, the mono camera delivers 768x576 frames, and the format
                // menu holds only that size.
                Assert.True(WaitForImageSize(h, new Size(768, 576)), "the PAL frame size did not come");
                Assert.Equal(new object[] { "768x576" }, h.Invoke(() => MenuList(h, "Video Format").Items.OfType<object>().ToArray()));
            }
        }

        [Fact]
        public void DeviceAndTransform_ComeBackAtNextStart()
        {
            string file = WriteQuadImage(ImageFormat.Png, ".png");
            string appData;
            using (var h = MainViewHarness.StartBehindCheck())
            {
                // Kept so the second start reads the settings the first one saved.
                appData = h.AppDataDir;
                ChooseDevice(h, file);
                Assert.True(WaitForImageSize(h, new Size(200, 100)));
                h.Invoke(() =>
                {
                    h.Call("cmdRotateLeft_Click");
                    h.Call("cmdHFlip_Click");
                });
            }
            // The first harness is disposed before this one starts with the same app data folder.
            using (var h = MainViewHarness.StartBehindCheck(appData))
            {
                Assert.True(WaitForImageSize(h, new Size(200, 100)), "the last device is not open");
                Assert.Equal(file, StatusText(h, "lblDevice"));
                h.Invoke(() =>
                {
                    // One quarter turn left is stored as 270 degrees.
                    Assert.Equal(270, LiveView(h).Angle);
                    Assert.True(LiveView(h).HFlip);
                    Assert.False(LiveView(h).VFlip);
                });
            }
        }

        [Fact]
        public void FailedStart_DeviceDialogAppliesTheChosenFormat_CancelClosesTheDevice()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, ColorCam);
                Assert.True(WaitForImageSize(h, new Size(640, 480)));
                var controller = h.Invoke(() => h.GetField<object>("_controller"));
                // The controller's private failure handler is called as if starting live had
                // failed.
                var startFailed = controller.GetType().GetMethod("OnStartLiveFailed", BindingFlags.NonPublic | BindingFlags.Instance);

                // Posted with BeginInvoke so this thread stays free to find DeviceDialog in
                // Application.OpenForms and answer it while the handler runs.
                h.View.BeginInvoke((MethodInvoker)(() => startFailed.Invoke(controller, null)));
                DeviceDialog dlg = null;
                Assert.True(MainViewHarness.WaitFor(() => (dlg = h.Invoke(() => Application.OpenForms.OfType<DeviceDialog>().FirstOrDefault())) != null));
                h.Invoke(() =>
                {
                    // cboVideoformat is a private field of the dialog, read by reflection.
                    var formats = (ComboBox)typeof(DeviceDialog).GetField("cboVideoformat", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
                    formats.SelectedItem = "1280x960";
                    // Setting DialogResult closes the dialog with OK, and the chosen format must
                    // then go live.
                    dlg.DialogResult = DialogResult.OK;
                });
                Assert.True(WaitForImageSize(h, new Size(1280, 960)), "the chosen format is not live");

                h.View.BeginInvoke((MethodInvoker)(() => startFailed.Invoke(controller, null)));
                Assert.True(MainViewHarness.WaitFor(() => (dlg = h.Invoke(() => Application.OpenForms.OfType<DeviceDialog>().FirstOrDefault())) != null));
                h.Invoke(() => dlg.DialogResult = DialogResult.Cancel);
                // Cancelling this time must close the device, disable snapping and record the
                // failed-to-start text.
                Assert.True(MainViewHarness.WaitFor(() => MainViewModel.Instance.Device == null), "the device stays open");
                Assert.False(h.Invoke(() => h.GetField<ButtonItem>("cmdSnapTool").Enabled));
                Assert.Contains(h.Messages, m => m == RenbeTo.Net.Localization.String_FailedToStartLive);
            }
        }

        [Fact]
        public void NoImagesInLiveMode_StopsTheDeviceAndDisablesTheSnapButton()
        {
            using (var h = MainViewHarness.StartBehindCheck())
            {
                ChooseDevice(h, MonoCam);
                Assert.True(WaitForImageSize(h, new Size(640, 480)));
                Assert.True(h.Invoke(() => h.GetField<ButtonItem>("cmdSnapTool").Enabled));

                // What the device's watchdog raises, on its timer thread, after 5 s without images.
                var device = MainViewModel.Instance.Device;
                // Reads the event's delegate through the private field of the same name and calls
                // it on a new thread, so every subscribed handler runs off the UI thread.
                var handlers = (EventHandler)typeof(ImageSource.VideoCaptureDevice).GetField("NoImagesInLiveMode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
                var watchdog = new Thread(() => handlers(device, EventArgs.Empty));
                watchdog.Start();
                Assert.True(watchdog.Join(20000));

                // The device is stopped, snapping is off, and the recorded message is the
                // localized text with the device's name filled in.
                Assert.False(device.LiveVideoRunning);
                Assert.False(h.Invoke(() => h.GetField<ButtonItem>("cmdSnapTool").Enabled));
                Assert.Contains(h.Messages, m => m == string.Format(RenbeTo.Net.Localization.String_NoImagesInLiveMode, device.ToString()));
                h.Invoke(() =>
                {
                    // The live view is left in the Error state with the no-images text as its
                    // Name.
                    Assert.Equal(ScrollZoomWindow.ViewState.Error, LiveView(h).State);
                    Assert.Equal(RenbeTo.Net.Localization.String_LiveViewNoImages, LiveView(h).Name);
                });
            }
        }
    }
}
