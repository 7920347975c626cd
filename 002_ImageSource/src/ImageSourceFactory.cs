/*
 * Holds the image-source plumbing for importing still images as if they were a camera: exposure
 * helpers, pixel accessors, file import, two factories and a timer-driven source. The Exposure
 * helpers measure brightness at chosen points and nudge an exposure value toward a reference,
 * keeping their auto-reference state in static fields. The sequence factory lets the user pick
 * several files, converts each to Rgb64, and estimates each frame's relative exposure from the
 * previous frame's mid-tones. It then blends all frames into one Rgb64 image using per-frame gamma
 * tables and normalized weights. Either factory wraps its result in a BitmapImageSource, which
 * re-emits the same image every 100 ms while live and not paused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BRARERIX.Image;
using Util;

namespace ImageSource
{
    /// <summary>
    /// Static helpers for auto exposure; the auto-reference fields are static, so every caller of
    /// calc_auto_reference shares and advances one state.
    /// </summary>
    public static class Exposure
    {
        /// <summary>
        /// Scales the result of calc_auto_reference by value / 128, so at 128 the scaling leaves
        /// the reference unchanged.
        /// </summary>
        static int exposure_reference_val = 0x80;
        /// <summary>
        /// Reference last returned by calc_auto_reference, passed back in as the applied reference
        /// for the next hysteresis check.
        /// </summary>
        static int auto_ref_current_reference = 128;
        /// <summary>
        /// Running reference that calc_adjusted_auto_reference_ moves a few steps per call, even
        /// when the applied reference stays put.
        /// </summary>
        static int auto_ref_calculated_reference = 128;

        /// <summary>
        /// Distance value meaning "brightness equals reference"; calc_dist returns 100 for a
        /// perfect match.
        /// </summary>
        const int dist_mid = 100;
        /// <summary>
        /// Half of this (32) is the smallest exposure change calc_exposure will report instead of
        /// keeping the current value.
        /// </summary>
        const int granularity = 64;
 
        /// <summary>
        /// Returns the mean brightness at the points on an 8-bit scale; 16-bit images are averaged
        /// in full precision and then shifted down. An empty point array returns 0 before any pixel
        /// is touched.
        /// </summary>
        public static unsafe int GetBrightness(ImageData imgData, Point[] points)
        {
            if (points.Length == 0)
                return 0;
            long brightnessSum = 0;
            int stride = imgData.Stride;
            int width = imgData.Width;
            int height = imgData.Height;
            byte* p = (byte*)imgData.Ptr;

            if (imgData.Type == ImageType.Integer16)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    var pt = points[i];
                    var pix = (ushort*)(p + pt.Y * stride);
                    // Averages three neighbouring samples, so every point must leave one column to
                    // the right and one row below inside the buffer. The stride is in bytes, so one
                    // row is stride / 2 samples.
                    brightnessSum += (pix[pt.X] + pix[pt.X + 1] + pix[pt.X + stride / 2 + 1]) / 3;
                }
                // The division happens before the shift, e.g. a mean of 32768 becomes 32768 >> 8 =
                // 128.
                return (int)(brightnessSum / points.Length) >> 8;
            }
            else
            {
                for (int i = 0; i < points.Length; i++)
                {
                    var pt = points[i];
                    var pix = p + pt.Y * stride;
                    // For 8-bit data the stride in bytes equals the stride in samples, so the
                    // neighbour below is at stride + 1.
                    brightnessSum += (pix[pt.X] + pix[pt.X + 1] + pix[pt.X + stride + 1]) / 3;
                }
                return (int)(brightnessSum / points.Length);
            }
        }

        /// <summary>
        /// Ratio of reference to brightness in percent, e.g. reference 128 and brightness 64 give
        /// 128 * 100 / 64 = 200, meaning the image is half as bright as wanted.
        /// </summary>
        public static int calc_dist(int reference_val, int brightness_val)
        {
            // A black reading is treated as 1 so the division cannot fail; the distance then
            // becomes reference * 100.
            if (brightness_val == 0)
                brightness_val = 1;
            return reference_val * dist_mid / brightness_val;
        }

        /// <summary>
        /// Scales the exposure by a damped distance: averaging dist with two parts of 100 corrects
        /// only a third of the error per call. Example: dist 200 gives (200 + 200) / 3 = 133, so
        /// exposure 1000 becomes 1330.
        /// </summary>
        public static int calc_exposure(int dist, int exposure, int min, int max, int value)
        {
            dist = (dist + 2 * dist_mid) / 3;
            exposure = (int)(exposure * dist / dist_mid);
            // Changes smaller than 32 return value unchanged, so tiny corrections do not make the
            // exposure jitter.
            if (Math.Abs(exposure - value) < granularity / 2)
                return value;
            // Larger changes are clamped to the allowed exposure range.
            return Algorithm.Clip(exposure, min, max);
        }

        /// <summary>
        /// Advances the shared auto reference from the share of very bright pixels and returns it
        /// scaled by exposure_reference_val / 128. For example, a calculated 120 stays 120 at the
        /// default scale.
        /// </summary>
        public static int calc_auto_reference(float factor_y_vgt240)
        {
            // The user reference is exposure_reference_val, and the last applied value decides
            // whether the new one is taken; the running reference is updated through ref.
            var calculated_reference = calc_adjusted_auto_reference(factor_y_vgt240, exposure_reference_val, auto_ref_current_reference, ref auto_ref_calculated_reference);
            auto_ref_current_reference = calculated_reference;
            // Only the value that passed the hysteresis check is stored as current, so it changes
            // in jumps of more than 8.
            return (int)(((double)calculated_reference * (double)exposure_reference_val) / 128.0);
        }

        /// <summary>
        /// One adjustment step of the reference. Above 15 % bright pixels it drops by at most 8,
        /// below 1 % it rises by at least 2 while under the user reference, and between those
        /// limits it holds.
        /// </summary>
        public static int calc_adjusted_auto_reference_(float factor_of_y_values_greater_240, int user_reference, int calculated_reference)
        {
            int reference_temp = calculated_reference;
            if (factor_of_y_values_greater_240 > 0.15f)
            {
                // The float is truncated, e.g. a factor of 0.2 gives 40 * 0.2 - 4 + 0.5 = 4.5, a
                // drop of 4; from a factor of 0.3 upward the drop reaches the cap of 8.
                reference_temp -= (int)Math.Min(8, 40f * factor_of_y_values_greater_240 - 4 + 0.5f);
            }
            else if (reference_temp < user_reference)
            {
                if (factor_of_y_values_greater_240 < 0.01f)
                {
                    // With no bright pixels at all the rise is 2, and a factor of 0.005 gives 400
                    // * 0.005 + 2 = 4. This rise may pass the user reference by a few steps.
                    reference_temp += (int)(400f * factor_of_y_values_greater_240 + 2);
                }
            }
            // The result always stays in the 8-bit range 0 to 255.
            return Algorithm.Clip((reference_temp), 0, 255);
        }

        /// <summary>
        /// Updates the running reference by one step but reports a new value only when it has moved
        /// more than 8 away from the applied one. This hysteresis keeps small drifts from changing
        /// the exposure.
        /// </summary>
        public static int calc_adjusted_auto_reference(float factor_of_y_values_greater_240, int user_reference, int applied_reference, ref int calculated_reference)
        {
            calculated_reference = calc_adjusted_auto_reference_(factor_of_y_values_greater_240, user_reference, calculated_reference);

            if (Math.Abs(applied_reference - calculated_reference) > 8) 
                return calculated_reference;
            return applied_reference;
        }
        /// <summary>
        /// Returns a new exposure when brightness is outside a small band around the reference,
        /// otherwise the current exposure.
        /// </summary>
        public static int calc_auto_gain_exposure_iris(double expValue, double expMin, double expMax, int brightness, int reference_value)
        {
            int exposure = (int)expValue;
            int dist = Exposure.calc_dist(reference_value, (int)brightness);

            // Distances 96 to 104 count as on target, e.g. reference 128 and brightness 125 give
            // 102 and no change.
            if ((dist < 3 * 32) || (dist > 104))
            {
                int newExpo = 0;
                // The same value is passed as current exposure and as value, so calc_exposure's
                // 32-step dead band compares against the unchanged exposure.
                newExpo = Exposure.calc_exposure(dist, (int)exposure, (int)expMin, (int)expMax, (int)expValue);
                if (newExpo != exposure)
                {
                    return newExpo;
                }
            }
            return exposure;
        }
    }

    /// <summary>
    /// Reads 8-bit pixels through the raw pointer taken at construction; the object keeps no
    /// reference to the ImageData, so the caller must keep that buffer valid while get is used.
    /// </summary>
    class BytePixelData : IPixelData
    {
        int _stride;
        unsafe byte* _srcPtr;
        public unsafe BytePixelData(ImageData data)
        {
            _stride = data.Stride;
            _srcPtr = data.BytePtr;
        }

        public unsafe int get(int x, int y)
        {
            // Row offset uses the stride in bytes and x indexes single-byte samples.
            return (_srcPtr + y*_stride)[x];
        }
    }

    /// <summary>
    /// Reads 16-bit pixels and reduces them to 8 bits by keeping the high byte, e.g. 0xABCD gives
    /// 0xAB.
    /// </summary>
    class UShortPixelData : IPixelData
    {
        int _stride;
        unsafe byte* _srcPtr;
        public unsafe UShortPixelData(ImageData data)
        {
            _stride = data.Stride;
            _srcPtr = data.BytePtr;
        }

        public unsafe int get(int x, int y)
        {
            // Each sample is two bytes wide, so x is doubled before the cast to ushort.
            var p = (ushort*)(_srcPtr + y*_stride + x * 2);
            return (*p) >> 8;
        }
    }

    public static partial class ImageImport
    {
        /// <summary>
        /// Loads a file into an ImageDescriptor, trying the TIFF loader first for any extension
        /// containing "TIF" (so .tif and .tiff in any case).
        /// </summary>
        public static ImageDescriptor CreateImageDescriptor(string name)
        {
            ImageDescriptor desc = null;
            if (Path.GetExtension(name).ToUpper().Contains("TIF"))
            {
                desc = LoadTiff(name);
                // When LoadTiff returns null, the file is opened through System.Drawing instead.
                if (desc == null)
                {
                    var img = new System.Drawing.Bitmap(name);
                    desc = new ImageDescriptor(img);
                }
            }
            else
            {
                var img = new System.Drawing.Bitmap(name);
                desc = new ImageDescriptor(img);
            }
            return desc;
        }

        /// <summary>
        /// Maps TIFF-style bit depth and samples per pixel to an ImageType; 3 and 4 samples map to
        /// the same RGB type.
        /// </summary>
        public static ImageType GetImageType(int bitsPersample, int samplesPerPixel)
        {
            switch (bitsPersample)
            {
                case 8:
                    switch (samplesPerPixel)
                    {
                        case 1:
                            return ImageType.Bayer8;
                        case 3:
                        case 4:
                            return ImageType.RGB24;
                    }
                    // Unlisted sample counts, e.g. 8 bits with 2 samples, fall out of the inner
                    // switch and end as Undef.
                    break;
                case 16:
                    switch (samplesPerPixel)
                    {
                        case 1:
                            return ImageType.Integer16;
                        case 3:
                        case 4:
                            return ImageType.Rgb64;
                    }
                    break;
                case 32:
                    {
                        switch (samplesPerPixel)
                        {
                            case 1:
                                return ImageType.Fixed32;
                            case 3:
                            case 4:
                                // 32-bit colour data maps to Rgb64, the same type as 16-bit
                                // colour.
                                return ImageType.Rgb64;
                        }
                    }
                    break;
            }
            return ImageType.Undef;
        }
    }

    /// <summary>
    /// Factory that merges a user-chosen series of images into one Rgb64 image and serves it as a
    /// BitmapImageSource.
    /// </summary>
    public class C_SequenceImageSourceFactory : ImageSourceFactory
    {
        class ImageFileDesc
        {
            public string Filename {get; set; }
            public float Exposure { get; set; }
        }

        private string _deviceName;
        /// <summary>
        /// Static, so the dialog reopens in the last folder and filter for every instance of this
        /// factory; these are separate from BitmapImageSourceFactory's fields.
        /// </summary>
        static string _lastDirectory = string.Empty;
        static int _lastFilterIndex = 0;

        /// <summary>
        /// Turns relative exposures into blend weights that sum to 65535, so a pixel at full value
        /// in every frame maps to full scale.
        /// </summary>
        private float[] GetExposurefactors(float[] exposures)
        {
            float sumFactors = 0;
            var factors = new float[exposures.Length];
            for (int i = 0; i < exposures.Length; i++)
            {
                // Weight is last exposure / own exposure, halved, plus 0.5. With exposures 1 and
                // 2, the weights are 1.5 and 1.0, and after normalising they become 0.6 and 0.4 of
                // 65535.
                factors[i] = (float)((double) exposures[exposures.Length - 1]/exposures[i])*0.5f + 0.5f;
                sumFactors += 1.0f*factors[i];
            }
            var scale = 1/sumFactors;
            return factors.Select(f => f*scale*65535).ToArray();
        }

        /// <summary>
        /// Builds a 65536-entry table mapping each 16-bit value to pow(v / 65535, 1 / gamma) in
        /// 0..1; an existing table is left as it is.
        /// </summary>
        void UpdateGammaLut(ref float[] lut, float gamma)
        {
            if (lut == null)
            {
                lut = new float[256*256];
                for (int f = 0; f < lut.Length; ++f)
                {
                    // At 0.5 input, gamma 0.6 gives about 0.31 and gamma 1.4 about 0.61, so early
                    // frames are darkened in mid-tones and late frames brightened.
                    lut[f] = (float) Math.Pow(f/65535.0f, 1.0f/gamma);
                }
            }
        }

        /// <summary>
        /// Blends all source frames into one new Rgb64 image the size of the largest source. Each
        /// pixel is the clamped sum over frames of gamma-table value times weight; weights are
        /// estimated from the frames when not supplied. The sources are not modified and stay owned
        /// by the caller.
        /// </summary>
        unsafe ImageDescriptor StackImages(ImageDescriptor[] srcDescriptions, float[] factors = null)
        {
            var gammaDefaultValue = 0.6f;
            var gammaRange = 1.4f - gammaDefaultValue;
            // Gammas are spread evenly from 0.6 for the first frame to 1.4 for the last. For
            // example, three frames get 0.6, 1.0 and 1.4. A single frame has no spread: it gets
            // the middle gamma 1.0 (the step would divide by zero and make the image black).
            var gammaStep = srcDescriptions.Length > 1 ? gammaRange / (srcDescriptions.Length -1) : 0;
            if (srcDescriptions.Length == 1)
                gammaDefaultValue = 1.0f;
            var gammaLut = new float[srcDescriptions.Length][];

            for (int i = 0; i < srcDescriptions.Length; i++)
            {
                UpdateGammaLut(ref gammaLut[i], gammaDefaultValue + i * gammaStep);
            }

            // Output size is the maximum width and height over all sources.
            var width = srcDescriptions.Max(d => d.Width);
            var height = srcDescriptions.Max(d => d.Height);
            var desc = ImageDescriptor.Create(width, height, ImageType.Rgb64);
            using (var destImg = desc.GetImageData(ImageLockMode.WriteOnly))
            {
                // Every source is turned into a private Rgb64 copy, so the pixel loop can read all
                // of them as RGB64 and can dispose them afterwards.
                var ascDescriptions = srcDescriptions.Select(desc1 =>
                {
                    if (desc1.Type != ImageType.Rgb64)
                    {
                        var d = ImageDescriptor.Create(desc1.Size, ImageType.Rgb64);
                        using (var imgData = desc1.GetImageData(ImageLockMode.ReadOnly))
                        using (var imgDest = d.GetImageData(ImageLockMode.WriteOnly))
                        {
                            // Non-Rgb64 sources are colour-converted into the new buffer.
                            ColorConversion.Transform(imgDest, imgData);
                        }
                        return d;
                    }
                    else
                    {
                        var d = ImageDescriptor.Create(desc1.Size, ImageType.Rgb64);
                        // Rgb64 sources are still copied rather than reused, so disposing the
                        // copies later never touches the caller's images.
                        d._Fill(desc1);
                        return d;
                    }
                }).ToArray();
                // Exposures are measured on the converted copies, since GetPoints and
                // GetExposuresFromImages read pixels as RGB64.
                if (factors == null)
                {
                    var exposures = GetExposuresFromImages(ascDescriptions);
                    factors = GetExposurefactors(exposures);
                }

                // All sources stay locked for the whole pixel loop and are released afterwards,
                // together with the converted copies.
                var srcDatas = ascDescriptions.Select(src => src.GetImageData(ImageLockMode.ReadOnly)).ToArray();
                for (int y = 0; y < height; ++y)
                {
                    // Row pointer into the output; the pointer then advances one RGB64 pixel per
                    // x.
                    var destPtr = (RGB64*)(destImg.BytePtr + y * destImg.Stride);
                    for (int x = 0; x < width; ++x )
                    {
                        int r = 0, g = 0, b = 0;
                        for (int i = 0; i < srcDatas.Length; i++)
                        {
                            var src = (RGB64*) (srcDatas[i].BytePtr + y * srcDatas[i].Stride);
                            src = src + x;
                            // Each 16-bit channel value indexes the frame's gamma table and is
                            // multiplied by that frame's weight.
                            r += (int)(gammaLut[i][src->R] * factors[i]);
                            g += (int)(gammaLut[i][src->G] * factors[i]);
                            b += (int)(gammaLut[i][src->B] * factors[i]);
                        }
                        // Sums are clamped to 0..65535 before narrowing to ushort, so rounding
                        // cannot wrap.
                        destPtr->R = (ushort)Math.Max(0, Math.Min(0xffff, r));
                        destPtr->G = (ushort)Math.Max(0, Math.Min(0xffff, g));
                        destPtr->B = (ushort)Math.Max(0, Math.Min(0xffff, b));
                        destPtr++;
                    }
                }
                // The locks are released and the converted copies freed in the same pass, each
                // lock before the copy it belongs to.
                for (int i = 0; i < srcDatas.Length; i++)
                {
                    srcDatas[i].Dispose();
                    ascDescriptions[i].Dispose();
                }
            }
            return desc;
        }

        // Get points, where brightness is between specified minumum and maximum values 
        unsafe Point[] GetPoints(ImageData imgData, int min, int max, ref int brightness)
        {
            // Samples a grid every 32 pixels in both directions, converts each RGB64 pixel to
            // 8-bit luminance, and keeps the points whose luminance lies in min..max. Their mean
            // luminance is added to the incoming brightness and divided by the count; callers pass
            // 0.
            int stride = imgData.Stride;
            int width = imgData.Width;
            int height = imgData.Height;
            byte* p = (byte*)imgData.Ptr;
            List<Point> points = new List<Point>();
            int step = 32;
            for (int y = 0; y < height; y += step)  
            {
                var srow = (RGB64*)(p + y * stride);
                for (int x = 0; x < width; x += step)
                {
                    var ptr = srow+x;
                    int r = ((*ptr).R >> 8);
                    int g = ((*ptr).G >> 8);
                    int b = ((*ptr).B >> 8);
                    // The weights 79, 150 and 27 sum to 256, so the shift returns luminance in
                    // 0..255; white gives 255.
                    int lum = (int)((r * 79 + g * 150 + b * 27) >> 8);
                    if (lum >= min && lum <= max)
                    {
                        brightness += lum;
                        points.Add( new Point(x, y));
                    }
                }
            }
            // With no matching points brightness is left undivided, i.e. at its incoming value.
            if (points.Count > 0)
                brightness /= points.Count;
            return points.ToArray();
        }

        /// <summary>
        /// Estimates each frame's exposure relative to the first. Each step compares the previous
        /// frame's mid-tones (luminance 32 to 128) with the same pixels in the current frame and
        /// multiplies the previous exposure by their ratio.
        /// </summary>
        unsafe float[] GetExposuresFromImages(ImageDescriptor[] descs)
        {
            float[] exposures = new float[descs.Length];
            // The first frame is the reference, so all other exposures are relative to it.
            exposures[0] = 1.0f;
            for (int iImg = 1; iImg < descs.Length; iImg++)
            {
                int brightness = 0;
                // Points are chosen on the previous frame and then read back in the current one,
                // so both averages cover the same pixels.
                using (var imgData = descs[iImg-1].GetImageData(ImageLockMode.ReadOnly))
                {
                    int avg = 0;
                    var points = GetPoints(imgData, 32, 128, ref brightness);
                    // With two or fewer usable points the step falls back to a ratio of 1 (also
                    // when the previous frame has no mid-tones at all, which would divide 0 by 0,
                    // and when the current frame is black there, which would give an exposure of 0
                    // and an infinite weight).
                    if (points.Length > 2)
                    {
                        using (var imgCur = descs[iImg].GetImageData(ImageLockMode.ReadOnly))
                        {
                            for (int j = 0; j < points.Length; j++)
                            {
                                var point = points[j];
                                var ptr = (RGB64*) (imgCur.BytePtr + point.Y*imgCur.Stride) + point.X;
                                int r = ((*ptr).R >> 8);
                                int g = ((*ptr).G >> 8);
                                int b = ((*ptr).B >> 8);
                                int lum = (int) ((r*79 + g*150 + b*27) >> 8);
                                avg += lum;
                            }
                        }
                        avg /= points.Length;
                    }
                    else
                    {
                        avg = brightness;
                    }
                    // Example: mid-tones averaging 64 in the previous frame and 128 in the current
                    // one give a ratio of 2, doubling the exposure. A zero on either side keeps
                    // the previous exposure.
                    exposures[iImg] = brightness > 0 && avg > 0 ? exposures[iImg - 1]*((float)avg / (float)brightness) : exposures[iImg - 1];
                }
            }
            return exposures;
        }

        /// <summary>
        /// Builds an OpenFileDialog filter from the installed GDI+ encoders, one "name
        /// (extensions)|extensions" pair per encoder. It ends with an "All Documents" entry listing
        /// every extension.
        /// </summary>
        public string FileFilter
        {
            get
            {
                string filter = string.Empty;
                var encoders = ImageCodecInfo.GetImageEncoders();
                string allDocs = string.Empty;
                string sep = string.Empty;

                foreach (var enc in encoders)
                {
                    // Drops the first eight characters of the codec name and replaces "Codec" with
                    // "Files" for the label.
                    var name = enc.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                    filter = string.Format("{0}{1}{2} ({3})|{3}",
                        filter, sep, name, enc.FilenameExtension);
                    // Collects every encoder's extension list, each followed by ";", for the final
                    // entry.
                    allDocs += enc.FilenameExtension + ";";
                    sep = "|";
                }
                filter = string.Format("{0}{1}{2} ({3})|{3}", filter, sep, "All Documents", allDocs);
                return filter;
            }
        }

        /// <summary>
        /// Declared and raised by OnDeviceListChanged.
        /// </summary>
        public event EventHandler<DeviceListChangedEventArgs> DeviceListChnaged;

        public C_SequenceImageSourceFactory()
        {
            // Used as the dialog title.
            _deviceName = "Import Sequence...";
        }

        public string GetDeviceSerialNumber(string name)
        {
            return string.Empty;
        }

        protected void OnDeviceListChanged()
        {
            if (DeviceListChnaged != null)
            {
                DeviceListChnaged.Invoke(this, new DeviceListChangedEventArgs());
            }
        }

        // Create ImageSource
        public ImageSource CreateSource(string name, ImageSourceEventContext context)
        {
            // An existing path opens that single file directly, without stacking.
            if (File.Exists(name))
            {
                return new BitmapImageSource(name, context);
            }
            // Otherwise the user chooses files; several may be selected so they can be stacked.
            var dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.DefaultExt = "tiff";
            dlg.Filter = FileFilter;
            dlg.FilterIndex = _lastFilterIndex;
            dlg.AddExtension = true;
            if (!string.IsNullOrEmpty(_lastDirectory) && Directory.Exists(_lastDirectory))
            {
                dlg.InitialDirectory = _lastDirectory;
            }
            else
            {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            dlg.RestoreDirectory = true;
            dlg.Title = _deviceName;

            try
            {
                // Filter index and folder are stored only after OK, for the next dialog.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    _lastFilterIndex = dlg.FilterIndex;
                    _lastDirectory = Path.GetDirectoryName(dlg.FileName);
                    // Each chosen file is loaded into its own descriptor, in the dialog's order,
                    // which becomes the order of gammas and exposures in StackImages.
                    var descs =
                        dlg.FileNames.Select(f => new ImageFileDesc {Filename = f, Exposure = 1.0f}).ToArray().
                            Select(i => ImageImport.CreateImageDescriptor(i.Filename)).ToArray();
                    // StackImages writes a new image, so the loaded files are disposed right after
                    // and the source owns only the stacked result.
                    var desc = StackImages(descs);
                    foreach (var d in descs)
                        d.Dispose();
                    return new BitmapImageSource(desc, context);
                }
                // A cancelled dialog ends in an exception rather than a null source.
                throw new Exception();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Always lists exactly one entry.
        /// </summary>
        public IEnumerable<string> Sources
        {
            get
            {
                List<string> li = new List<string>();
                li.Add("Import Sequence...");
                return li;
            }
        }
    }

    /// <summary>
    /// Factory for a single image file, chosen by path or through a file dialog.
    /// </summary>
    public class BitmapImageSourceFactory: ImageSourceFactory
    {
        public event EventHandler<DeviceListChangedEventArgs> DeviceListChnaged;
        private string _deviceName = string.Empty;
        public BitmapImageSourceFactory()
        {
            // Sets the shared LocalizationManager resource before reading the localized dialog
            // title.
            LocalizationManager.Resource = Localization.ResourceManager;
            _deviceName = LocalizationManager.GetString("Import_Image");
        }

        /// <summary>
        /// Public statics, shared by all instances, remembering the last folder and filter of this
        /// factory's dialog.
        /// </summary>
        public static string _lastDirectory = string.Empty;
        public static int _lastFilterIndex = 0;

        public string GetDeviceSerialNumber(string name)
        {
            return string.Empty;
        }

        protected void OnDeviceListChanged()
        {
            if (DeviceListChnaged != null)
            {
                DeviceListChnaged.Invoke(this, new DeviceListChangedEventArgs());
            }
        }

        public string FileFilter
        {
            get
            {
                string filter = string.Empty;
                var encoders = ImageCodecInfo.GetImageEncoders();
                string allDocs = string.Empty;
                string sep = string.Empty;
                
                foreach(var enc in encoders)
                {
                    var name = enc.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                    filter = string.Format("{0}{1}{2} ({3})|{3}",
                        filter, sep, name, enc.FilenameExtension);
                    allDocs += enc.FilenameExtension + ";";
                    sep = "|";
                }
                filter = string.Format("{0}{1}{2} ({3})|{3}",filter,sep,"All Documents",allDocs);
                return filter;
            }
        }

        // Create ImageSource
        public ImageSource CreateSource(string name, ImageSourceEventContext context)
        {
            if (File.Exists(name))
            {
                return new BitmapImageSource(name, context);
            }
            var dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.DefaultExt = "jpg";
            dlg.Filter = FileFilter;
            dlg.FilterIndex = _lastFilterIndex;
            dlg.AddExtension = true;
            if (!string.IsNullOrEmpty(_lastDirectory) && Directory.Exists(_lastDirectory))
            {
                dlg.InitialDirectory = _lastDirectory;
            }
            else
            {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            dlg.RestoreDirectory = true;
            dlg.Title = _deviceName;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _lastFilterIndex = dlg.FilterIndex;
                _lastDirectory = Path.GetDirectoryName(dlg.FileName);
                // Only dlg.FileName, the first selected file, is opened.
                return new BitmapImageSource(dlg.FileName, context);
            }
            // A cancelled dialog ends in an exception.
            throw new Exception();
        }

        /// <summary>
        /// The single entry is the localized name set in the constructor.
        /// </summary>
        public IEnumerable<string> Sources
        {
            get
            {
                List<string> li = new List<string>(); 
                li.Add(_deviceName);
                return li;
            }
        }
    }

    /// <summary>
    /// Presents one fixed image as a live camera: a one-shot timer re-arms itself every 100 ms and
    /// raises OnImageReady with the same descriptor. It does so only after StartLive and while not
    /// paused. Dispose frees the image and stops the timer.
    /// </summary>
    public class BitmapImageSource: ImageSource, IDisposable
    {
        private ImageSourceEventContext _eventContext;
        private ImageDescriptor _img;
        public BayerFormat BayerFormat
        {
            get;
            private set;
        }
        public bool AutoWDR
        {
            get;
            set;
        }
        public IEnumerable<Property> Properties
        {
            get { return PropertyList; }
        }
        /// <summary>
        /// One-shot timer, re-armed by each callback rather than running periodically.
        /// </summary>
        private System.Threading.Timer timer;

        /// <summary>
        /// Becomes false once Dispose has released the image.
        /// </summary>
        public bool DeviceValid
        {
            get { return _img != null; }
        }

        public bool LiveVideoRunning
        {
            get { return true; }
        }

        public string SerialNumber
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// The file path, or "Image Sequence..." for a stacked image.
        /// </summary>
        public override string ToString()
        {
            return _filename;
        }

        public Size Size
        {
            get { return _img.Size; }
        }

        /// <summary>
        /// Volatile because the timer callback reads these flags on a thread-pool thread while UI
        /// calls set them.
        /// </summary>
        private volatile bool _disposed = false;
        private volatile bool _pause = false;
        private volatile bool _running = false;
        private string _filename = string.Empty;
        /// <summary>
        /// Serialises the timer callback with Dispose, so no frame is raised once _disposed is set.
        /// </summary>
        private Object _lockObj = new Object();
        public List<Property> PropertyList { get; private set; } = new List<Property>();

        public BitmapImageSource(ImageDescriptor img, ImageSourceEventContext eventContext)
        {
            Initilaize(eventContext, "Image Sequence...", img);
        }

        public BitmapImageSource(string name, ImageSourceEventContext eventContext)
        {
            Initilaize(eventContext, name, ImageImport.CreateImageDescriptor(name));
        }
        
        /// <summary>
        /// Raises OnDevicePrepare and OnDevicePrepared around the setup and exposes the image
        /// format and a fixed 10 fps. It then arms the first tick 100 ms later.
        /// </summary>
        private void Initilaize(ImageSourceEventContext eventContext, string filename, ImageDescriptor desc)
        {
            _eventContext = eventContext;
            _eventContext.OnDevicePrepare();
            _filename = filename;
            _img = desc;

            // The format property carries the image type name and size, so the image must already
            // be loaded here.
            PropertyList.Add(new VirtualVideoformatProperty(_img.Type.ToString(), _img.Width, _img.Height));
            PropertyList.Add(new VirtualFramerateProperty(10));

            _eventContext.OnDevicePrepared();
            // Created without a due time and armed by Change, so the first callback fires after
            // 100 ms.
            timer = new System.Threading.Timer(ImageReadyEvent);
            timer.Change(100, Timeout.Infinite);
        }

        private void ImageReadyEvent(Object s)
        {
            lock (_lockObj)
            {
                if(!_disposed)
                {
                    // Ticks keep running when stopped or paused; they only skip raising the event.
                    if (_running && !_pause)
                    {
                        _eventContext.OnImageReady(new ImageReadyEventArgs(_img));
                    }
                    // Re-armed inside the lock and only when not disposed, so the tick chain ends
                    // after Dispose.
                    timer.Change(100, Timeout.Infinite);
                }
            }
        }

        public bool LivePause
        {
            get { return _pause; }
            set { _pause = value; }
        }

        /// <summary>
        /// The start event is raised before frames are enabled.
        /// </summary>
        public void StartLive()
        {
            _eventContext.OnLiveStart();
            _running = true;
        }

        /// <summary>
        /// Frames are disabled before the stop event is raised.
        /// </summary>
        public void StopLive()
        {
            _running = false;
            _eventContext.OnLiveStop();
        }

        /// <summary>
        /// Marks the source disposed under the same lock as the timer callback; a second call finds
        /// _img null and does nothing.
        /// </summary>
        public void Dispose()
        {
            lock(_lockObj)
            {
                _disposed = true;

                if (_img != null)
                {
                    _img.Dispose();
                    _img = null;
                    // The timer is disposed only when an image was present.
                    timer.Dispose();
                }
            }
        } 
    }

    class SharpnessProperty
    {
        public SharpnessProperty()
        { }
    }

    /// <summary>
    /// Lookup of a nine-value colour matrix per sensor type.
    /// </summary>
    static class ColorMatrixInfo
    {
        /// <summary>
        /// Several sensors share identical matrices, and some are the identity.
        /// </summary>
        static Dictionary<CameraInfo.SensorType, float[]> _colorMatrixBySensorType = new Dictionary<CameraInfo.SensorType, float[]>() {
            {CameraInfo.SensorType.BASLER_SENSOR_Unknown, new float[] {1, 0, 0,  0, 1, 0,  0, 0, 1}},
            {CameraInfo.SensorType.BASLER_SENSOR_VITA_001M_0, new float[] {1, 0, 0,  0, 1, 0,  0, 0, 1}},
            {CameraInfo.SensorType.BASLER_SENSOR_IAS_02M_1, new float[] {0.875f,0.0625f,0.0625f, -0.046875f,1.203125f,-0.15625f, 0.015625f,-0.03125f,1.015625f}},
            {CameraInfo.SensorType.BASLER_SENSOR_IAS_02M_1HS, new float[] {1.0624f, 0.0763f, -0.1194f, -0.1333f, 0.93578f, 0.2092f, -0.0237f, -0.254f, 1.27893f}},
            {CameraInfo.SensorType.BASLER_SENSOR_BNP_01M_0, new float[] {1.43f, -0.68f, 0.25f,  -0.04f, 0.8f,  0.24f,  0.12f, -1,    1.88f}},
            {CameraInfo.SensorType.BASLER_SENSOR_BNP_01C_0, new float[] {1.43f, -0.68f, 0.25f,  -0.04f, 0.8f,  0.24f,  0.12f, -1,    1.88f}},
            {CameraInfo.SensorType.COLUMBUS_SENSOR_LAMBERT_00M_0, new float[] {1.38f, -0.20f, -0.18f, -0.16f,  1.27f, -0.11f,  0.14f, -0.64f,  1.50f }},
            {CameraInfo.SensorType.BASLER_YONSEI_01533MU, new float[] {1, 0, 0,  0, 1, 0,  0, 0, 1}},
            {CameraInfo.SensorType.BASLER_YONSEI_01533CU, new float[] {1.12f, -0.01f, -0.11f, -0.11f, 1.20f, -0.09f,  0.06f, -0.31f, 1.25f}},
            {CameraInfo.SensorType.BASLER_SENSOR_AIDA_RN_111_CMS05, new float[] {1.15f, -0.14f, -0.01f, -0.20f, 1.12f,  0.08f, 0.2f,  -0.55f,  1.35f}},
            {CameraInfo.SensorType.BASLER_SENSOR_AIDA_RN_112_CMS05, new float[] {1.15f, -0.14f, -0.01f, -0.20f, 1.12f,  0.08f, 0.2f,  -0.55f, 1.35f}},
            {CameraInfo.SensorType.BASLER_SENSOR_AIDA_RN_252_CMS05, new float[] {1.15f, -0.14f, -0.01f, -0.20f, 1.12f,  0.08f, 0.2f,  -0.55f, 1.35f}},
            {CameraInfo.SensorType.BASLER_SENSOR_AIDA_RN_251_CMS05, new float[] {1.15f, -0.14f, -0.01f, -0.20f, 1.12f,  0.08f, 0.2f,  -0.55f, 1.35f}},
            {CameraInfo.SensorType.BASLER_SENSOR_IAS_02C_0, new float[]{0.875f, 0.0625f, 0.0625f,  0.03125f, 1.296875f, -0.328125f, -0.09375f, -0.125f, 1.21875f}},
            {CameraInfo.SensorType.BASLER_SENSOR_AIDA_RN_252_2, new float[] {1.34f, -0.08f, -0.26f, -0.27f, 1.4f, -0.13f, 0.19f, -0.74f, 1.55f}},
            {CameraInfo.SensorType.BASLER_SENSOR_VITA_001C_0, new float[]{1, 0, 0,  0, 1, 0,  0, 0, 1}},
            {CameraInfo.SensorType.BASLER_YONSEI_02531CU, new float[] {1.18f, -0.09f, -0.09f, -0.06f, 1.3f, -0.24f, 0.08f, -0.50f, 1.42f}}, 
            {CameraInfo.SensorType.KAI_01C_0, new float[] {1.03125f, -0.078125f, 0.046875f,  0.015625f, 0.984375f,  0, 0.03125f, 0.078125f, 0.890625f}},
            {CameraInfo.SensorType.KAI_01M_0, new float[] {1.375f, -0.34375f, -0.03125f,  0.171875f, 0.984375f, -0.15625f,  0.078125f, -0.5f, 1.421875f}},
            {CameraInfo.SensorType.BASLER_SENSOR_IAS_CL06M_0, new float[]{1, 0, 0,  0, 1, 0,  0, 0, 1}},
            {CameraInfo.SensorType.BASLER_SENSOR_IAS_CL06C_0, new float[] {0.90625f, 0.015625f, 0.078125f,  0.00f, 1.171875f, -0.171875f,  0.00f, 0.00f, 1.00f}},
            {CameraInfo.SensorType.BASLER_YONSEI_01741, new float[] {1.18f, -0.11f, -0.07f, -0.14f, 1.15f, -0.01f, 0.20f, -0.60f, 1.40f}}, 
            {CameraInfo.SensorType.BASLER_SENSOR_IAS_110_CMS03_TYP_A, new float[] {1, -0.05f, 0.05f, -0.07f, 0.96f, 0.11f, 0.09f, -0.27f, 1.18f}},
            {CameraInfo.SensorType.BASLER_SENSOR_IAS_110_CMS03_TYP_B, new float[] {1, -0.05f, 0.05f, -0.07f, 0.96f, 0.11f, 0.09f, -0.27f, 1.18f}},
            {CameraInfo.SensorType.BASLER_SENSOR_AIDA_RN_110_CMS03_TYP_A_SIM, new float[] {1, -0.05f, 0.05f, -0.07f, 0.96f, 0.11f, 0.09f, -0.27f, 1.18f}},
            {CameraInfo.SensorType.BASLER_SENSOR_AIDA_RN_110_CMS03_TYP_B_SIM, new float[] {1, -0.05f, 0.05f, -0.07f, 0.96f, 0.11f, 0.09f, -0.27f, 1.18f}}};

        /// <summary>
        /// Returns the stored array for a known sensor type and an identity matrix otherwise. The
        /// stored array is returned itself, so changing its values changes the table for later
        /// calls.
        /// </summary>
        public static float[] GetColorMatrix(string name, CameraInfo.SensorType sensortype, uint id)
        {
            if(_colorMatrixBySensorType.ContainsKey(sensortype))
            {
                return _colorMatrixBySensorType[sensortype];
            }
            else
            {
                // A new identity array is built on each call for unknown sensor types.
                return new float[]{1, 0, 0,  0, 1, 0,  0, 0, 1};
            }
        }
    }
}
