/*
 * FilterList tests share the helpers in this part of the partial class. The constructor points
 * FilterList at a fresh 32×32 Y800 source, and Dispose switches every filter off. Only enables a
 * single filter class and sets its properties. Run sends an image through
 * FilterList.NotifyNewImage, while RunDirect calls one filter's Transform. The Image8, Image16 and
 * Image32 builders write known pixels, and Byte and Word read them back. Managed forces the C#
 * code paths and restores the previous setting afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using BRARERIX.Image;
using ImageSource;
using RenbeTo.Net;
using Xunit;

namespace Tests.Part009filters
{
    /// <summary>
    /// Receives nothing: the filter tests only need a source to hand to FilterList.
    /// </summary>
    class IgnoringEventContext : ImageSourceEventContext
    {
        /// <summary>
        /// Every event callback has an empty body.
        /// </summary>
        public void OnDevicePrepare() { }
        public void OnDevicePrepared() { }
        public void OnLiveStart() { }
        public void OnLiveStarted() { }
        public void OnLiveStop() { }
        public void OnImageReady(ImageReadyEventArgs e) { }
        public void OnDeviceLost(DeviceLostEventArgs e) { }
        public void OnPropertyBeforeChange(PropertyUpdateEventArgs e) { }
        public void OnPropertyChanging(PropertyUpdateEventArgs e) { }
        public void OnPropertyChanged(PropertyUpdateEventArgs e) { }
        public void OnPropertyInvalid(PropertyUpdateEventArgs e) { }
    }

    /// <summary>
    /// Each exported filter, run through FilterList as the program runs it (SetNewImageSource,
    /// Enabled, NotifyNewImage) on a small image with known pixels. FilterList is static, so the
    /// tests share one collection with the other tests that open a device.
    /// </summary>
    [Collection("RenbeTo.Net static state")]
    public partial class FilterListTests : IDisposable
    {
        /// <summary>
        /// The source each test's ImageTransformParameters is built from; the constructor gives it
        /// to FilterList.
        /// </summary>
        private readonly BitmapImageSource _source;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with FilterList set to
        /// its own new source.
        /// </summary>
        public FilterListTests()
        {
            _source = new BitmapImageSource(ImageDescriptor.Create(32, 32, ImageType.Y800), new IgnoringEventContext());
            FilterList.SetNewImageSource(_source);
        }

        public void Dispose()
        {
            // The filters are shared statics, so one left enabled would also run in the next
            // test's pipeline.
            foreach (var f in FilterList.SupportedFilters)
                f.Enabled = false;
            _source.Dispose();
        }

        #region Helpers

        /// <summary>
        /// Switches on only the filter of the given class and sets its parameters.
        /// </summary>
        internal static IImageTransform Only(string className, params object[] nameValuePairs)
        {
            // Every supported filter is visited, so each one except the named class ends up
            // disabled.
            IImageTransform target = null;
            foreach (var f in FilterList.SupportedFilters)
            {
                f.Enabled = f.GetType().Name == className;
                // Enabled is read back after the assignment, so `target` is only taken if the
                // filter accepted being enabled.
                if (f.Enabled)
                    target = f;
            }
            Assert.NotNull(target);
            // Names sit at even indexes and values after them. The values need the property's
            // exact type, such as 1.0f for a float, since PropertyInfo.SetValue does not convert
            // an int.
            for (int i = 0; i < nameValuePairs.Length; i += 2)
                target.GetType().GetProperty((string)nameValuePairs[i]).SetValue(target, nameValuePairs[i + 1], null);
            return target;
        }

        private ImageDescriptor Run(ImageDescriptor img)
        {
            // A new parameters object for each frame, so an error flag from one run cannot carry
            // into the next.
            var param = new ImageTransformParameters(_source);
            var result = FilterList.NotifyNewImage(img, param);
            // On error, the overlay strings the filters wrote become the failure message.
            Assert.False(param.ErrorOccured, string.Join("", param.OverlayStrings));
            return result;
        }

        /// <summary>
        /// Writes one byte per pixel into h lines of w bytes, stepping by Stride so padding bytes
        /// are skipped. For YUV8planar only these first h lines are written.
        /// </summary>
        internal static unsafe ImageDescriptor Image8(int w, int h, ImageType type, Func<int, int, byte> pixel)
        {
            var img = ImageDescriptor.Create(w, h, type);
            using (var d = img.GetImageData(ImageLockMode.WriteOnly))
            {
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        d.BytePtr[y * d.Stride + x] = pixel(x, y);
            }
            return img;
        }

        /// <summary>
        /// Writes one 16-bit sample per pixel, each line starting at BytePtr + y × Stride.
        /// </summary>
        private static unsafe ImageDescriptor Image16(int w, int h, Func<int, int, ushort> pixel)
        {
            var img = ImageDescriptor.Create(w, h, ImageType.Y16);
            using (var d = img.GetImageData(ImageLockMode.WriteOnly))
            {
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        ((ushort*)(d.BytePtr + y * d.Stride))[x] = pixel(x, y);
            }
            return img;
        }

        /// <summary>
        /// Writes the grey value into B, G and R and sets alpha to 255.
        /// </summary>
        private static unsafe ImageDescriptor Image32(int w, int h, Func<int, int, byte> gray)
        {
            var img = ImageDescriptor.Create(w, h, ImageType.RGB32);
            using (var d = img.GetImageData(ImageLockMode.WriteOnly))
            {
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        byte* p = d.BytePtr + y * d.Stride + x * 4;
                        p[0] = p[1] = p[2] = gray(x, y);
                        p[3] = 255;
                    }
            }
            return img;
        }

        /// <summary>
        /// Byte c of pixel (x, y) with the given bytes per pixel, read in the image's own type.
        /// </summary>
        private static unsafe int Byte(ImageDescriptor img, int x, int y, int bpp = 1, int c = 0)
        {
            // Example: Byte(img, 5, 3, 4, 1) reads offset 3 × Stride + 5 × 4 + 1, the green byte
            // of pixel (5, 3) in RGB32.
            using (var d = img.GetImageData(ImageLockMode.ReadOnly))
                return d.BytePtr[y * d.Stride + x * bpp + c];
        }

        /// <summary>
        /// The first 16-bit plane's sample at (x, y).
        /// </summary>
        private static unsafe int Word(ImageDescriptor img, int x, int y)
        {
            // The lock has no type argument, so the pointer is cast to 16 bits whatever the
            // image's format is.
            using (var d = img.GetImageData(ImageLockMode.ReadOnly))
                return ((ushort*)(d.BytePtr + y * d.Stride))[x];
        }

        /// <summary>
        /// Runs the filter directly, outside FilterList.
        /// </summary>
        private ImageDescriptor RunDirect(IImageTransform filter, ImageDescriptor img)
        {
            // Bypasses FilterList, so neither the filter's Enabled flag nor the list's order has
            // any effect here.
            return filter.Transform(img, new ImageTransformParameters(_source));
        }

        /// <summary>
        /// Runs the action with the filters' managed (C#) paths chosen, then restores the setting.
        /// </summary>
        private static void Managed(Action action)
        {
            // The finally block restores the old level even when an assertion inside the action
            // throws.
            var saved = Algorithm.OptimizationSetting;
            Algorithm.OptimizationSetting = Algorithm.OptimizationLevel.CSharp;
            try { action(); }
            finally { Algorithm.OptimizationSetting = saved; }
        }

        #endregion

        [Fact]
        public unsafe void SupportedFilters_ForY800AndRgb32Sources_ListTheExportedFiltersInPriorityOrder()
        {
            // The exported filters in the order FilterList applies them.
            var expected = new[] { "Stacking", "WdrFilter", "ToneMappingY", "DeBayerFilter", "BrightnessContrast", "SharpnessDenoise",
                                   "EqualizeHist", "Sobel", "Vignetting", "PerspectiveDistortion", "SoftLight", "WarpPerspective" };
            Assert.Equal(expected, FilterList.SupportedFilters.Select(f => f.GetType().Name).ToArray());

            using (var rgb = new BitmapImageSource(ImageDescriptor.Create(32, 32, ImageType.RGB32), new IgnoringEventContext()))
            {
                // An RGB32 source yields the same list as the Y800 source.
                FilterList.SetNewImageSource(rgb);
                Assert.Equal(expected, FilterList.SupportedFilters.Select(f => f.GetType().Name).ToArray());
            }
        }

        [Fact]
        public void NotifyNewImage_AllFiltersOff_ReturnsTheSameImage()
        {
            // With every filter off, NotifyNewImage hands back the input object itself, not a
            // copy.
            foreach (var f in FilterList.SupportedFilters)
                f.Enabled = false;
            var img = Image8(8, 8, ImageType.Y800, (x, y) => 7);
            Assert.Same(img, Run(img));
        }

        [Fact]
        public void Stacking_Averaging_MeansTheLastFrames()
        {
            // With StackingEnabled false, the last BufferCount frames are averaged: (1000 + 3000)
            // / 2 = 2000.
            Only("Stacking", "StackingEnabled", false, "BufferCount", 2);
            Run(Image16(4, 4, (x, y) => 1000));
            var result = Run(Image16(4, 4, (x, y) => 3000));
            Assert.Equal(2000, Word(result, 1, 1));
        }

        [Fact]
        public void Stacking_Summing_AddsTheLastFramesAndClipsAtWhite()
        {
            // With StackingEnabled true they are summed: 40000 + 40000 = 80000, which clips to
            // 0xffff.
            Only("Stacking", "StackingEnabled", true, "BufferCount", 2);
            Run(Image16(4, 4, (x, y) => 40000));
            var result = Run(Image16(4, 4, (x, y) => 40000));
            Assert.Equal(0xffff, Word(result, 2, 2));
        }

        [Fact]
        public void WdrFilter_SourceWithoutMultiFrameOutput_CopiesTheFrame()
        {
            // The default source has no multi-frame output property, so WdrFilter returns a copy.
            // At (5, 3) the green byte stays 10 × 5 + 3 = 53.
            Only("WdrFilter");
            var img = Image32(8, 8, (x, y) => (byte)(10 * x + y));
            var result = Run(img);
            Assert.NotSame(img, result);
            Assert.Equal(10 * 5 + 3, Byte(result, 5, 3, 4, 1));
        }

        [Fact]
        public void Sobel_VerticalStepEdge_GivesABrightColumnAndDarkFlats()
        {
            Only("Sobel");
            // The step lies between columns 7 and 8. The edge response falls on one of them, and
            // flat areas give 0.
            var result = Run(Image8(16, 16, ImageType.Y800, (x, y) => (byte)(x < 8 ? 0 : 200)));
            Assert.True(Math.Max(Byte(result, 7, 8), Byte(result, 8, 8)) > 100);
            Assert.Equal(0, Byte(result, 3, 8));
            Assert.Equal(0, Byte(result, 12, 8));
        }

        [Fact]
        public void EqualizeHist_NarrowHistogram_IsSpread()
        {
            Only("EqualizeHist", "Factor", 1.0f);
            // The histogram samples every 8th row, so the 16 values 100..115 change down the rows.
            var result = Run(Image8(8, 128, ImageType.Y800, (x, y) => (byte)(100 + y / 8)));
            Assert.True(Byte(result, 4, 127) - Byte(result, 4, 0) > 200, Byte(result, 4, 0) + " .. " + Byte(result, 4, 127));
        }

        [Theory]
        [InlineData("RenbeTo.Net.AdaptiveBin")]
        [InlineData("RenbeTo.Net.Filter.AdaptiveBin")]
        public void AdaptiveBin_SizeNotAMultipleOfTheBlockCount_EdgeBandsUseTheLastBlock(string className)
        {
            // Create builds the non-public class from its name. 68 = 8 blocks of 8 + 4, so the
            // last 4 columns and rows belong to no full block, and they must still come out 0.
            var filter = Create(className);
            // 8 blocks of 8 and 4 pixels over each way; a uniform image is not above its thresholds.
            var result = RunDirect(filter, Image8(68, 68, ImageType.YUV8planar, (x, y) => 100));
            for (int i = 0; i < 68; i++)
            {
                // Checks the last column and the last row at every position.
                Assert.Equal(0, Byte(result, 67, i));
                Assert.Equal(0, Byte(result, i, 67));
            }
        }

        [Fact]
        public void BrightnessContrast_ContrastUp_SpreadsTheValues()
        {
            // The two levels 30000 and 36000 differ by 6000. Contrast 0.5 must widen that gap to
            // more than 8000.
            Only("BrightnessContrast", "Contrast", 0.5f, "Brightness", 0.0f);
            var result = Run(Image16(8, 8, (x, y) => (ushort)(x < 4 ? 30000 : 36000)));
            Assert.True(Word(result, 6, 2) - Word(result, 1, 2) > 8000);
        }

        [Fact]
        public void BrightnessContrast_SecondInstance_UsesItsOwnSettings()
        {
            var first = Only("BrightnessContrast", "Contrast", 0.5f, "Brightness", 0.0f);
            Run(Image16(8, 8, (x, y) => 30000));
            // A second instance, built through its non-public constructor, has default settings.
            // It must leave 30000 within ±1 even though the first instance has raised contrast.
            var second = (IImageTransform)Activator.CreateInstance(first.GetType(), true);
            Assert.InRange(Word(RunDirect(second, Image16(8, 8, (x, y) => 30000)), 2, 2), 29999, 30001);
        }

        [Fact]
        public void DeBayer_UniformRedMosaic_GivesRedPixels()
        {
            // The property takes the filter's own enum type, so the value is built by
            // DeBayerPatternRG.
            Only("DeBayerFilter", "BayerPattern", DeBayerPatternRG());
            // RG pattern: red on even rows and even columns.
            var result = Run(Image8(16, 16, ImageType.Y800, (x, y) => (byte)(x % 2 == 0 && y % 2 == 0 ? 200 : 0)));
            // Demosaicing turns the 8-bit mosaic into RGB32, so Byte reads 4 bytes per pixel in B,
            // G, R order.
            Assert.Equal(ImageType.RGB32, result.Type);
            Assert.True(Byte(result, 8, 8, 4, 2) > 150, "red");
            Assert.True(Byte(result, 8, 8, 4, 1) < 50, "green");
            Assert.True(Byte(result, 8, 8, 4, 0) < 50, "blue");
        }

        private static object DeBayerPatternRG()
        {
            var f = FilterList.SupportedFilters.First(t => t.GetType().Name == "DeBayerFilter");
            // The enum is found through the property's type and parsed from its name, so the test
            // needs no compile-time reference to it.
            return Enum.Parse(f.GetType().GetProperty("BayerPattern").PropertyType, "RG");
        }

        [Fact]
        public void DeBayer_DefaultPattern_IsTheDeclaredBG()
        {
            // BG pattern: blue on even rows and even columns.
            var result = RunDirect(new RenbeTo.Net.Filter.DeBayerFilter(), Image8(16, 16, ImageType.Y800, (x, y) => (byte)(x % 2 == 0 && y % 2 == 0 ? 200 : 0)));
            // With the default pattern, the samples at even column and even row are blue, so byte
            // 0 (blue) is high and byte 2 (red) low.
            Assert.True(Byte(result, 8, 8, 4, 0) > 150, "blue");
            Assert.True(Byte(result, 8, 8, 4, 2) < 50, "red");
        }

        [Fact]
        public void Vignetting_Correction_BrightensCornersRelativeToTheCentre()
        {
            // Bounds from 1.0 to 0.5 with linear power: the centre keeps about its 100, and the
            // corners are raised by more than 50.
            Only("Vignetting", "HigherBound", 1.0f, "LowerBound", 0.5f, "Power", 1.0f, "Inner", 0.0f, "Outer", 0.0f);
            var result = Run(Image32(64, 48, (x, y) => 100));
            int centre = Byte(result, 32, 24, 4, 1);
            int corner = Byte(result, 0, 0, 4, 1);
            Assert.InRange(centre, 95, 105);
            Assert.True(corner > centre + 50, "corner " + corner + " centre " + centre);
        }

        [Fact]
        public void Vignetting_ManagedPathLowerBoundZero_NeverDarkensAPixel()
        {
            Managed(() =>
            {
                // LowerBound 0 with power 1.95 gives a gain that grows without limit toward the
                // corners. Values saturate at 255, and a pixel of 200 may only fall by rounding,
                // to 199.
                Only("Vignetting", "HigherBound", 1.0f, "LowerBound", 0.0f, "Power", 1.95f, "Inner", 0.0f, "Outer", 0.0f);
                var result = Run(Image32(64, 48, (x, y) => 200));
                // The gain is at least 1 everywhere and grows without bound toward the corners.
                for (int y = 0; y < 48; y++)
                    for (int x = 0; x < 64; x++)
                        Assert.InRange(Byte(result, x, y, 4, 1), 199, 255);
            });
        }

        [Fact]
        public void PerspectiveDistortion_Barrel_MovesAnOffCentreDot()
        {
            Only("PerspectiveDistortion", "Strength", 128, "VerticalOffset", 0f, "HorizontalOffset", 0f);
            // A 3×3 white dot centred at (52, 32), right of the middle on the centre row.
            var result = Run(Image32(64, 64, (x, y) => (byte)(Math.Abs(x - 52) <= 1 && Math.Abs(y - 32) <= 1 ? 255 : 0)));
            double sum = 0, sx = 0;
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    int v = Byte(result, x, y, 4, 1);
                    sum += v;
                    sx += v * x;
                }
            Assert.True(sum > 0, "the dot is still in the image");
            // The green-weighted centroid must move at least 2 pixels from column 52, and sum > 0
            // shows the dot was not pushed out of the frame.
            Assert.True(Math.Abs(sx / sum - 52) >= 2, "dot centre x " + (sx / sum));
        }

        [Fact]
        public void SoftLight_ShadowsUp_LiftsTheDarkHalf()
        {
            // Shadows 127 must lift the dark half's 30 above 40.
            Only("SoftLight", "Shadows", 127);
            var result = Run(Image8(64, 64, ImageType.Y800, (x, y) => (byte)(x < 32 ? 30 : 220)));
            Assert.True(Byte(result, 8, 32) > 40, "dark " + Byte(result, 8, 32));
        }

        [Fact]
        public void SoftLight_ManagedPath_MatchesTheNativePath()
        {
            Only("SoftLight", "Shadows", 127);
            // 60 rows: the last 4 lie in a partial mask cell. The managed path runs first, on a new output image.
            Func<int[]> run = () =>
            {
                // A new input and output each run, so the managed and native passes share no
                // buffers.
                var result = Run(Image8(64, 60, ImageType.Y800, (x, y) => (byte)(x < 32 ? 30 : 220)));
                return Enumerable.Range(0, 64 * 60).Select(i => Byte(result, i % 64, i / 64)).ToArray();
            };
            int[] managed = null;
            // The managed pass runs first. The native pass after it must agree within ±1 at each
            // of the 64 × 60 pixels.
            Managed(() => managed = run());
            var native = run();
            for (int i = 0; i < 64 * 60; i++)
                Assert.InRange(managed[i], native[i] - 1, native[i] + 1);
        }

        [Fact]
        public void WarpPerspective_ConfigOverlay_DrawsTheCentreMarkOnACopy()
        {
            // The overlay cross is drawn at the centre (0.5, 0.5) on a copy of the frame.
            Only("WarpPerspective", "ShowConfigOverlay", true, "CenterX", 0.5f, "CenterY", 0.5f);
            var result = Run(Image32(64, 64, (x, y) => 100));
            // The cross is red (B, G, R = 0, 0, 255); far from it the source is copied.
            Assert.Equal(255, Byte(result, 32, 32, 4, 2));
            // The cross is pure red, so its blue byte is 0 while pixel (2, 60), far from the
            // cross, keeps the source value of 100.
            Assert.Equal(0, Byte(result, 32, 32, 4, 0));
            Assert.Equal(100, Byte(result, 2, 60, 4, 0));
        }

        [Fact]
        public void WarpPerspective_CenterY_ReadsBackAsSet()
        {
            var warp = Only("WarpPerspective", "CenterY", 0.25f);
            // The value must come back as exactly 0.25f, with no rounding.
            Assert.Equal(0.25f, (float)warp.GetType().GetProperty("CenterY").GetValue(warp, null));
        }

        [Fact]
        public void WarpPerspective_NewSizeWithTheSameArea_RebuildsTheTable()
        {
            var warp = Only("WarpPerspective", "ShowConfigOverlay", false, "CenterX", 0.5f, "CenterY", 0.5f);
            // A fresh instance, never run before, computes the reference result for 32×64.
            var fresh = (IImageTransform)Activator.CreateInstance(warp.GetType(), true);
            fresh.GetType().GetProperty("ShowConfigOverlay").SetValue(fresh, false, null);
            Func<int, int, ImageDescriptor> image = (w, h) => Image32(w, h, (x, y) => (byte)(3 * x + y));
            var expected = RunDirect(fresh, image(32, 64));
            // 64×32 has the same area, 2048 pixels, as 32×64. Switching between them must still
            // rebuild the table, so every green byte must match the reference.
            Run(image(64, 32));
            var result = Run(image(32, 64));
            for (int i = 0; i < 32 * 64; i++)
                Assert.Equal(Byte(expected, i % 32, i / 32, 4, 1), Byte(result, i % 32, i / 32, 4, 1));
        }

        [Fact]
        public void WarpPerspective_FrameFourTimesAsWideAsHigh_KeepsTheTableInBounds()
        {
            Only("WarpPerspective", "ShowConfigOverlay", false, "CenterX", 0.5f, "CenterY", 0.5f);
            // The unrolled ring is taller than this frame; writing its rows outside the table broke the heap.
            Assert.Equal(new System.Drawing.Size(640, 160), Run(Image32(640, 160, (x, y) => (byte)(3 * x + y))).Size);
            // The collection runs right after the filter, so heap damage from out-of-range writes
            // surfaces inside this test.
            GC.Collect();
        }

        [Fact]
        public unsafe void ToneMappingY_DarkImage_IsBrightened()
        {
            // The input is a dark RGB64 ramp 2000 + 100 × x with opaque alpha.
            Only("ToneMappingY");
            var img = ImageDescriptor.Create(16, 16, ImageType.RGB64);
            using (var d = img.GetImageData(ImageLockMode.WriteOnly))
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16 * 4; x++)
                        ((ushort*)(d.BytePtr + y * d.Stride))[x] = (ushort)(x % 4 == 3 ? 0xffff : 2000 + 100 * (x / 4));
            var result = Run(img);
            using (var d = result.GetImageData(ImageLockMode.ReadOnly))
                Assert.True(((ushort*)(d.BytePtr + 8 * d.Stride))[8 * 4 + 1] > 2800);
        }

        [Fact]
        public void SharpnessDenoise_Sharpness_OvershootsAtAnEdge()
        {
            // Sharpening only, with denoise off, on a step from 100 to 150 between columns 7 and
            // 8.
            Only("SharpnessDenoise", "Sharpness", 14, "Denoise", 0);
            var img = Image8(16, 16, ImageType.YUV8planar, (x, y) => (byte)(x < 8 ? 100 : 150));
            var result = Run(img);
            int darkSide = Byte(result, 7, 8);
            int brightSide = Byte(result, 8, 8);
            // At least one side must overshoot: below 100 on the dark side or above 150 on the
            // bright side.
            Assert.True(darkSide < 100 || brightSide > 150, darkSide + " / " + brightSide);
        }
    }
}
