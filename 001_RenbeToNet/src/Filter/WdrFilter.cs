/*
 * Merges a sequence of two or four differently exposed frames into one output image and, while
 * Auto is on, steers each frame's exposure. Every TransformImage call handles one frame whose ID
 * is its slot in ImageInfos. UpdateImageInfos sizes that array from BufferCount and the source's
 * Filter property. auto_exposure then meters the frame and writes a new value through the slot's
 * exposure interface, and a native routine receives the frame, the buffered RGB64 images,
 * exposure-derived weights and a per-frame gamma table. The reference frame records the dark and
 * bright sample positions at which the other frames are metered, so those frames adapt only after
 * it has been processed. The adaptive reference level sits in static fields shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
using BRARERIX.Image;
using BRARERIX.Helper;
using System.Globalization;
using System.Runtime.InteropServices;

namespace RenbeTo.Net.Filter
{
    [ImageTransformExport(25, false)]
    public class WdrFilter : ImageTransformBase
    {
        #region Member
        /// <summary>
        /// Set by NotifyImageSourceChanged and dereferenced on every frame, so that call has to
        /// come before the first TransformImage.
        /// </summary>
        ImageSource.ImageSource _imgSource;
        volatile bool _displayAll = true;
        volatile bool _stacking = true;
        public enum TransformMode
        {
            Linear,
            Logarithmic,
            Gamma
        }
        /// <summary>
        /// Each gamma backs one entry of _gammaLuts; the GammaN setters rebuild the matching table.
        /// </summary>
        volatile float gamma0 = 0.8f, gamma1 = 0.95f, gamma2 = 1.15f, gamma3 = 1.4f;
        float[][] _gammaLuts = new float[4][];

        struct abs_property_cont
        {
            public double min;
            public double max;
            public double val;
            public bool do_auto;
        };

        struct wdr_state
        {
            public int img_cnt;
            public int output_mode;
            public int last_brightness;
            public int auto_reference_value;
            public abs_property_cont long_exp;
            public abs_property_cont short_exp;
            public img_descriptor last_img;
        }

        wdr_state _state;
        volatile bool _auto = true;

        /// <summary>
        /// Cache for destination image
        /// </summary>
        private ImageDescriptor _DestCache;

        /// <summary>
        /// Cache for input image
        /// </summary>
        private ImageDescriptor _LastImage;

        // buffer for lookup table used to apply a gamma to 16 gray scale images
        static int[] gamma16_lut;
        /// <summary>
        /// Only its length is used: when width*height differs, it is reallocated and the sampled
        /// positions and buffered images are reset.
        /// </summary>
        float[] stackBuffer = null;
        const int dist_mid = 100;
        /// <summary>
        /// Sampling step of getPoints on both axes; a 1280x960 frame yields 20 x 15 = 300
        /// positions.
        /// </summary>
        const int granularity = 64;

        System.Drawing.Point[] _allPoints;
        System.Drawing.Point[] _darkPoints;
        System.Drawing.Point[] _brightPoints;

        /// <summary>
        /// Set on every frame by UpdateImageInfos; while false the frame is copied through
        /// unchanged.
        /// </summary>
        bool _multiframeOutputEnabled = false;
        volatile int _lastImgCount = 0;
        /// <summary>
        /// Set by each TransformImage and cleared by FreeMemory, so FreeMemory releases only if a
        /// frame was transformed since the last release.
        /// </summary>
        bool _needFree = false;
        /// <summary>
        /// Exposures per cycle: UpdateImageInfos resizes ImageInfos to it and maps at most four
        /// exposure elements, and the combining step handles 2 or 4.
        /// </summary>
        public volatile int _BufferCount = 0;

        #endregion

        public WdrFilter()
            : base("Wdr", new ImageType[] { ImageType.RGB32 })
        {
            _state.img_cnt = 0;
            _state.output_mode = 0;
            _state.last_brightness = 0;
            _state.auto_reference_value = 128; // normal scene defined as default
            _state.long_exp = default(abs_property_cont);
            _state.short_exp = default(abs_property_cont);
            TransformModeParam = TransformMode.Linear;

            UpdateGammaLut(ref _gammaLuts[0], gamma0);
            UpdateGammaLut(ref _gammaLuts[1], gamma1);
            UpdateGammaLut(ref _gammaLuts[2], gamma2);
            UpdateGammaLut(ref _gammaLuts[3], gamma3);
        }

        #region Properties
        // parameter to (de)activate the transfer filtering operating as pass trough
        [ImageTransformCheckParamater("Enabled", false)]
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }

        }


        [ImageTransformCheckParamater("Stacking", true)]
        public bool Stacking
        {
            get { return _stacking; }
            set
            {
                _stacking = value;
            }
        }

        [ImageTransformCheckParamater("Display all images", false)]
        public bool DisplayAll
        {
            get { return _displayAll; }
            set
            {
                _displayAll = value;
            }
        }



        [ImageTransformEnumParamater("Output", TransformMode.Linear)]
        public TransformMode TransformModeParam
        {
            get { return (TransformMode)_state.output_mode; }
            set 
            {
                _state.output_mode = (int)value;
            }
        }

        [ImageTransformCheckParamater("Auto", true)]
        public bool Auto
        {
            get { return _auto; }
            set
            {
                _auto = value;
            }
        }

        /// <summary>
        /// Hundredths of the gamma, e.g. 80 for 0.8; the setter rebuilds table 0 at once, which
        /// only frame 0 of the four-frame path uses. At 0 the exponent 1/gamma is infinite and
        /// entries below the top go to 0.
        /// </summary>
        [ImageTransformRangeParamater("Gamma0", 0, 200, 80)]
        public int Gamma0
        {
            get { return (int)(gamma0 * 100f); }
            set
            {
                gamma0 = value / 100f;
                UpdateGammaLut(ref _gammaLuts[0], gamma0);
            }
        }

        /// <summary>
        /// Table 1 serves frame 0 in the two-frame path and frame 1 in the four-frame path.
        /// </summary>
        [ImageTransformRangeParamater("Gamma1", 0, 200, 95)]
        public int Gamma1
        {
            get { return (int)(gamma1 * 100f); }
            set
            {
                gamma1 = value / 100f;
                UpdateGammaLut(ref _gammaLuts[1], gamma1);
            }
        }

        /// <summary>
        /// Table 2 serves frame 1 with two frames and frame 2 with four.
        /// </summary>
        [ImageTransformRangeParamater("Gamma2", 0, 200, 115)]
        public int Gamma2
        {
            get { return (int)(gamma2 * 100f); }
            set
            {
                gamma2 = value / 100f;
                UpdateGammaLut(ref _gammaLuts[2], gamma2);
            }
        }

        /// <summary>
        /// Table 3 is used only by frame 3 in the four-frame path.
        /// </summary>
        [ImageTransformRangeParamater("Gamma3", 0, 200, 140)]
        public int Gamma3
        {
            get { return (int)(gamma3 * 100f); }
            set
            {
                gamma3 = value / 100f;
                UpdateGammaLut(ref _gammaLuts[3], gamma3);
            }
        }

        #endregion


        /// <summary>
        /// Fills (i/65535)^(1/gamma) for each 16-bit level, giving 0..1. Gamma 0.8 maps 32768 to
        /// about 0.42 and gamma 1.4 maps it to about 0.61, so values below 1 darken midtones and
        /// values above 1 lift them. The array is allocated only when null and is otherwise
        /// refilled in place.
        /// </summary>
        private void UpdateGammaLut(ref float[] lut, float gamma)
        {
            if (lut == null)
            {
                lut = new float[65536];
            }

            for (int i = 0; i < lut.Length; i++)
            {
                lut[i] = (float)Math.Pow((float)i / 65535f, 1f / gamma);

            }
        }

        #region UI Handlers
        /// <summary>
        /// Nulling the point sets makes the next reference frame resample them for the new source.
        /// </summary>
        public override void NotifyImageSourceChanged(ImageSource.ImageSource imgSource, out bool supports_this_source)
        {
            base.NotifyImageSourceChanged(imgSource, out supports_this_source);
            _imgSource = imgSource;
            _allPoints = null;
            _darkPoints = null;
            _brightPoints = null;
            var f = _imgSource.Properties.FirstOrDefault(p => p.ID == ImageSource.PropertyID.Filter);
        }
        #endregion



        #region CPU image processing

        /// <summary>
        /// Disposes the cached output and each buffered image and empties ImageInfos, so the next
        /// UpdateImageInfos rebuilds it for a nonzero BufferCount, which also nulls the point sets
        /// again. Returns false and does nothing when no frame was transformed since the last
        /// release.
        /// </summary>
        public override bool FreeMemory()
        {
            if (_needFree)
            {
                _needFree = false;
                if (_DestCache != null)
                {
                    _DestCache.Dispose();
                    _DestCache = null;
                }
                if (ImageInfos != null && ImageInfos.Length > 0)
                {
                    for (int i = 0; i < ImageInfos.Length; i++)
                    {
                        ImageInfos[i].img.Dispose();
                    }
                    ImageInfos = new ImageInfo[0];
                }
                _allPoints = new System.Drawing.Point[0];
                _darkPoints = new System.Drawing.Point[0];
                _brightPoints = new System.Drawing.Point[0];

                return true;
            }
            return false;
        }
        public int BufferCount
        {
            get
            {
                return _BufferCount;
            }
            set
            {
                _BufferCount = value;
            }
        }


        /// <summary>
        /// Initialize the internal Image infos array from image source property values
        /// </summary>
        private void UpdateImageInfos()
        {
            var p = _imgSource.Properties.FirstOrDefault(p_ => p_.ID == ImageSource.PropertyID.Filter);

            // Follows the current source, so a source without the property gets the pass-through.
            _multiframeOutputEnabled = p != null;
            if (p != null)
            {
                var BufferCount = this.BufferCount;
                // ImageInfos is rebuilt only when the count changes; new slots start without an
                // image, which TransformImage then allocates at the current size.
                if (BufferCount != ImageInfos.Length)
                {
                    _allPoints = null;
                    _darkPoints = null;
                    _brightPoints = null;

                    // Slot i reads the i-th element, so a BufferCount above 4 throws
                    // IndexOutOfRangeException, and a missing element makes the lookup chain throw
                    // NullReferenceException.
                    var exposureElementIds = new ImageSource.PropertyElementID[]
                    {
                        ImageSource.PropertyElementID.FilterNumberOfExpPar1,
                        ImageSource.PropertyElementID.FilterNumberOfExpPar2,
                        ImageSource.PropertyElementID.FilterNumberOfExpPar3,
                        ImageSource.PropertyElementID.FilterNumberOfExpPar4,
                    };

                    foreach (var info in ImageInfos)
                    {
                        if (info.img != null)
                            info.img.Dispose();
                    }
                    ImageInfos = new ImageInfo[BufferCount];
                    for (int i = 0; i < BufferCount; i++)
                    {
                        ImageInfos[i] = new ImageInfo();
                        ImageInfos[i].exposure = (ImageSource.AbsoluetValueInterface)
                            p.Elements
                            .FirstOrDefault(e => e.ID == exposureElementIds[i])
                            .Interfaces
                            .FirstOrDefault(j => j.ID == ImageSource.PropertyInterfaceID.AbsoluteValue);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps grid positions whose 16-bit sample has a high byte within [min, max]; row is a
        /// UInt16 pointer, so x counts 16-bit elements. E.g. 0xF123 has high byte 241 and lands in
        /// the 240..256 set. A max of 256 just means no upper bound, since a high byte never
        /// exceeds 255.
        /// </summary>
        private System.Drawing.Point[] getPoints(ImageData imgData, int min, int max)
        {
            int stride = imgData.Stride;
            int width = imgData.Width;
            int height = imgData.Height;
            unsafe
            {
                byte* sourcePtr = (byte*)imgData.Ptr;
                List<System.Drawing.Point> points = new List<System.Drawing.Point>();
                for (int y = 0; y < height; y += granularity)
                {
                    UInt16* row = (UInt16*)(sourcePtr + y * stride);
                    for (int x = 0; x < width; x += granularity)
                    {
                        int value = row[x] >> 8;
                        if (value >= min && value <= max)
                        {
                            points.Add(new System.Drawing.Point(x, y));
                        }
                    }
                }
                return points.ToArray();
            }
        }

        /// <summary>
        /// Averages three samples per point, then averages over all points and keeps the high byte,
        /// so points averaging 32768 give 128. An empty set gives 0, which calc_dist treats as 1.
        /// </summary>
        private int GetBrightness(ImageData imgData, System.Drawing.Point[] points)
        {
            if (points.Length == 0)
            {
                return 0;
            }
            long sum = 0;

            int stride = imgData.Stride;
            int width = imgData.Width;
            int height = imgData.Height;
            unsafe
            {
                byte* sourcePtr = (byte*)imgData.Ptr;
                for (int i = 0; i < points.Length; i++)
                {
                    System.Drawing.Point p = points[i];
                    UInt16* row = (UInt16*)(sourcePtr + p.Y * stride);
                    // row is a UInt16 pointer, so the byte stride is halved to reach the pixel
                    // one line below and to the right.
                    sum += (row[p.X] + row[p.X + 1] + row[p.X + stride / 2 + 1]) / 3;
                }
            }
            return (int)(sum / points.Length) >> 8;
        }

        // calculate dynamic reference value
        static int calc_dist(int reference_val, int brightness_val)
        {
            if (brightness_val == 0)
                brightness_val = 1;

            return reference_val * dist_mid / brightness_val;
        }

        static int calc_exposure(int dist, int exposure, int min, int max, int value)
        {
            // dist shows how far away from the reference value the actual value is
            // for the brightness adjustment
            //   value == dist_mid --> actual value == reference value
            //   value < dist_mid  --> actual value < reference value
            //   value > dist_mid  --> actual value > reference value

            // /2 because overexposuring in one picture is recovered with the opposite exposure in the next picture
            // the fecovery is done with equaly intensity but opposite sign if the auto exposure does it's adjusting the new exposure
            // should be less or equal to the target exposure
            dist = (dist + 200) / 3;  // [200,300] / 3  -- / 6 * 2
            // (dist + 200) / 3 equals 100 + (dist - 100) / 3, so each call applies a third of the
            // full correction: dist 200 turns exposure 10000 into 13300, and dist 50 turns it into
            // 8300.
            exposure = exposure * dist / dist_mid;
            // define a minimum difference so the exposure value stay constant after some adjustments
            if (Math.Abs(exposure - value) < 32) {
                return value;
            }
            // Only changes of at least 32 from the current value get here, and they are limited to
            // the caller's [min, max].
            return Algorithm.Clip(exposure, min, max);
        }

        /// <summary>
        /// Static, so the adaptive reference is shared by every WdrFilter instance and kept across
        /// image sources; exposure_reference_val at 128 leaves calc_auto_reference's result
        /// unscaled.
        /// </summary>
        static int exposure_reference_val = 128;
        static int auto_ref_current_reference = 128;
        static int auto_ref_calculated_reference = 128;
        /***************************************************************
        * calculation for dynamic reference value
        ***************************************************************/
        static int calc_auto_reference(float factor_y_vgt240)
        {
            // The argument is the share of sampled positions with a high byte of 240 or more.
            int reference_val = exposure_reference_val;
            auto_ref_current_reference = WdrFilter.calc_adjusted_auto_reference(factor_y_vgt240, reference_val, auto_ref_current_reference, ref auto_ref_calculated_reference);
            // scale reference value depending on user/default reference (128)
            return auto_ref_current_reference * reference_val / 128;
        }

        /*
        *  1. determines the relation of dark and bright pixels
        *  2. a new reference value is calculated (inverse logarithmic adaption)
        */
        static int calc_adjusted_auto_reference_(float factor_of_y_values_greater_240, int user_reference, int calculated_reference)
        {
            // Steps the calculated reference. Above 15% bright samples it drops by int(40f - 3.5),
            // capped at 8: e.g. 4 at f = 0.2, and 8 from about f = 0.29. Under 1%, and while below
            // the user reference, it rises by int(400f + 2), e.g. 2 at f = 0. Otherwise it holds,
            // and the result is clipped to 0..255.
            int new_reference_val = calculated_reference;
            if (factor_of_y_values_greater_240 > 0.15f)
            {  // 'thin, point like stars' detected
                new_reference_val -= (int)Math.Min(8.0f, 40.0f * factor_of_y_values_greater_240 - 4.0f + 0.5f); // gradual inverse logarithmic approach
            }
            else if (new_reference_val < user_reference && factor_of_y_values_greater_240 < 0.01f) // default reference is 128
            {
                new_reference_val += (int)(400.0f * factor_of_y_values_greater_240 + 2.0f);
            }

            return Algorithm.Clip(new_reference_val, 0, 255);
        }

        static int calc_adjusted_auto_reference(float factor_of_y_values_greater_240, int user_reference, int applied_reference, ref int calculated_reference)
        {
            // The calculated value moves on every call, but the applied one moves only once the
            // gap exceeds 8. With applied 128 and steps of 4, the calculated value goes 124, 120,
            // 116, and the applied value jumps to 116 on the third call.
            calculated_reference = calc_adjusted_auto_reference_(factor_of_y_values_greater_240, user_reference, calculated_reference);
            // define a minimum difference so the exposureValue stays constant after some adjustments
            if (Math.Abs(applied_reference - calculated_reference) <= 8)
			{
				return applied_reference; // previous reference so exposure value is not changed
            }
            return calculated_reference; // new calculated reference (so exposure and brightness are changed)
        }

        /// <summary>
        /// Leaves the exposure unchanged while dist is within 96..104, about 4% around the
        /// reference brightness, and otherwise returns calc_exposure's damped value. The current
        /// value is truncated to int first, so the result is whole.
        /// </summary>
        int calc_auto_gain_exposure_iris(double expValue, double expMin, double expMax, int brightness, int reference_value)
        {
            int new_exposureValue = (int)expValue;
            int dist = calc_dist(reference_value, brightness);
            if (dist < (dist_mid - 4) || dist > (dist_mid + 4))
            {
                int updated_exposureValue = 0;
                updated_exposureValue = calc_exposure(dist, new_exposureValue, (int)expMin, (int)expMax, (int)expValue);
                if (updated_exposureValue != new_exposureValue)
                {
                    return updated_exposureValue;
                }
            }
            return new_exposureValue;
        }


        /*
         * auto exposure function
         * source image has exposure setting, analyse image to fing new exposure setting
         * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
        void auto_exposure(ImageData src_data, double maxExp, int srcID)
        {
            InStackProfiler.StartSection("AutoExposure");
            double low_exp_min = this.ImageInfos[0].exposure.Minimum;
            double low_exp_max = this.ImageInfos[0].exposure.Maximum;
            double high_exp_min = this.ImageInfos[0].exposure.Minimum;

            // Slot of the reference frame: 0 with two slots, 1 otherwise; the low- and high-tone
            // frames are bounded against its exposure.
            int oppositeIndex = (this.ImageInfos.Length == 2) ? 0 : 1;

            // Role by frame ID: with two slots, 0 is the reference and 1 is high-tone; otherwise 0
            // is low-tone and 1 the reference. ID 3 is always high-tone and every other ID gets
            // None, so with four slots, slot 2 is set only by the midpoint step below.
            ExposureMode mode = ExposureMode.None;
            if (srcID == 0)
            {
                if (ImageInfos.Length == 2)
                {
                    mode = ExposureMode.Reference;
                }
                else
                {
                    mode = ExposureMode.LowTones;
                }
            }
            else if (srcID == 1)
            {
                if (ImageInfos.Length == 2)
                {
                    mode = ExposureMode.HighTones;
                }
                else
                {
                    mode = ExposureMode.Reference;
                }
            }
            else if (srcID == 3)
            {
                mode = ExposureMode.HighTones;
            }

            switch (mode)
            {
                case ExposureMode.Reference:
                    // Every grid position passes the 0..256 test, so _allPoints is sampled once
                    // and reused until it is reset to null.
                    if (this._allPoints == null)
                    {
                        this._allPoints = getPoints(src_data, 0, 256);
                    }
                    // Each exposure limit is the smaller of the device maximum and the frame
                    // period maxExp.
                    int reference_value = calc_auto_reference((float)getPoints(src_data, 240, 256).Length / (float)this._allPoints.Length);

                    int br = GetBrightness(src_data, this._allPoints);
                    double new_exposureValue = calc_auto_gain_exposure_iris(ImageInfos[srcID].exposure.Value, ImageInfos[srcID].exposure.Minimum, Math.Min(maxExp,ImageInfos[srcID].exposure.Maximum), br, reference_value);

                    // Written only when different, so an unchanged value causes no property write.
                    if (new_exposureValue != ImageInfos[srcID].exposure.Value)
                    {
                        ImageInfos[srcID].exposure.Value = new_exposureValue;
                    }

                    // Dark (high byte up to 96) and bright (160 and up) positions come from the
                    // reference frame; the other frames skip metering while these are null.
                    _darkPoints = getPoints(src_data, 0, 96);
                    _brightPoints = getPoints(src_data, 160, 256);
                    break;
                case ExposureMode.LowTones:
                    // Meters this frame at the reference's bright positions toward 128 and caps it
                    // at 0.75 of the reference exposure, e.g. 15000 for a reference of 20000.
                    if (_brightPoints != null)
                    {
                        int bt = GetBrightness(src_data, _brightPoints);
                        double new_low_exposure = calc_auto_gain_exposure_iris(
                            ImageInfos[srcID].exposure.Value, ImageInfos[srcID].exposure.Minimum, Math.Min(maxExp,ImageInfos[srcID].exposure.Maximum),
                            bt, 128);
                        double maxBoundDiff = ImageInfos[oppositeIndex].exposure.Value * 0.75;
                        if (new_low_exposure > maxBoundDiff)
                        {
                            new_low_exposure = maxBoundDiff;
                        }
                        if (new_low_exposure != ImageInfos[srcID].exposure.Value)
                        {
                            ImageInfos[srcID].exposure.Value = new_low_exposure;
                        }
                    }
                    break;

                case ExposureMode.HighTones:
                    // Meters at the reference's dark positions toward 164 and keeps the result at
                    // least twice the reference exposure, unless maxExp is lower: a reference of
                    // 20000 at maxExp 33333 gives a floor of 33333.
                    if (this._darkPoints != null)
                    {
                        int da = GetBrightness(src_data, this._darkPoints);
                        double new_high_exposure = calc_auto_gain_exposure_iris(
                            ImageInfos[srcID].exposure.Value, ImageInfos[srcID].exposure.Minimum, Math.Min(maxExp,ImageInfos[srcID].exposure.Maximum),
                            da, 164);
                        double minBoundDiff = Math.Min(maxExp,ImageInfos[oppositeIndex].exposure.Value * 2);
                        if (new_high_exposure < minBoundDiff)
                        {
                            new_high_exposure = minBoundDiff;
                        }
                        if (new_high_exposure != ImageInfos[srcID].exposure.Value)
                        {
                            ImageInfos[srcID].exposure.Value = new_high_exposure;
                        }
                    }
                    break;
            }

            if (ImageInfos.Length == 4)
            {
                // All 4 exposure values are know, align the middle exposure correctly;
                double exp = ImageInfos[1].exposure.Value + ((ImageInfos[3].exposure.Value - ImageInfos[1].exposure.Value) / 2);
                // E.g. slots 1 and 3 at 10000 and 40000 put slot 2 at 25000; with four slots this
                // runs after every metered frame, whatever its role.
                if (exp != ImageInfos[2].exposure.Value)
                {
                    ImageInfos[2].exposure.Value = exp;
                }
            }
            InStackProfiler.EndSection();
        }

        // This method is running in image processing thread only,
        // except when UseCPUOutputFilters == false.
        // Do all transformation on the image here
        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            _needFree = true;
            /* get input image */
            var dest = ImageDescriptor.Create(src.Size, ImageType.RGB32, ref _DestCache, true);

            // Has to run before the pass-through test: it sets _multiframeOutputEnabled and sizes
            // ImageInfos for the loops below.
            UpdateImageInfos();

            if (!_multiframeOutputEnabled)
            {
                dest._Fill(src);
                return dest;
            }
            using (var src_data = src.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, src.Type))
            {
                int width = src.Size.Width;
                int height = src.Size.Height;

                // A new frame size invalidates the buffered images and sampled positions;
                // disposing and nulling the images lets the next loop reallocate them at the new
                // size.
                if (this.stackBuffer == null || this.stackBuffer.Length != width * height)
                {
                    this.stackBuffer = new float[width * height];
                    _darkPoints = null;
                    _brightPoints = null;
                    _allPoints = null;

                    for (int i = 0; i < ImageInfos.Length; i++)
                    {
                        if (ImageInfos[i].img != null)
                            ImageInfos[i].img.Dispose();
                        ImageInfos[i].img = null;
                    }
                }
                for (int i = 0; i < ImageInfos.Length; i++)
                {
                    if (ImageInfos[i].img == null)
                    {
                        // Buffered images are RGB64 at the source size, stored into the slot
                        // through ref.
                        ImageDescriptor.Create(src.Size, ImageType.RGB64, ref ImageInfos[i].img, true);
                    }
                }

                if (_auto)
                {
                    // The frame rate is read as text from the first element and interface of
                    // FrameRate. A decimal comma is replaced so the invariant parse accepts it,
                    // e.g. 29,97 becomes 29.97, and any other unparsable text throws
                    // FormatException.
                    string s = ((ImageSource.ListValueInterface)_imgSource.Properties
                        .FirstOrDefault(p => p.ID == ImageSource.PropertyID.FrameRate)
                            .Elements.First()
                            .Interfaces.First()).Value.Replace(",", ".");

                    float fps = float.Parse(s, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                    // Frame period in microseconds, e.g. about 33333 at 30 fps, used as the
                    // ceiling for every exposure.
                    float maxExp = (1f / fps)*1000000;
                    auto_exposure(src_data, maxExp, (int)src.ID);
                }

                // Auto exposure has already run, so with stacking off the exposures keep adapting
                // while the output is a plain copy.
                if (!_stacking)
                {
                    dest._Fill(src);
                    return dest;
                }
                else
                {
                    // One lock per slot, released after the native call.
                    ImageData[] imgData = ImageInfos.Select(i => i.img.GetImageData(ImageLockMode.ReadWrite, i.img.Type)).ToArray();
                    ImageData dest_data = dest.GetImageData(ImageLockMode.ReadWrite, dest.Type);
                            
                    
                    // Perform multi images to one image blending here.
                    if (imgData != null)
                    {
                        int count = imgData.Length;
                        int stride = imgData[0].Stride;
                        int bwidth = width / count;
                        float overallFactor = 0f;
                        float[] factors = new float[count];
                        float finalFactor = 0f;

                        for (int i = 0; i < count; i++)
                        {
                            // A slot's weight grows with the last slot's exposure over its own.
                            // With 10000 and 40000, slot 0 gets 4 * 0.5 + 0.5 = 2.5 and slot 1
                            // gets 1, and scaling by 1 / 3.5 gives about 0.71 and 0.29, which sum
                            // to 1.
                            factors[i] = (float)(ImageInfos[count - 1].exposure.Value / ImageInfos[i].exposure.Value) * .5f + .5f;
                            overallFactor += 1f * factors[i];
                        }
                        finalFactor = (1f / overallFactor);


                        InStackProfiler.StartSection("Combine Images (fID:" + src.ID + ")");
                        // Only exactly two slots take this path; any other count goes to the
                        // four-image call, which reads imgData[0] to imgData[3].
                        if (imgData.Length == 2)
                        {
                            unsafe
                                {
                                    // Frames 0 and 1 use tables 1 and 2 here; fixed pins the table
                                    // so its address stays valid for the native call.
                                    fixed (float* gammaLut = &_gammaLuts[(int)src.ID + 1][0])
                                    {
                                    NativeMethods.transform_wdr_stack2Images_c(
                                        src_data.GetImgDescriptor(),
                                        dest_data.GetImgDescriptor(),
                                        imgData[0].GetImgDescriptor(), factors[0] * finalFactor,
                                        imgData[1].GetImgDescriptor(), factors[1] * finalFactor,
                                        (int)src.ID, gammaLut, 0
                                    );
                                    }
                                }
                        }
                        else
                        {
                            unsafe
                                {
                                    // Here the table index equals the frame ID.
                                    fixed (float* gammaLut = &_gammaLuts[(int)src.ID][0])
                                    {
                                    NativeMethods.transform_wdr_stack4Images_c(
                                        src_data.GetImgDescriptor(),
                                        dest_data.GetImgDescriptor(),
                                        imgData[0].GetImgDescriptor(), factors[0] * finalFactor,
                                        imgData[1].GetImgDescriptor(), factors[1] * finalFactor,
                                        imgData[2].GetImgDescriptor(), factors[2] * finalFactor,
                                        imgData[3].GetImgDescriptor(), factors[3] * finalFactor,
                                        (int)src.ID, gammaLut, 0
                                    );
                                }
                            }
                        }
                        InStackProfiler.EndSection();
                    }
                    foreach (ImageData d in imgData)
                        d.Dispose();

                    dest_data.Dispose();
                }
            }
            return dest;
        }

        /// <summary>
        /// P/Invoke entry points in NativeFilterImpl.dll using cdecl. Descriptors are passed by
        /// value, gammaLut must point to a pinned 65536-entry table, and both calls here pass 0 for
        /// cpuFeatures.
        /// </summary>
        private class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal unsafe extern static void transform_wdr_stack4Images_c(
                img_descriptor src, img_descriptor dst,
                img_descriptor src0, float f0,
                img_descriptor src1, float f1,
                img_descriptor src2, float f2,
                img_descriptor src3, float f3,
                int gammaIndex, float* gammaLut,
                int cpuFeatures);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal unsafe extern static void transform_wdr_stack2Images_c(
                img_descriptor src, img_descriptor dst,
                img_descriptor src0, float f0,
                img_descriptor src1, float f1,
                int gammaIndex, float* gammaLut,
                int cpuFeatures);
        }

        /// <summary>
        /// One exposure slot: its buffered RGB64 image, created by TransformImage, and the device
        /// exposure interface that auto_exposure reads and writes.
        /// </summary>
        class ImageInfo
        {
            public ImageDescriptor img;
            public ImageSource.AbsoluetValueInterface exposure;
        };
        #endregion


        ImageInfo[] ImageInfos = new ImageInfo[0];
        /// <summary>
        /// Role of a frame in auto_exposure; None skips metering.
        /// </summary>
        enum ExposureMode
        {
            Reference = 0,
            LowTones = 1,
            HighTones = 2,
            None = 3,
        }
    }
}
