/*
 * Keeps the device's switches, the target video format and three software filters in step for the
 * feature toggled by Enabled. When the device exposes the MultiframeOverlay property, Enabled
 * drives the Mfo switches and targets Double; otherwise it switches ToneMappingY, DeBayerFilter
 * and WdrFilter and targets B8G8R8A8. The format in use before enabling is saved in LastFormat and
 * restored on disable. MfoPropertyChanged reads the device switches back, sets up the filters from
 * them and raises DeviceSettingsChanged when it changes the format. Device interfaces are looked
 * up on every access.
 */
using System;
using System.Linq;
using RenbeTo.Net.Filter;

namespace RenbeTo.Net
{
    internal class __AutoWDR__
    {
        private MainViewController _controller;
        private MainViewModel _model;
        /// <summary>
        /// Records that MfoPropertyChanged switched the Mfo path on, so that its off branch
        /// restores LastFormat only once.
        /// </summary>
        private bool _wdrWasEnabled;
        /// <summary>
        /// LastFormat is the format to restore on disable; Videoformat is the format this class
        /// currently targets.
        /// </summary>
        private BRARERIX.Image.ImageType LastFormat { get; set; }
        private BRARERIX.Image.ImageType Videoformat { get; set; }

        public event EventHandler DeviceSettingsChanged;

        /// <summary>
        /// A missing interface reads as false, and writing to one does nothing, so the code still
        /// runs on devices that lack a switch.
        /// </summary>
        private bool GetSwitchItfValue(ImageSource.SwitchInterface itf)
        {
            return itf != null && itf.Switch;
        }

        private void SetSwitchItfValue(ImageSource.SwitchInterface itf, bool value)
        {
            if (itf != null)
                itf.Switch = value;
        }

        /// <summary>
        /// Reads the combo box text: a value containing "2" gives 2, otherwise one containing "4"
        /// gives 4, and a missing interface or any other text gives 2. E.g. "4" gives 4, but "24"
        /// gives 2 because "2" is checked first.
        /// </summary>
        private int MfoBufferCount
        {
            get
            {
                var cbxItf = (ImageSource.ListValueInterface)_model.Device.FindInterface(ImageSource.PropertyID.MultiframeOverlay, ImageSource.PropertyElementID.BuffersPerHdr, ImageSource.PropertyInterfaceID.ComboBox);
                if (cbxItf != null)
                {
                    if (cbxItf.Value.Contains("2"))
                        return 2;
                    if (cbxItf.Value.Contains("4"))
                        return 4;
                }
                return 2;
            }
        }
        private ImageSource.SwitchInterface MfoEnabledSwitchItf
        {
            get
            {
                return (ImageSource.SwitchInterface)_model.Device.FindInterface(ImageSource.PropertyID.MultiframeOverlay, ImageSource.PropertyElementID.EnableWideDynamikRange, ImageSource.PropertyInterfaceID.Switch);
            }
        }
        private ImageSource.SwitchInterface MfoStackingSwitchItf
        {
            get
            {
                return (ImageSource.SwitchInterface)_model.Device.FindInterface(ImageSource.PropertyID.MultiframeOverlay, ImageSource.PropertyElementID.WideDynamikRangeStackingEnable, ImageSource.PropertyInterfaceID.Switch);
            }
        }
        private ImageSource.SwitchInterface MfoAutoSwitchItf
        {
            get
            {
                return (ImageSource.SwitchInterface)_model.Device.FindInterface(ImageSource.PropertyID.MultiframeOverlay, ImageSource.PropertyElementID.WideDynamikRangeAutoEnable, ImageSource.PropertyInterfaceID.Switch);
            }
        }

        /// <summary>
        /// True when any device property has the MultiframeOverlay ID; the individual switches may
        /// still be missing.
        /// </summary>
        private bool MfoAvailable
        {
            get
            {
                return _model.Device.Properties.FirstOrDefault(p => p.ID == ImageSource.PropertyID.MultiframeOverlay) != null;
            }
        }

        private bool MfoEnabled
        {
            get
            {
                return GetSwitchItfValue(MfoEnabledSwitchItf);
       
            }
            set
            {
                SetSwitchItfValue(MfoEnabledSwitchItf, value);
            }
        }

        private bool MfoStacking
        {
            get
            {
                return GetSwitchItfValue(MfoStackingSwitchItf);
            }
            set
            {
                SetSwitchItfValue(MfoStackingSwitchItf, value);
            }
        }
        private bool MfoAuto
        {
            get
            {
                return GetSwitchItfValue(MfoAutoSwitchItf);
            }
            set
            {
                SetSwitchItfValue(MfoAutoSwitchItf, value);
            }
        }

        private ImageSource.SwitchInterface TonemappingSwitchItf
        {
            get
            {
                return (ImageSource.SwitchInterface)_model.Device.FindInterface(ImageSource.PropertyID.Tonemapping, ImageSource.PropertyElementID.EnableWideDynamikRange, ImageSource.PropertyInterfaceID.Switch);
            }
        }

        private bool TonemappingEnabled
        {
            get
            {
                return GetSwitchItfValue(TonemappingSwitchItf);
            }
            set
            {
                SetSwitchItfValue(TonemappingSwitchItf, value);
            }
        }

        /// <summary>
        /// TonemappingIntensity, ContrastValue and BrightnessValue are fixed at 0, and
        /// MfoPropertyChanged applies them to the filters as they are.
        /// </summary>
        private int TonemappingIntensity
        {
            get
            {
                return 0;
            }
        }

        private float ContrastValue
        {
            get
            {
                return 0;
            }
        }

        private float BrightnessValue
        {
            get
            {
                return 0;
            }
        }



        /// <summary>
        /// The reported state depends on the target format: with B8G8R8A8 only tonemapping counts,
        /// with Double the Mfo enable, stacking and tonemapping switches must all be on, and any
        /// other format reads false.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (Videoformat == BRARERIX.Image.ImageType.B8G8R8A8)
                {
                    return TonemappingEnabled;
                }
                else if (Videoformat == BRARERIX.Image.ImageType.Double)
                {
                    return MfoEnabled && MfoStacking && TonemappingEnabled;
                }
                return false;
            }
            set
            {
               
                // Tonemapping follows the value on both paths.
                TonemappingEnabled = value;
                if (MfoAvailable)
                {
                    if (value)
                    {
                        // Remembers the current format so that disabling can restore it.
                        LastFormat = Videoformat;
                        Videoformat = BRARERIX.Image.ImageType.Double;
                    
                    }
                    else
                    {
                        Videoformat = LastFormat;
                    }

                    
                    // All three Mfo switches on the device follow the value.
                    MfoEnabled = value;
                    MfoAuto = value;
                    MfoStacking = value;
                }
                else
                {
                    
                    if (value)
                    {
                        LastFormat = Videoformat;
                        Videoformat = BRARERIX.Image.ImageType.B8G8R8A8;
                    }
                    else
                    {
                        Videoformat = LastFormat;
                    }
                    // Without the camera feature, the three software filters follow the switch.
                    _controller.FindFilter<ToneMappingY>().Enabled = value;
                    _controller.FindFilter<DeBayerFilter>().Enabled = value;
                    _controller.FindFilter<WdrFilter>().Enabled = value;
                }

               

            }
        }

        /// <summary>
        /// Syncs the software filters with the device's current Mfo switches: the first branch runs
        /// when Mfo is on with auto or stacking set, and the else-if covers exactly every other
        /// combination.
        /// </summary>
        private void MfoPropertyChanged()
        {
            bool updateDeviceProperties = false;
            // The results are used without null checks, so all three filters must be registered
            // with the controller.
            var toneMappingFilter = _controller.FindFilter<ToneMappingY>();
            var wdrFilter = _controller.FindFilter<WdrFilter>();
            var debayerFilter = _controller.FindFilter<DeBayerFilter>();

            if (MfoEnabled && (MfoAuto || MfoStacking))
            {
                _wdrWasEnabled = true;

                // Saves the previous format and switches to Double only if Double is not already
                // the target; any exception inside the try is swallowed.
                if (Videoformat != BRARERIX.Image.ImageType.Double)
                {
                    try
                    {
                        LastFormat = Videoformat;
                        Videoformat = BRARERIX.Image.ImageType.Double;
                        updateDeviceProperties = true;
                    }
                    catch
                    {
                    }                       
                }

                // Auto, Stacking and BufferCount copy the device settings, e.g. a buffer combo
                // showing 4 gives BufferCount 4.
                wdrFilter.Enabled = true;
                wdrFilter.DisplayAll = false;


                wdrFilter.Auto = MfoAuto;
                wdrFilter.Stacking = MfoStacking;
                wdrFilter.BufferCount = this.MfoBufferCount;
                toneMappingFilter.Enabled = this.TonemappingEnabled;
                toneMappingFilter.Intensity = this.TonemappingIntensity;
                debayerFilter.Brightness = this.BrightnessValue;
                debayerFilter.Contrast = this.ContrastValue;
                debayerFilter.Enabled = true;
                // In this mode debayering always uses the RG pattern, and brightness and contrast
                // are set to 0.
                debayerFilter.BayerPattern = DeBayerFilter.BY8Pattern.RG;
            }
            else if (MfoEnabled == false || (MfoAuto == false && MfoStacking == false))
            {
                toneMappingFilter.Enabled = this.TonemappingEnabled;
                debayerFilter.Enabled = false;
                wdrFilter.Enabled = false;
                // Restores the saved format only if the Mfo branch has run since the last restore,
                // so repeated off notifications restore it at most once.
                if (_wdrWasEnabled)
                {
                    _wdrWasEnabled = false;
                    Videoformat = LastFormat;
                    updateDeviceProperties = true;
                }
            }
            // Both the switch to Double and the restore of LastFormat are announced.
            if (updateDeviceProperties && DeviceSettingsChanged != null)
            {
                DeviceSettingsChanged(this, EventArgs.Empty);
            }
        }
    }
}
