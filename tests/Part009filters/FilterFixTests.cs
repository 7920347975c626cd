using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BRARERIX.Image;
using ImageSource;
using RenbeTo.Net;
using RenbeTo.Net.Filter;
using Xunit;

namespace Tests.Part009filters
{
    /// <summary>
    /// A source's multi-frame output property, with no elements: enough for WdrFilter to take its
    /// multi-frame path.
    /// </summary>
    class MultiFrameFilterProperty : PropertyBase
    {
        public MultiFrameFilterProperty() : base(PropertyID.Filter, Guid.Empty, "Test") { }
    }

    /// <summary>
    /// Filters on plain frames: the calibration, tone mapping, threshold and WDR filters, the
    /// managed paths forced through Algorithm.OptimizationSetting where a filter has two.
    /// </summary>
    public partial class FilterListTests
    {
        #region Helpers

        /// <summary>
        /// Runs one filter directly on the given optimization level (CSharp is the managed path).
        /// </summary>
        private ImageDescriptor Transform(IImageTransform filter, ImageDescriptor img, Algorithm.OptimizationLevel level)
        {
            var old = Algorithm.OptimizationSetting;
            Algorithm.OptimizationSetting = level;
            try
            {
                return RunDirect(filter, img);
            }
            finally
            {
                Algorithm.OptimizationSetting = old;
            }
        }

        /// <summary>
        /// Creates a filter class of the program that is not public.
        /// </summary>
        private static IImageTransform Create(string typeName)
        {
            return (IImageTransform)Activator.CreateInstance(typeof(FilterList).Assembly.GetType(typeName, true));
        }

        private static unsafe ImageDescriptor Color32(int w, int h, Func<int, int, int, byte> sample)
        {
            var img = ImageDescriptor.Create(w, h, ImageType.RGB32);
            using (var d = img.GetImageData(ImageLockMode.WriteOnly))
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w * 4; x++)
                        d.BytePtr[y * d.Stride + x] = sample(x / 4, y, x % 4);
            return img;
        }

        private static unsafe ImageDescriptor Rgb64(int w, int h, Func<int, int, int, ushort> sample)
        {
            var img = ImageDescriptor.Create(w, h, ImageType.RGB64);
            using (var d = img.GetImageData(ImageLockMode.WriteOnly))
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w * 4; x++)
                        ((ushort*)(d.BytePtr + y * d.Stride))[x] = sample(x / 4, y, x % 4);
            return img;
        }

        private static unsafe int Sample64(ImageDescriptor img, int x, int y, int c)
        {
            using (var d = img.GetImageData(ImageLockMode.ReadOnly))
                return ((ushort*)(d.BytePtr + y * d.Stride))[x * 4 + c];
        }

        #endregion

        [Fact]
        public void Dfk73_CalibrationWithABlackArea_KeepsTheGainOfTheOtherCells()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dfk73-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string oldDir = Environment.CurrentDirectory;
            try
            {
                // A grey calibration picture whose top left corner is black in every channel.
                using (var bmp = new Bitmap(162, 122))
                {
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.FromArgb(128, 128, 128));
                        g.FillRectangle(Brushes.Black, 0, 0, 60, 40);
                    }
                    bmp.Save(Path.Combine(dir, "73er_full.bmp"), ImageFormat.Bmp);
                    bmp.Save(Path.Combine(dir, "73er_1080p.bmp"), ImageFormat.Bmp);
                }
                Environment.CurrentDirectory = dir;
                var filter = Create("RenbeTo.Net.Dfk73");
                Environment.CurrentDirectory = oldDir;

                // Map rows are read bottom-up, so the image's top left lies far from the black area
                // and keeps gain 1.
                var result = Transform(filter, Image32(64, 48, (x, y) => 100), Algorithm.OptimizationLevel.CSharp);
                for (int c = 0; c < 3; c++)
                    Assert.InRange(Byte(result, 2, 2, 4, c), 98, 101);
            }
            finally
            {
                Environment.CurrentDirectory = oldDir;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ToneMappingY_ManagedPath_MapsEveryPixelAndKeepsAlpha()
        {
            var filter = new ToneMappingY();
            var result = Transform(filter, Rgb64(16, 16, (x, y, c) => (ushort)(c == 3 ? 0xffff : 1000 * (c + 1))), Algorithm.OptimizationLevel.CSharp);
            // A uniform frame gives a uniform result: the right-hand pixels are mapped as the left.
            for (int c = 0; c < 3; c++)
            {
                Assert.True(Sample64(result, 1, 8, c) > 1000 * (c + 1), "channel " + c + ": " + Sample64(result, 1, 8, c));
                Assert.Equal(Sample64(result, 1, 8, c), Sample64(result, 12, 8, c));
            }
            Assert.Equal(0xffff, Sample64(result, 12, 8, 3));
        }

        [Theory]
        [InlineData(Algorithm.OptimizationLevel.CSharp)]
        [InlineData(Algorithm.OptimizationLevel.C)]
        public void ToneMappingY_OneBlackPixel_BarelyChangesTheMapping(Algorithm.OptimizationLevel level)
        {
            // Blocks of 2000..9000 grey; the second frame differs only by two black pixels, which
            // the luminance sampling takes as one zero sample.
            Func<int, int, int, ushort> blocks = (x, y, c) => (ushort)(c == 3 ? 0xffff : 2000 + 1000 * ((x / 8 + y / 8) % 8));
            int[] probe = new int[2];
            for (int k = 0; k < 2; k++)
            {
                bool black = k == 1;
                // A new filter starts with a fresh exponent; 20 frames let it settle.
                var filter = new ToneMappingY();
                ImageDescriptor result = null;
                for (int i = 0; i < 20; i++)
                    result = Transform(filter, Rgb64(256, 256, (x, y, c) => black && y == 0 && x < 2 && c < 3 ? (ushort)0 : blocks(x, y, c)), level);
                probe[k] = Sample64(result, 40, 40, 1);
            }
            Assert.True(Math.Abs(probe[0] - probe[1]) < 1000, probe[0] + " / " + probe[1]);
        }

        [Fact]
        public void TresholdColor_EachChannelAgainstItsOwnMean_OverTheWholeRow()
        {
            var filter = Create("RenbeTo.Net.Filter.treshold_color");
            // A uniform colour equals its mean in every channel, so every byte becomes 255.
            var result = Transform(filter, Color32(16, 8, (x, y, c) => (byte)(c == 3 ? 255 : 10 + 95 * c)), Algorithm.OptimizationLevel.CSharp);
            for (int c = 0; c < 4; c++)
            {
                Assert.Equal(255, Byte(result, 2, 4, 4, c));
                Assert.Equal(255, Byte(result, 12, 4, 4, c));
            }
            // A dark pixel beside bright ones is below its mean and becomes 0.
            result = Transform(filter, Image32(16, 8, (x, y) => (byte)(x < 8 ? 50 : 200)), Algorithm.OptimizationLevel.CSharp);
            Assert.Equal(0, Byte(result, 7, 4, 4, 1));
            Assert.Equal(255, Byte(result, 12, 4, 4, 1));
        }

        [Fact]
        public void EqualizeHist_WidthNotAMultipleOfFour_EqualizesTheLastRowToo()
        {
            Only("EqualizeHist", "Factor", 1.0f);
            // 250 pixels a row, padded to 252 bytes; each row has one value, 100..115 down the rows,
            // so the brightest value, in the last rows, becomes white.
            var result = Run(Image8(250, 128, ImageType.Y800, (x, y) => (byte)(100 + y / 8)));
            Assert.True(Byte(result, 0, 127) > 250, Byte(result, 0, 127).ToString());
            Assert.True(Byte(result, 249, 127) > 250, Byte(result, 249, 127).ToString());
        }

        [Fact]
        public void WdrFilter_SwitchToASourceWithoutMultiFrameOutput_CopiesTheFrameAgain()
        {
            using (var multiFrame = new BitmapImageSource(ImageDescriptor.Create(32, 32, ImageType.RGB32), new IgnoringEventContext()))
            {
                multiFrame.PropertyList.Add(new MultiFrameFilterProperty());
                FilterList.SetNewImageSource(multiFrame);
                Only("WdrFilter", "Auto", false, "Stacking", false);
                Run(Image32(8, 8, (x, y) => 10));
            }

            // The plain source with the filter's defaults: no exposure control, the frame is copied.
            FilterList.SetNewImageSource(_source);
            Only("WdrFilter", "Auto", true, "Stacking", true);
            var result = Run(Image32(8, 8, (x, y) => (byte)(10 * x + y)));
            Assert.Equal(10 * 5 + 3, Byte(result, 5, 3, 4, 1));
        }
    }
}
