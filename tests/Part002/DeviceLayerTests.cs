/*
 * Drives VideoCaptureDevice with image files and the simulated cameras, and checks what comes out:
 * frame size, type and pixels, video formats and binning, property interfaces and their events,
 * the device list, device loss and snapshots. Frames starts live delivery and gathers the images
 * of ImageReady, which may be raised on another thread. Pixel reads one 32-bit pixel from a frame.
 * The sequence tests call the private stacking code of the sequence import through reflection and
 * read the 16-bit result channel by channel. xUnit does not run tests of one collection in
 * parallel with each other, which matters here because the tests share the simulated cameras and
 * one of them unplugs a camera.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using BRARERIX.Image;
using ImageSource;
using Xunit;

namespace Tests.Part002
{
    /// <summary>
    /// The device layer through VideoCaptureDevice: image files, the simulated cameras of the SDK
    /// stand-in, properties and the device list.
    /// </summary>
    [Collection("Part002 devices")]
    public class DeviceLayerTests
    {
        /// <summary>
        /// Device names as the device list reports them; the number in parentheses is what
        /// GetDeviceSerialNumber returns, as the device-list test checks for the mono camera.
        /// </summary>
        const string ColorCamera = "SimCam Color 1 (30914077)";
        const string MonoCamera = "SimCam Mono 2 (30914078)";

        // Starts live and collects frames until count arrived (or 10 s passed).
        static List<ImageDescriptor> Frames(VideoCaptureDevice dev, int count)
        {
            // Guarded by a lock because ImageReady may be raised on a capture thread while the
            // test thread later reads the list.
            var frames = new List<ImageDescriptor>();
            var done = new ManualResetEventSlim();
            EventHandler<ImageReadyEventArgs> h = (s, e) =>
            {
                lock (frames)
                {
                    frames.Add(e.Image);
                    // Only the exact count signals. Frames that arrive after that are still added
                    // until the handler is removed, so the result is cut to count below.
                    if (frames.Count == count) done.Set();
                }
            };
            dev.ImageReady += h;
            // An image file counts as live from the start, but delivers only after Start.
            if (!(dev.Source is ICImageSource && dev.LiveVideoRunning))
            {
                dev.Start();
            }
            // Waits up to 10 s and fails the test if count frames have not arrived; the wait
            // returns as soon as done is set.
            Assert.True(done.Wait(10000), "frames did not arrive");
            dev.ImageReady -= h;
            // Read under the lock because a late frame may still be appended; Take drops the
            // surplus.
            lock (frames) return frames.Take(count).ToList();
        }

        /// <summary>
        /// Reads pixel (x, y) of a 32-bit frame. The row starts at y * Stride and each pixel is 4
        /// bytes stored blue, green, red, alpha, so p[2] is red and p[0] is blue. Alpha is dropped
        /// and the result is opaque, which is why callers compare it with three-argument FromArgb
        /// colours.
        /// </summary>
        static unsafe Color Pixel(ImageDescriptor img, int x, int y)
        {
            using (var d = img.GetImageData(ImageLockMode.ReadOnly))
            {
                byte* p = d.BytePtr + y * d.Stride + x * 4;
                return Color.FromArgb(p[2], p[1], p[0]);
            }
        }

        [Fact]
        public void ImageFile_DeliversItsPixelsAtItsSize_AgainAndAgainWhileLive()
        {
            // A unique temp name, so repeated runs do not collide; the finally block deletes the
            // file.
            var file = Path.Combine(Path.GetTempPath(), "part002_" + Guid.NewGuid() + ".png");
            // 37x21 is an odd size, so a frame that came out scaled would fail the size check. The
            // clear colour fills everything and one pixel at (5, 7) differs, so its position can
            // be checked too.
            using (var bmp = new Bitmap(37, 21, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.FromArgb(200, 100, 50));
                bmp.SetPixel(5, 7, Color.FromArgb(10, 20, 30));
                bmp.Save(file, ImageFormat.Png);
            }
            try
            {
                using (var dev = new VideoCaptureDevice(file))
                {
                    // Three frames show that the file is delivered again and again while live, not
                    // just once.
                    var frames = Frames(dev, 3);
                    foreach (var f in frames)
                    {
                        Assert.Equal(new Size(37, 21), f.Size);
                        Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), Pixel(f, 5, 7).ToArgb());
                        Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), Pixel(f, 0, 0).ToArgb());
                    }
                    // The format string is the image type followed by the file's own size.
                    Assert.Equal("RGB32 (37x21)", dev.VideoFormat);
                    Assert.Equal(37, dev.VideoFormatCurrrent.Width);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The stacking the "Import Sequence..." entry runs on the files chosen in its dialog.
        /// </summary>
        private static ImageDescriptor Stack(params ImageDescriptor[] frames)
        {
            // StackImages is a private instance method, so it is looked up with NonPublic |
            // Instance. GetMethod returns null when the name or binding does not match, and the
            // Invoke below would then throw.
            var stack = typeof(C_SequenceImageSourceFactory).GetMethod("StackImages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Invoked on a new factory with the frames array as one argument and null as the
            // second. An exception thrown inside arrives wrapped in TargetInvocationException.
            return (ImageDescriptor)stack.Invoke(new C_SequenceImageSourceFactory(), new object[] { frames, null });
        }

        [Fact]
        public unsafe void ImportedSequence_IsStackedInItsOwnColours()
        {
            // A BMP saved from a 24-bit bitmap, so the import reads a file with no alpha channel.
            var file = Path.Combine(Path.GetTempPath(), "part002_" + Guid.NewGuid() + ".bmp");
            using (var bmp = new Bitmap(8, 8, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                bmp.Save(file, ImageFormat.Bmp);
            }
            try
            {
                // Stacks a single imported frame; even with one frame the output has to keep that
                // frame's colour.
                var img = Stack(ImageImport.CreateImageDescriptor(file));
                using (var d = img.GetImageData(ImageLockMode.ReadOnly))
                {
                    // B G R A in memory, as the program reads RGB64.
                    ushort* p = (ushort*)d.BytePtr;
                    // The blue channel of the first pixel must stay zero, so the red has not
                    // leaked into it.
                    Assert.Equal(0, p[0]);
                    // 0x8000 is half the 16-bit range; full red at 255 must land above it.
                    Assert.True(p[2] > 0x8000, "red is kept");
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public unsafe void ImportedSequence_WithABlackFrame_StillBlendsTheOthers()
        {
            // A black frame gives no exposure step, before or after a mid-grey one; the grey must
            // still show.
            var grey = Color.FromArgb(128, 128, 128);
            // Runs both orders, black then grey and grey then black, so the black frame must not
            // drop the grey in either position.
            foreach (var order in new[] { new[] { Color.Black, grey }, new[] { grey, Color.Black } })
            {
                ImageDescriptor[] frames = order.Select(c =>
                {
                    // 96 x 96 gives the exposure estimate, which samples every 32nd pixel, 9 points.
                    var img = ImageDescriptor.Create(96, 96, ImageType.RGB32);
                    using (var d = img.GetImageData(ImageLockMode.WriteOnly))
                    {
                        // ToArgb of mid grey is 0xFF808080. Stored as a little-endian int it
                        // becomes the bytes 0x80, 0x80, 0x80, 0xFF, the B G R A layout of RGB32.
                        for (int i = 0; i < 96 * 96; i++) ((int*)d.BytePtr)[i] = c.ToArgb();
                    }
                    return img;
                }).ToArray();
                var result = Stack(frames);
                using (var d = result.GetImageData(ImageLockMode.ReadOnly))
                {
                    // Reads the red channel of the first 16-bit result pixel. 0x1000 is a low bar
                    // that only rules out a black result.
                    Assert.True(((ushort*)d.BytePtr)[2] > 0x1000, "grey is kept");
                }
            }
        }

        [Fact]
        public unsafe void Brightness_Of16BitImage_ReadsTheNextRow()
        {
            // Row r holds r * 0x3000; point (0,0) averages (0,0), (1,0) and (1,1).
            var img = ImageDescriptor.Create(8, 4, ImageType.Integer16);
            using (var d = img.GetImageData(ImageLockMode.WriteOnly))
            {
                // Each row is addressed through Stride, so any padding after the 8 samples of a
                // row is skipped.
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 8; x++)
                        ((ushort*)(d.BytePtr + y * d.Stride))[x] = (ushort)(y * 0x3000);
                // The three samples are 0, 0 and 0x3000, which average to 0x1000, and shifting
                // right by 8 gives 16. If the second row were not read, the result would be 0.
                Assert.Equal(0x1000 >> 8, Exposure.GetBrightness(d, new[] { new Point(0, 0) }));
            }
        }

        [Fact]
        public void StackingElements_HaveTheirOwnGuids()
        {
            // A null owner builds the property on its own, which is enough to compare the Guids of
            // its elements.
            var average = new ICSImageAverageProperty(null);
            Assert.NotEqual(average.FindElement(PropertyElementID.Value).Guid, average.FindElement(PropertyElementID.Stacking).Guid);

            // A MultiFrameOutputMode property built by hand, with a new random Guid of its own.
            var mfo = new ICProperty(null, PropertyID.MultiFrameOutputMode, Guid.NewGuid());
            var itfs = new List<PropertyInterface>();
            // The interface list is handed to the element, and the switch interface is added to it
            // afterwards because that interface is built from the element.
            var value = new ICPropertyElement(mfo, PropertyElementID.Value, itfs, ICPropertyFactory.ElementGuid(PropertyElementID.Value));
            itfs.Add(new ICFilterProperty.CustomSwitchInterface(value, false));
            mfo.AddElements(new[] { value });
            // Init adds the Stacking element that FindElement then finds. Single requires exactly
            // one interface on it, and that interface must carry its own Guid rather than the
            // element's.
            ICMultiFrameOutput_Elements.Init(mfo);
            var stacking = mfo.FindElement(PropertyElementID.Stacking);
            Assert.NotEqual(stacking.Interfaces.Single().Guid, stacking.Guid);
        }

        [Fact]
        public void SixteenBitTiff_KeepsItsDepth()
        {
            // A 3x2 uncompressed 16-bit gray TIFF, little endian, samples 1000 * (index + 1).
            var file = Path.Combine(Path.GetTempPath(), "part002_" + Guid.NewGuid() + ".tif");
            // Writes the TIFF by hand: the II mark for little endian, 42 as the TIFF magic, then 8
            // as the offset of the first directory, which starts right after this header.
            var w = new BinaryWriter(File.Create(file));
            w.Write((byte)'I'); w.Write((byte)'I'); w.Write((ushort)42); w.Write(8u);
            // Directory entries in ascending tag order, as TIFF requires: width 3, height 2, 16
            // bits per sample, compression 1 (none), photometric 1 (black is zero), the strip
            // offset as a 4-byte LONG, 1 sample per pixel and 2 rows per strip.
            ushort[][] tags = { new ushort[] { 256, 3, 3 }, new ushort[] { 257, 3, 2 }, new ushort[] { 258, 3, 16 }, new ushort[] { 259, 3, 1 },
                                new ushort[] { 262, 3, 1 }, new ushort[] { 273, 4, 0 }, new ushort[] { 277, 3, 1 }, new ushort[] { 278, 3, 2 } };
            w.Write((ushort)tags.Length);
            // The pixel data follows the directory: an 8-byte header, a 2-byte entry count, 8
            // entries of 12 bytes and a 4-byte next-directory offset, 8 + 2 + 96 + 4 = 110.
            uint dataAt = (uint)(8 + 2 + tags.Length * 12 + 4);
            foreach (var t in tags)
            {
                // Each entry is the tag, the field type, a count of 1 and a 4-byte value field.
                w.Write(t[0]); w.Write(t[1]); w.Write(1u);
                // The conditional widens the ushort to uint, so every value takes 4 bytes. A SHORT
                // value sits in the low two bytes, which little endian writes first.
                w.Write(t[0] == 273 ? dataAt : t[2]);
            }
            // A zero next-directory offset ends the chain of directories.
            w.Write(0u);
            // Six samples in row order: 1000 to 3000 on row 0, 4000 to 6000 on row 1.
            for (int i = 0; i < 6; i++) w.Write((ushort)(1000 * (i + 1)));
            // Closing flushes the writer before the device opens the file.
            w.Close();
            try
            {
                using (var dev = new VideoCaptureDevice(file))
                {
                    var f = Frames(dev, 1)[0];
                    // The frame must come out as Y16, not reduced to 8 bits.
                    Assert.Equal(ImageType.Y16, f.Type);
                    using (var d = f.GetImageData(ImageLockMode.ReadOnly))
                    unsafe
                    {
                        // Row 1 starts at Stride; column 1 there is sample index 4, which holds
                        // 1000 * 5 = 5000.
                        Assert.Equal(5000, ((ushort*)(d.BytePtr + d.Stride))[1]);
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SimulatedCamera_FramesArriveInTheChosenFormat()
        {
            using (var dev = new VideoCaptureDevice(MonoCamera))
            {
                // Set before any frame, so the first start already uses Y16 at 640x480.
                dev.VideoFormat = "Y16 (640x480)";
                var f = Frames(dev, 2)[1];
                Assert.Equal(ImageType.Y16, f.Type);
                Assert.Equal(new Size(640, 480), f.Size);
            }
            using (var dev = new VideoCaptureDevice(ColorCamera))
            {
                var f = Frames(dev, 1)[0];
                Assert.Equal(ImageType.RGB32, f.Type);
                // With no format set, the colour camera runs RGB32 at 640x480.
                Assert.Equal("RGB32 (640x480)", dev.VideoFormat);
            }
        }

        [Fact]
        public void VideoFormatChange_FrameSizeFollows()
        {
            using (var dev = new VideoCaptureDevice(ColorCamera))
            {
                Assert.Equal(new Size(640, 480), Frames(dev, 1)[0].Size);
                // Changing the format while live keeps live video running, as the next assert
                // checks.
                dev.VideoFormat = "RGB32 (1280x960)";
                Assert.True(dev.LiveVideoRunning);
                // Index 1 of the two frames gathered after the change must have the new size.
                Assert.Equal(new Size(1280, 960), Frames(dev, 2)[1].Size);
                Assert.Equal(1280, dev.VideoFormatCurrrent.Width);
                // Assert.Throws needs exactly the type Exception, not a subclass. The failed set
                // must leave the format at 1280x960.
                Assert.Throws<Exception>(() => dev.VideoFormat = "RGB32 (999x999)");
                Assert.Equal("RGB32 (1280x960)", dev.VideoFormat);
            }
        }

        [Fact]
        public void Binning_KeepsTheFieldOfView()
        {
            using (var dev = new VideoCaptureDevice(ColorCamera))
            {
                dev.VideoFormat = "RGB32 (1280x960)";
                // Binning 2x halves each axis of the chosen 1280x960 format, so the same sensor
                // area comes out at 640x480.
                dev.Binning = "Binning 2x";
                Assert.Equal("RGB32 (640x480)", dev.VideoFormat);
                // In the binned mode the list holds just these two sizes, in this order.
                Assert.Equal(new[] { "RGB32 (320x240)", "RGB32 (640x480)" }, dev.VideoFormats);
            }
        }

        [Fact]
        public void Gain_ReadsBackWhatWasSet_ThroughItsOtherInterface()
        {
            using (var dev = new VideoCaptureDevice(ColorCamera))
            {
                // Both interfaces belong to the same Gain Value element, one in raw steps and one
                // as an absolute value.
                var gain = dev.FindInterface<RangeInterface>(PropertyID.Gain, PropertyElementID.Value);
                var gainDb = dev.FindInterface<AbsoluetValueInterface>(PropertyID.Gain, PropertyElementID.Value);
                gain.Value = 123;
                gainDb.Update();
                // After Update, the absolute interface shows the 123 raw steps as 12.3, one tenth,
                // compared to six decimals.
                Assert.Equal(12.3, gainDb.Value, 6);
            }
        }

        [Fact]
        public void PropertyChange_RaisesPropertyChanged_AndAVetoKeepsTheValue()
        {
            using (var dev = new VideoCaptureDevice(ColorCamera))
            {
                var changed = new List<PropertyUpdateEventArgs>();
                dev.PropertyChanged += (s, e) => changed.Add(e);
                var auto = dev.FindInterface<SwitchInterface>(PropertyID.Exposure, PropertyElementID.Auto);
                // Toggling from whatever the current state is guarantees a real change.
                auto.Switch = !auto.Switch;
                Assert.Contains(changed, e => e.PropertyID == PropertyID.Exposure && e.ElementID == PropertyElementID.Auto);

                changed.Clear();
                var gain = dev.FindInterface<RangeInterface>(PropertyID.Gain, PropertyElementID.Value);
                int before = gain.Value;
                // From here on, the handler cancels every change of this gain interface for the
                // rest of the test.
                gain.PropertyBeforeChange += (s, e) => e.Cancel = true;
                gain.Value = before + 10;
                gain.Update();
                // The +10 write was vetoed: after Update the old value is still there and no
                // PropertyChanged was raised.
                Assert.Equal(before, gain.Value);
                Assert.Empty(changed);
            }
        }

        [Fact]
        public void DeviceList_HoldsTheCamerasAndTheFileEntries_NoneMatchingAnUnsetLicenceSerial()
        {
            var list = VideoCaptureDevice.UniqueDeviceList;
            // The exact order: the two cameras, then the two file entries.
            Assert.Equal(new[] { ColorCamera, MonoCamera, "Import Image", "Import Sequence..." }, list);
            Assert.Equal("30914078", VideoCaptureDevice.GetDeviceSerialNumber(MonoCamera));
            // GetDeviceSerialNumber returns a non-null value for every entry, including the file
            // entries and an unknown name.
            Assert.All(list.Concat(new[] { "no such device" }), d => Assert.NotNull(VideoCaptureDevice.GetDeviceSerialNumber(d)));
        }

        [Fact]
        public void UnpluggedCamera_RaisesDeviceLost_AndTheDeviceTurnsInvalid()
        {
            using (var dev = new VideoCaptureDevice(MonoCamera))
            {
                // One frame first, so the device is live and delivering when the camera is
                // unplugged.
                Frames(dev, 1);
                DeviceLostEventArgs lost = null;
                dev.DeviceLost += (s, e) => lost = e;
                // DeviceLost must be raised during this call. lost is read right afterwards with
                // no wait, and a null would fail the test.
                BRARERIX.Imaging.SimulatedCameras.SetConnected("SimCam Mono 2", false);
                try
                {
                    Assert.Equal("SimCam Mono 2", lost.DeviceName);
                    Assert.False(dev.DeviceValid);
                }
                finally
                {
                    // Reconnects even when the asserts fail, because the other tests of the
                    // collection use the same simulated camera.
                    BRARERIX.Imaging.SimulatedCameras.SetConnected("SimCam Mono 2", true);
                }
            }
        }

        [Fact]
        public void Snapshots_HoldTheLastFrame()
        {
            using (var dev = new VideoCaptureDevice(ColorCamera))
            {
                // Before any frame there is nothing to pick from, so Color.Empty comes back.
                Assert.Equal(Color.Empty, dev.PickColor(0, 0));
                Frames(dev, 1);
                // The snap and the active buffer both come from the last live frame; both are
                // disposed at the end of the block.
                using (var bmp = dev.SnapImage(true, true))
                using (var raw = dev.ImageActiveBuffer)
                {
                    Assert.Equal(new Size(640, 480), bmp.Size);
                    Assert.Equal(ImageType.RGB32, raw.Type);
                }
                Assert.NotEqual(Color.Empty, dev.PickColor(10, 10));
                // x = 640 is one past the last column of a 640-wide frame, so it is out of range
                // and gives Color.Empty.
                Assert.Equal(Color.Empty, dev.PickColor(640, 0));

                dev.Stop();
                // After Stop no frame arrives, so SnapImage blocks. It runs on a pool thread so
                // that the test thread can cancel it.
                var snap = System.Threading.Tasks.Task.Run(() => dev.SnapImage(true, true));
                // Gives the snap time to start waiting before the cancel.
                Thread.Sleep(300);
                dev.CancelAsyncImageSnap();
                // Task.Wait wraps the cancellation in AggregateException; IsType requires the
                // inner exception to be exactly OperationCanceledException.
                var ex = Assert.Throws<AggregateException>(() => snap.Wait(3000));
                Assert.IsType<OperationCanceledException>(ex.InnerException);
            }
        }
    }
}
