/*
 * Drives the CPU filter chain from the camera's current property values. A static constructor
 * fetches six filter instances from the controller once, and every later call writes settings into
 * those same shared objects. Enable runs Prepare to choose the debayer pattern from the device's
 * Bayer layout, then pushes each filter group's values read from VCDUtil. Disable turns four of
 * the filters off. Update reacts to a single property change, but only while the device's video
 * format contains "Y16", and it refreshes just the filters that depend on that property.
 */
using System;
using System.Windows.Forms;
using ImageSource;
using BRARERIX.Image;
using BRARERIX.Helper;

namespace RenbeTo.Net
{
    internal static class CPUFilterPipelineUtil
    {
        #region Properties
        /// <summary>
        /// Multiplying degrees by this gives radians; UpdateDebayerFilter uses it to convert the
        /// hue value, so 180 becomes about 3.1416.
        /// </summary>
        private const float DEG_TO_RAD = (float)Math.PI / 180;

        /// <summary>
        /// Static initializers run in textual order before the static constructor, and _model is
        /// read from _controller on the next line; swapping the two lines would throw a null
        /// reference when the class is first used.
        /// </summary>
        private static MainViewController _controller = MainViewController.Instance;
        /// <summary>
        /// Only Update reads this field, to check the video format; the other methods go through
        /// MainViewController.Instance.Model directly.
        /// </summary>
        private static MainViewModel _model = _controller.Model;

        private static RenbeTo.Net.Filter.DeBayerFilter Debayer { get; set; }
        private static RenbeTo.Net.Filter.BrightnessContrast BrightnessContrast { get; set; }
        private static RenbeTo.Net.Filter.ToneMappingY ToneMapping { get; set; }
        private static RenbeTo.Net.Filter.SharpnessDenoise SharpnessDenoise { get; set; }
        private static RenbeTo.Net.Filter.PerspectiveDistortion PerspectiveDistortion { get; set; }
        private static RenbeTo.Net.Filter.Vignetting Vingetting { get; set; }
        #endregion
        #region Constructor

        /// <summary>
        /// Looks up each filter once, on first use of the class; later calls mutate these
        /// instances, so all settings land on whatever objects the controller returned here.
        /// </summary>
        static CPUFilterPipelineUtil()
        {
            Debayer = FindFilter<RenbeTo.Net.Filter.DeBayerFilter>();
            BrightnessContrast = FindFilter<RenbeTo.Net.Filter.BrightnessContrast>();
            ToneMapping = FindFilter<RenbeTo.Net.Filter.ToneMappingY>();
            SharpnessDenoise = FindFilter<RenbeTo.Net.Filter.SharpnessDenoise>();
            PerspectiveDistortion = FindFilter<RenbeTo.Net.Filter.PerspectiveDistortion>();
            Vingetting = FindFilter<RenbeTo.Net.Filter.Vignetting>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Prepare the sensor format
        /// </summary>
        public static void Prepare()
        {
            // Each of the four Bayer layouts maps to the matching debayer pattern and turns the
            // debayer on. None and any other value turn it off and leave the previous pattern in
            // place.
            switch (MainViewController.Instance.Model.Device.BayerFormat)
            {
                case BayerFormat.BG:
                    Debayer.BayerPattern = RenbeTo.Net.Filter.DeBayerFilter.BY8Pattern.BG;
                    Debayer.Enabled = true;
                    break;
                case BayerFormat.GB:
                    Debayer.BayerPattern = RenbeTo.Net.Filter.DeBayerFilter.BY8Pattern.GB;
                    Debayer.Enabled = true;
                    break;
                case BayerFormat.GR:
                    Debayer.BayerPattern = RenbeTo.Net.Filter.DeBayerFilter.BY8Pattern.GR;
                    Debayer.Enabled = true;
                    break;
                case BayerFormat.RG:
                    Debayer.BayerPattern = RenbeTo.Net.Filter.DeBayerFilter.BY8Pattern.RG;
                    Debayer.Enabled = true;
                    break;
                case BayerFormat.None:
                    Debayer.Enabled = false;
                    break;
                default:
                    Debayer.Enabled = false;
                    break;
            }
        }
        
        /// <summary>
        /// Enable filters
        /// </summary>
        public static void Enable()
        {
            // Prepare runs first so the debayer's pattern and Enabled flag are set before its
            // colour values are written. Each later update reads VCDUtil and decides its own
            // filter's state.
            Prepare();
            UpdateDebayerFilter();
            UpdateTonemappingFilter();
            UpdateSharpnessDenoiseFilter();
            UpdateGammaHueSaturationFilter();
            UpdatePerspectiveDistortionFilter();
            UpdateVingettingFilter();
        }

        /// <summary>
        /// Disables filters
        /// </summary>
        public static void Disable()
        {
            // Perspective distortion and vignetting are not changed here, so they keep their last
            // Enabled state.
            Debayer.Enabled = false;
            BrightnessContrast.Enabled = false;
            ToneMapping.Enabled = false;
            SharpnessDenoise.Enabled = false;
        }

        /// <summary>
        /// Update the filters according to the received update event
        /// </summary>
        /// <param name="e">Arguments of PropertyUpdate event</param>
        public static void Update(PropertyUpdateEventArgs e)
        {
        // Update Filters depending on media type and property
            if (_model.Device.VideoFormat.Contains("Y16"))
            {
                // Each branch refreshes only the filters fed by the changed property. Property IDs
                // not listed here, and every event for a format without "Y16", change nothing.
                if (e.PropertyID == PropertyID.Vingetting)
                {
                    UpdateVingettingFilter();
                }
                else if (e.PropertyID == PropertyID.Perspective)
                {
                    UpdatePerspectiveDistortionFilter();
                }
                else if (e.PropertyID == ImageSource.PropertyID.Sharpness ||
                         e.PropertyID == ImageSource.PropertyID.Denoise)
                {
                    UpdateSharpnessDenoiseFilter();
                    // Sharpness and Denoise events are marked as cancelled after the filter is
                    // updated; no other branch sets this flag.
                    e.Cancel = true;
                }
                else if (e.PropertyID == PropertyID.Contrast ||
                         e.PropertyID == PropertyID.Brightness ||
                         e.PropertyID == PropertyID.Hue ||
                         e.PropertyID == PropertyID.Saturation)
                {
                    // Brightness and contrast feed both filters. The debayer always receives them,
                    // while UpdateGammaHueSaturationFilter applies them only when the device has
                    // no Bayer layout and sets them to 0 otherwise.
                    UpdateDebayerFilter();
                    UpdateGammaHueSaturationFilter();
                }
                else if (e.PropertyID == PropertyID.Gamma)
                {
                    // Gamma changes only the brightness/contrast filter, since the debayer has no
                    // gamma value.
                    UpdateGammaHueSaturationFilter();
                }
                else if (e.PropertyID == ImageSource.PropertyID.TonemappingContrast)
                {
                    UpdateTonemappingFilter();
                }
            }
        }

        /// <summary>
        /// Update the Vingetting filter
        /// </summary>
        private static void UpdateVingettingFilter()
        {
            // Copies the five vignetting settings and the power straight from VCDUtil with no
            // scaling, so the filter uses the same units as the properties.
            bool enabled    = VCDUtil.VingettingEnabled;
            var inner       = VCDUtil.VingettingInner;
            var outer       = VCDUtil.VingettingOuter;
            var low         = VCDUtil.VingettingLowerBound;
            var high        = VCDUtil.VingettingHigherBound;

            Vingetting.Enabled = enabled;           // Enable or disable the filter
            Vingetting.Inner = inner;
            Vingetting.Outer = outer;
            Vingetting.LowerBound = low;
            Vingetting.HigherBound = high;
			Vingetting.Power = VCDUtil.VingettingPower;
        }

        /// <summary>
        /// Update the PerspectiveDistortion filter (Pincushion and Fisheye)
        /// </summary>
        private static void UpdatePerspectiveDistortionFilter()
        {
            bool enablePerspective  = VCDUtil.PerspectiveEnabled;
            int strength            = VCDUtil.PerspectiveStrength;

            // If strength < 0 with PINCUSHION or strength >= 0 with FISHEYE then enable the filter
            // Else disable it
            PerspectiveDistortion.Enabled = (enablePerspective && strength < 0) || (enablePerspective && strength >= 0);
            // Net effect of the line above: the filter is on exactly when PerspectiveEnabled is
            // true, whatever the sign of the strength. The strength itself is passed through
            // unscaled.
            PerspectiveDistortion.Strength = VCDUtil.PerspectiveStrength;
            PerspectiveDistortion.HorizontalOffset = VCDUtil.PerspectiveOffsetX;
            PerspectiveDistortion.VerticalOffset = VCDUtil.PerspectiveOffsetY;
        }

        /// <summary>
        /// Update the sharpness and denoise filter
        /// </summary>
        private static void UpdateSharpnessDenoiseFilter()
        {
            int sharp = VCDUtil.SharpnessValue;
            int denoise = VCDUtil.DenoiseValue;

            // The filter stays off while both values are zero, and turning it off leaves the
            // previous sharpness and denoise values stored on it. For example, sharp 0 and denoise
            // 3 enable it with denoise 3.
            if (sharp != 0 || denoise != 0)
            {
				SharpnessDenoise.Sharpness = sharp;
				SharpnessDenoise.Denoise = denoise;
                SharpnessDenoise.Enabled = true;
            }
            else
            {
                SharpnessDenoise.Enabled = false;
            }
        }

        /// <summary>
        /// Update the DebayerFilter
        /// </summary>
        private static void UpdateDebayerFilter()
        {
            // Update values for Contrast, Brightness, Hue and Saturation
            Debayer.Contrast = VCDUtil.ContrastValue / 100f;
            // These values are hundredths scaled to factors: contrast 150 becomes 1.5 on the line
            // above, and brightness -20 becomes -0.2 here.
            Debayer.Brightness = VCDUtil.BrightnessValue / 100f;
            // Hue arrives in degrees; 90 becomes about 1.5708 radians.
            Debayer.Hue = VCDUtil.HueValue * DEG_TO_RAD;
            // Saturation is divided by 64 and clamped to 0..255, so 64 gives 1.0, 128 gives 2.0
            // and any negative value gives 0.
            Debayer.Saturation = Math.Min(255f, Math.Max(0f, (VCDUtil.SaturationValue / 64f)));
        }

        /// <summary>
        /// Update the Gamma and Brightness and Contrast in case of BayerFormat.None (Y16)
        /// </summary>
        private static void UpdateGammaHueSaturationFilter()
        {
            // Get the values fot the filter
            int GAMMA = VCDUtil.GammaValue;

            // Enable filter only if Gamma != 1 or if sensor is Y16 and then brightness or Contrast will be enabled
            BrightnessContrast.Enabled = GAMMA != 100 || MainViewController.Instance.Model.Device.BayerFormat == BayerFormat.None;

            // Gamma uses the same hundredths scale, so 220 gives 2.2. With gamma 100 on a Bayer
            // sensor the filter is disabled, but the value is still stored.
            BrightnessContrast.Gamma = GAMMA / 100f;

            // Update Brightness and contrast if Bayer Format none (Y16 sensors mostly)
            if (MainViewController.Instance.Model.Device.BayerFormat == BayerFormat.None)
            {

                // Only sensors without a Bayer layout take brightness and contrast in this filter.
                // Bayer sensors receive them through UpdateDebayerFilter, and this filter's copy
                // is set to 0 in the else branch.
                int BRIGHTNESS = VCDUtil.BrightnessValue;
                int CONTRAST = VCDUtil.ContrastValue;

                BrightnessContrast.Brightness = BRIGHTNESS / 100f;
                BrightnessContrast.Contrast = CONTRAST / 100f;

            }
            else
            {
                BrightnessContrast.Brightness = 0;
                BrightnessContrast.Contrast = 0;
            }
        }

        /// <summary>
        /// Update the Tonemapping filter on Y16 sensors
        /// </summary>
        private static void UpdateTonemappingFilter()
        {
            // When VCDUtil has no tone-mapping switch interface, the filter is left exactly as it
            // was, neither enabled nor disabled.
            if (VCDUtil.TonemappingSwitchItf != null)
            {
                ToneMapping.Enabled = VCDUtil.TonemappingEnabled;
                ToneMapping.Intensity = VCDUtil.TonemappingIntensity;
            }
        }

        /// <summary>
        /// Finds the desired filter
        /// </summary>
        /// <typeparam name="T">Type of the searched filter (see CPUFilterPipelineUtil definition)</typeparam>
        /// <returns> The searched filter</returns>
        private static T FindFilter<T>()
        {
            // Delegates to the controller; the static constructor stores whatever comes back as
            // is.
            return _controller.FindFilter<T>();
        }
        #endregion
    }
}
