/*
 * Switches the camera in and out of a WDR mode. When the device reports MFO support, the
 * WDREnabled setter drives the device's MFO, stacking and auto properties and mirrors them onto
 * the WdrFilter found through the main controller. It also saves tonemapping and several
 * exposure-related properties on the way in and restores them on the way out. Without MFO it only
 * toggles highlight reduction and tonemapping. Update receives device property-change events and
 * keeps the filter in step with MFO changes made elsewhere, while _blockMfoRemap stops that sync
 * while the setter itself is writing.
 */
using RenbeTo.Net.Filter;

namespace RenbeTo.Net
{
    /// <summary>
    /// Helper class to handle Auto WDR-mode.
    /// </summary>
    static class AutoWDR
    {
        /// <summary>
        /// Runs on first use of the class, so MainViewController.Instance and its model must
        /// already exist; the WdrFilter is looked up once here and kept.
        /// </summary>
        static AutoWDR()
        {
            _controller = MainViewController.Instance;
            _model = _controller.Model;

            WDRFilter = _controller.FindFilter<WdrFilter>();
        }

        static MainViewController _controller;
        static MainViewModel _model;

        /// <summary>
        /// Gets/sets the WdrFilter instance.
        /// </summary>
        static WdrFilter WDRFilter { get; set; }

        /// <summary>
        /// Tonemapping state seen just before WDR was switched on; it is written back when WDR is
        /// switched off.
        /// </summary>
        static bool _tonemappingWasEnabled;
        static bool _wdrEnabled;

        /// <summary>
        /// Gets/sets a value indicating whether WDR-mode is enabled or not.
        /// </summary>
        static public bool WDREnabled
        {
            get
            {
                return _wdrEnabled;
            }
            
            set
            {
                // Ignoring a repeated value keeps the saved tonemapping and exposure values from
                // being overwritten by the WDR settings themselves.
                if (_wdrEnabled == value)
                {
                    return;
                }

                // While set, RemapMultiFrameOutputModeproperty returns at once, so an update
                // arriving during this setter cannot reconfigure the filter from half-written
                // device state.
                _blockMfoRemap = true;

                if (VCDUtil.MfoAvailable)
                {
                    if (value)
                    {
                        // Saved before tonemapping is forced on at intensity 1.5 for WDR.
                        _tonemappingWasEnabled = VCDUtil.TonemappingEnabled;
                        VCDUtil.TonemappingEnabled = true;
                        VCDUtil.TonemappingIntensity = 1.5f;
                    }
                    else
                    {
                        VCDUtil.TonemappingEnabled = _tonemappingWasEnabled;
                    }

                    VCDUtil.MfoEnabled = value;
                    VCDUtil.MfoStacking = value;
                    VCDUtil.MfoAuto = value;

                    // The filter takes the device's buffer count, DisplayAll is always off, and
                    // the other filter flags follow the new value.
                    WDRFilter.BufferCount = VCDUtil.MfoBufferCount;
                    WDRFilter.Stacking = value;
                    WDRFilter.Enabled = value;
                    WDRFilter.DisplayAll = false;
                    WDRFilter.Auto = value;

                    // _wdrEnabled still holds the old value here, so this detects a real off-to-on
                    // or on-to-off change before saving or restoring the exposure-related
                    // properties.
                    if (!_wdrEnabled & value)
                    {
                        PrepareWDRSpecificProperties();
                    }
                    else if (_wdrEnabled && !value)
                    {
                        ResetWDRSpecificProperties();
                    }
                }
                else
                {
                    // Without MFO both properties follow the new value, so switching WDR off turns
                    // tonemapping off even if it was on before.
                    VCDUtil.HighlightReduction = value;
                    VCDUtil.TonemappingEnabled = value;
                }
                // Stored only after every device write; the remap block is lifted last.
                _wdrEnabled = value;
                _blockMfoRemap = false;
            }
        }

        /// <summary>
        /// Update the MFO settings on the WDR filter.
        /// </summary>
        static public void Update(ImageSource.PropertyUpdateEventArgs e)
        {
            // Events arriving while the video format contains neither Y16 nor Y800 are ignored.
            if (_model.Device.VideoFormat.Contains("Y16") || _model.Device.VideoFormat.Contains("Y800"))
            {
                if (e.PropertyID == ImageSource.PropertyID.PUBLIC_FUNCTIONS)
                {
                    if (e.ElementID == ImageSource.PropertyElementID.MULTI_FRAME_OUTPUT_MODE ||
                        e.ElementID == ImageSource.PropertyElementID.EXTENSION_XU1 ||
                        e.ElementID == ImageSource.PropertyElementID.MULTI_FRAME_OUTPUT_STACKING)
                    {
                        // A change to any of these three elements re-reads the whole MFO state.
                        RemapMultiFrameOutputModeproperty();
                    }
                }
                // Unlike the remap, this buffer count copy is not suppressed by _blockMfoRemap.
                if ((e.PropertyID == ImageSource.PropertyID.PUBLIC_FUNCTIONS) && (e.ElementID == ImageSource.PropertyElementID.BUFFER_COUNT))
                {
                    WDRFilter.BufferCount = VCDUtil.MfoBufferCount;
                }
            }
        }

        static bool _blockMfoRemap;
        
        /// <summary>
        /// Check MFO properties and update WDR filter accordingly.
        /// </summary>
        static void RemapMultiFrameOutputModeproperty()
        {
            // Ignore double call of this function
            if (_blockMfoRemap)
            {
                return;
            }

            // With MFO on, the filter copies auto, stacking and buffer count from the device; with
            // MFO off, the filter is disabled.
            if (VCDUtil.MfoEnabled)
            {
                WDRFilter.Enabled = true;
                WDRFilter.DisplayAll = false;
                WDRFilter.Auto = VCDUtil.MfoAuto;
                WDRFilter.Stacking = VCDUtil.MfoStacking;
                WDRFilter.BufferCount = VCDUtil.MfoBufferCount;
            }
            else if (!VCDUtil.MfoEnabled || (!VCDUtil.MfoAuto && !VCDUtil.MfoStacking))
            {
                WDRFilter.Enabled = false;
            }
        }

        #region Disable MT9P031 specific settings

        static bool exposureAuto;
        static bool gainAuto;
        static float lastGainValue;
        static int lastReferenceValue;
        static bool lastWbSwitch;
        static int lastBrightnessValue;

        /// <summary>
        /// Saves each value into the fields above, then applies WDR values: auto exposure and auto
        /// gain off, gain 0, reference 128, brightness 0, extension switch off. A property whose
        /// interface is missing is skipped, except brightness, which is always written.
        /// </summary>
        static void PrepareWDRSpecificProperties()
        {
            if (VCDUtil.ExposureSwitchItf != null)
            {
                exposureAuto = VCDUtil.ExposureSwitchItf.Switch;
                VCDUtil.ExposureSwitchItf.Switch = false;
            }
            if (VCDUtil.GainSwitchItf != null)
            {
                gainAuto = VCDUtil.GainSwitchItf.Switch;
                VCDUtil.GainSwitchItf.Switch = false;
            }
            if (VCDUtil.GainInterface != null)
            {
                lastGainValue = VCDUtil.GainValue;
                VCDUtil.GainValue = 0.0f;
            }
            var reference = (ImageSource.RangeInterface)_model.Device.FindInterface(
                ImageSource.PropertyID.VIDEO_PROC, 
                ImageSource.PropertyElementID.AUTO_CONTROL_REF, 
                ImageSource.PropertyInterfaceID.RANGE);
            if (reference != null)
            {
                lastReferenceValue = reference.Value;
                reference.Value = 128;
            }
            
            lastBrightnessValue = VCDUtil.BrightnessValue;
            VCDUtil.BrightnessValue = 0;

            var wbSwitch = (ImageSource.SwitchInterface)_model.Device.FindInterface(
                ImageSource.PropertyID.EXTENSION_XU,
                ImageSource.PropertyElementID.EXTENSION_XU1,
                ImageSource.PropertyInterfaceID.SWITCH);
            if (wbSwitch != null)
            {
                lastWbSwitch = wbSwitch.Switch;
                wbSwitch.Switch = false;
            }
        }

        /// <summary>
        /// Writes back the values saved by the last PrepareWDRSpecificProperties, with the same
        /// interface checks.
        /// </summary>
        static void ResetWDRSpecificProperties()
        {
            if (VCDUtil.ExposureSwitchItf != null)
            {
                VCDUtil.ExposureSwitchItf.Switch = exposureAuto;
            }
            if (VCDUtil.GainSwitchItf != null)
            {
                VCDUtil.GainSwitchItf.Switch = gainAuto;
            }
            if (VCDUtil.GainInterface != null)
            {
                VCDUtil.GainValue = lastGainValue;
            }
            var reference = (ImageSource.RangeInterface)_model.Device.FindInterface(
                ImageSource.PropertyID.VIDEO_PROC,
                ImageSource.PropertyElementID.AUTO_CONTROL_REF,
                ImageSource.PropertyInterfaceID.RANGE);
            if (reference != null)
            {
                reference.Value = lastReferenceValue;
            }
            VCDUtil.BrightnessValue = lastBrightnessValue;

            var wbSwitch = (ImageSource.SwitchInterface)_model.Device.FindInterface(
                ImageSource.PropertyID.EXTENSION_XU,
                ImageSource.PropertyElementID.EXTENSION_XU1,
                ImageSource.PropertyInterfaceID.SWITCH);
            if (wbSwitch != null)
            {
                wbSwitch.Switch = lastWbSwitch;
            }
        }
        #endregion
    }
}
