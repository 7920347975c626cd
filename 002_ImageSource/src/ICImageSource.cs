/*
 * Wraps one capture device behind the ImageSource interface. The constructor opens the device by
 * name and reads driver and camera data to set the device type, device class, Bayer layout and
 * color matrix. It then attaches a frame sink with a filter container, builds the property list
 * and aligns the WDR filter with the camera's multi-frame output settings. Frames pass from the
 * filter container through _ic_ImageAvailable to the event context, but only after StartLive sets
 * the running flag. AutoWDR and the multi-frame output change handler share saved camera values:
 * PrepareWDRSpecificProperties stores them and ResetWDRSpecificProperties writes them back, so the
 * two must run as a pair.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BRARERIX.Imaging;
using ImageSource.COM;

namespace ImageSource
{
    public class ICImageSource : ImageSource, IDisposable
    {
        #region VCDUTIL STUFF

        #region field

        /// <summary>
        /// Created before SetInternalDevice because CreateSink puts it into the frame filter
        /// container. AutoWDR and RemapMultiFrameOutputModeproperty later switch its enabled,
        /// stacking, auto exposure and buffer count settings.
        /// </summary>
        private WdrFilter _wdrFilter;
        /// <summary>
        /// Current AutoWDR state. The setter compares against it to pick prepare or reset, and it
        /// is updated only at the end of the setter.
        /// </summary>
        private bool _autoWDR = false;
        /// <summary>
        /// True only while the AutoWDR setter runs. itf_PropertyChanged and
        /// RemapMultiFrameOutputModeproperty both check it.
        /// </summary>
        private bool _blockMfoRemap = false;
        /// <summary>
        /// Tonemapping state saved when AutoWDR turns on, and written back when it turns off.
        /// </summary>
        private bool _tonemappingWasEnabled;
        /// <summary>
        /// Created in InitPorperties after the property list exists. The constructor calls InitWDR
        /// after that, so VCDUtil is set before any WDR code reads it.
        /// </summary>
        private VCDUtil VCDUtil;

        #endregion field

        #region setting stuff

        /// <summary>
        /// Values saved by PrepareWDRSpecificProperties for ResetWDRSpecificProperties. A value
        /// that was never saved is restored as its default (false or 0). lastWbSwitch is static, so
        /// every instance shares one stored value.
        /// </summary>
        bool gainAuto;
        bool exposureAuto;
        float lastGainValue;
        int lastReferenceValue;
        static bool lastWbSwitch;

        #endregion setting stuff

        #endregion VCDUTIL STUFF

        #region field

        /// <summary>
        /// Receives every notification this class raises: device prepare, live start and stop,
        /// images, property events and device loss.
        /// </summary>
        private ImageSourceEventContext _eventContext;
        /// <summary>
        /// Volatile because StartLive and StopLive write it on the caller's thread, while
        /// _ic_ImageAvailable reads it on the multi-threaded image event.
        /// </summary>
        private volatile bool _liveVideoRunning = false;
        private bool _disposed = false;
        private BRARERIX.Imaging.ICImagingControl _ic;
        private IEnumerable<Property> _properties;
        private string _deviceName = string.Empty;
        /// <summary>
        /// Starts as the 3x3 identity, with ones at indices 0, 4 and 8. UpdateColorMatrix replaces
        /// it only for a color camera.
        /// </summary>
        private float[] _ColorMatrix = new float[] { 1.0f, 0, 0, 0, 1.0f, 0, 0, 0, 1.0f };

        #endregion field

        #region property

        public List<Property> PropertyList { get; private set; }

        public bool IsSony13MP { get; private set; }
        public bool IsConverter { get; private set; }

        public DeviceType DeviceType { get; private set; }
        public DeviceClass DeviceClass { get; private set; }

        public string SerialNumber { get; private set; }

        #endregion property

        #region ctor

        /// <summary>
        /// The order matters. The filter must exist before SetInternalDevice builds the sink.
        /// Properties must exist before InitWDR reads VCDUtil. If any step throws, OnDevicePrepared
        /// is not raised.
        /// </summary>
        public ICImageSource(string name, ImageSourceEventContext eventContext)
        {
            _eventContext = eventContext;
            _eventContext.OnDevicePrepare();

            _wdrFilter = new WdrFilter(this);
            SetInternalDevice(name);
            InitPorperties();
            InitWDR();

            _eventContext.OnDevicePrepared();
        }

        #endregion ctor

        #region function

        public BRARERIX.Imaging.ICImagingControl IC { get { return _ic; } }

        /// <summary>
        /// The members that call this throw ObjectDisposedException after Dispose, because Dispose
        /// sets _disposed and clears _ic.
        /// </summary>
        private void ValidateDevice()
        {
            if (_disposed || _ic == null)
            {
                throw new ObjectDisposedException("Object disposed");
            }
        }

        public override string ToString()
        {
            return (_ic.Device);
        }

        /// <summary>
        /// Opens the named device and classifies it. Any exception after the device is selected is
        /// logged and replaced by a general "Failed to open" exception.
        /// </summary>
        private void SetInternalDevice(string name)
        {
            Util.Log.WriteLine("SetInternalDevice");

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("Invalid device name.");
            }

            _deviceName = name;
            _ic = new BRARERIX.Imaging.ICImagingControl();
            _ic.OverlayBitmapPosition = BRARERIX.Imaging.PathPositions.None;
            // The name must equal a listed device name exactly. Otherwise the open stops here,
            // before the device is selected.
            if (!_ic.Devices.Any(device => device.Name == name))
            {
                throw new Exception("Device does not exist.");
            }

            _ic.Device = name;

            try
            {
                // For a device that is not valid, nothing below runs. It gets no sink, no
                // DeviceLost handler, and its type, class and Bayer format stay at their defaults.
                if (_ic.DeviceValid)
                {
                    string ser;
                    if (_ic.DeviceCurrent.GetSerialNumber(out ser))
                    {
                        SerialNumber = ser;
                    }
                    else
                    {
                        // If the device does not report a serial number, the serial is derived
                        // from the device name instead.
                        SerialNumber = Z_ICImageSourceFactory.SerialFromName(name);
                    }

                    // The name is lowercased first, so the match ignores case. Such a device is
                    // marked as a converter with MONO format, and no driver or camera information
                    // is queried for it.
                    if( name.ToLower().Contains("sv1"))
                    {
                        DeviceType = DeviceType.Sensor_Color;
                        DeviceClass = DeviceClass.BT878;
                        BayerFormat = BayerFormat.MONO;
                        IsConverter = true;
                    }
                    else
                    {
                        // Any exception while reading driver or camera information falls through
                        // to the catch below. That catch overwrites the type, class and format
                        // with fixed defaults.
                        try
                        {
                            BRARERIXDriverInfoPropertySet driverInfo = new BRARERIXDriverInfoPropertySet(_ic.DeviceCurrent.GetInternalInterface<IKSPropertySet>());
                            var camInfo = CameraInfo.CameraInformation.Get(_ic.DeviceCurrent.GetInternalInterface<object>());
                            LogDeviceInfo(driverInfo,camInfo);

                            DeviceType = driverInfo.DeviceType;
                            DeviceClass = driverInfo.DeviceClass;                            

                            // Converter classes only set IsConverter. Every other class is refined
                            // by its subclass code, and a subclass not listed leaves the class and
                            // type as the driver reported them.
                            switch (DeviceClass)
                            {
                                case DeviceClass.BT878:
                                case DeviceClass.USBCONVERTER_CONEXANT:
                                case DeviceClass.HDSDI:
                                case DeviceClass.DFG_HDMI:
                                    IsConverter = true;
									break;
                                default:
                                    switch (driverInfo.DeviceSubClass)
                                    {
                                        case 0x9C97:
                                            DeviceClass = DeviceClass.DFG_HDMI;
                                            break;

                                        case 0x9401:
                                            DeviceType = DeviceType.Sensor_Pol_Mono;
                                            break;
                                        // Sony 13MP models
                                        case 0x8407:
                                        case 0x8447:
                                        case 0x8457:
                                                // Each of the three subclass codes above this line
                                                // sets the flag. The other listed codes change the
                                                // class or the type instead.
                                                IsSony13MP = true;
                                            break;
                                    }
                                    break;
                            }

                            //Check for PLT camera
                            if (name.Contains("DYK"))
                                DeviceType = DeviceType.Sensor_Pol_Bayer;
                            else if (name.Contains("DZK"))
                                DeviceType = DeviceType.Sensor_Pol_Mono;

                            // Runs after the name checks above, so DeviceType reflects those
                            // overrides. The Bayer format and color matrix are read from the
                            // driver and camera data, not from DeviceType.
                            UpdateBayerFormat(driverInfo, camInfo);
                            UpdateColorMatrix(driverInfo, camInfo);
                        }
                        catch
                        {
                            // Fallback when driver or camera information cannot be read: a UVC
                            // Bayer device with RGGB layout.
                            DeviceType = DeviceType.Sensor_Bayer;
                            DeviceClass = DeviceClass.UVC;
                            BayerFormat = BayerFormat.RGGB;
                            IsSony13MP = false;
                        }
                    }

                    // The sink is created before the event modes and the DeviceLost handler are
                    // set.
                    CreateSink();
                    _ic.LiveDisplay = false;
                    _ic.OverlayBitmapPosition = BRARERIX.Imaging.PathPositions.None;
                    _ic.DeviceLost += new EventHandler<BRARERIX.Imaging.ICImagingControl.DeviceLostEventArgs>(_ic_DeviceLost);
                    // Multi-threaded mode delivers image and device-lost events off the caller's
                    // thread, which is why the running flag is volatile.
                    _ic.ImageAvailableExecutionMode = BRARERIX.Imaging.EventExecutionMode.MultiThreaded;
                    _ic.DeviceLostExecutionMode = BRARERIX.Imaging.EventExecutionMode.MultiThreaded;
                }
            }
            catch (Exception e)
            {
                // The original exception is logged here because the one thrown next carries only a
                // fixed message.
                Util.Log.WriteException(e);
                throw new Exception("Failed to open video capture device.");
            }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so changes made by a caller alter the
        /// matrix this object holds.
        /// </summary>
        public float[] ColorMatrix
        {
            get { return _ColorMatrix; }
        }

        /// <summary>
        /// Only color cameras get a looked-up matrix. Monochrome devices keep the matrix they had,
        /// which is the identity when the device is first opened.
        /// </summary>
        private void UpdateColorMatrix(BRARERIXDriverInfoPropertySet driverInfo, CameraInfo.ICameraInformation camInfo)
        {
            if (camInfo.DeviceType == CameraInfo.DeviceType.Color)
            {
                _ColorMatrix = ColorMatrixInfo.GetColorMatrix(_ic.Device, camInfo.SensorType, driverInfo.DeviceSubClass);
            }
        }

        /// <summary>
        /// Maps the driver's color-enhance value to a Bayer layout. For example, 2 gives GRBG and
        /// -2 triggers a lookup by device, sensor and subclass. Any value other than -2 through 3,
        /// such as -1 or 4, falls to MONO.
        /// </summary>
        private void UpdateBayerFormat(BRARERIXDriverInfoPropertySet driverInfo, CameraInfo.ICameraInformation camInfo)
        {
            if (camInfo.DeviceType == CameraInfo.DeviceType.Monochrome)
            {
                BayerFormat = BayerFormat.MONO;
                return;
            }

            switch (driverInfo.ColorEnhancePropValue)
            {
                case -2: // Unknown
                    BayerFormat = BayerPatternInfo.GetBayerFormat(_ic.Device, camInfo.SensorType, driverInfo.DeviceSubClass);
                    break;
                case 0: // BGGR
                    BayerFormat = BayerFormat.BGGR;
                    break;
                case 1: // GBRG
                    BayerFormat = BayerFormat.GBRG;
                    break;
                case 2: // GRBG
                    BayerFormat = BayerFormat.GRBG;
                    break;
                case 3: // RGGB
                    BayerFormat = BayerFormat.RGGB;
                    break;

                default: // Unknown
                    BayerFormat = BayerFormat.MONO;
                    break;
            }
        }

        /// <summary>
        /// Writes the driver and camera details to the log once per open. It changes no state.
        /// </summary>
        private void LogDeviceInfo(BRARERIXDriverInfoPropertySet driverInfo, CameraInfo.ICameraInformation camInfo)
        {
            int propValue = driverInfo.ColorEnhancePropValue;

            string[] bfstr = { "Not Supported", "MONO", "BGGR", "GBRG", "GRBG", "RGGB" };
            Util.Log.WriteLine("ModelName: " + driverInfo.ModelName);
            Util.Log.WriteLine("DeviceClass: " + driverInfo.DeviceClass.ToString());
            Util.Log.WriteLine("DeviceType: " + driverInfo.DeviceType.ToString());
            Util.Log.WriteLine("DeviceSubClass: " + driverInfo.DeviceSubClass.ToString());
            Util.Log.WriteLine("Driver Version: " + driverInfo.DriverVersion.ToString());
            // Index is propValue + 2, so -2 logs "Not Supported", -1 "MONO" and 1 "GBRG" (index
            // 3). A value outside -2..3 is logged as its number.
            Util.Log.WriteLine("Sensor: " + (propValue >= -2 && propValue <= 3 ? bfstr[propValue + 2] : propValue.ToString()) + "(" + camInfo.DeviceType.ToString() + ")");
            Util.Log.WriteLine("-------------------------------------------------------------");
        }

        /// <summary>
        /// Chooses the sink frame type from the current video format. Y16 and Y800 keep their own
        /// subtype, a format with FourCC RGB6 stays RGB6, and every other format is converted to
        /// RGB32. The new sink replaces the control's sink and gets its own filter container.
        /// </summary>
        private void CreateSink()
        {
            BRARERIX.Imaging.FrameHandlerSink sink = null;

            var fmt = _ic.VideoFormat;
            if (_ic.VideoFormatCurrent.FrameType.Subtype == BRARERIX.Imaging.MediaSubtypes.Y16 ||
                _ic.VideoFormatCurrent.FrameType.Subtype == BRARERIX.Imaging.MediaSubtypes.Y800)
            {
                sink = new BRARERIX.Imaging.FrameHandlerSink(false, 0, new BRARERIX.Imaging.FrameType(_ic.VideoFormatCurrent.FrameType.Subtype));
                _ic.Sink = sink;
            }
            else if (_ic.VideoFormatCurrent.FrameType.FourCC == "RGB6")
            {
                sink = new BRARERIX.Imaging.FrameHandlerSink(false, 0, new BRARERIX.Imaging.FrameType("RGB6"));
                _ic.Sink = sink;
            }
            else
            {
                sink = new BRARERIX.Imaging.FrameHandlerSink(false, 0, new BRARERIX.Imaging.FrameType("RGB32"));
                _ic.Sink = sink;
            }

            FrameFilterContainer ffc = new FrameFilterContainer(_wdrFilter, _ic.Device);
            // Each frame that leaves the container goes to _ic_ImageAvailable, which forwards it
            // only while live video is flagged as running.
            ffc.ImageAvailable += new EventHandler<ImageReadyEventArgs>(_ic_ImageAvailable);

            sink.FrameFilters.Add(_ic.FrameFilterCreate(ffc));
        }

        /// <summary>
        /// PropertyList must be set before UpdatePropertyEvents, because that method iterates
        /// Properties, which returns _properties. VCDUtil is built last, from the finished list.
        /// </summary>
        private void InitPorperties()
        {
            this.PropertyList = ICPropertyFactory.CreateProperties(this);
            _properties = this.PropertyList;
            UpdatePropertyEvents();

            this.VCDUtil = new VCDUtil(this);
        }

        /// <summary>
        /// Hooks this object's handlers to every interface of every ICProperty element. Properties
        /// of other types get no handlers. PropertyInvalid is attached only where the interface is
        /// an ICPropertyInterface.
        /// </summary>
        private void UpdatePropertyEvents()
        {
            foreach (Property prop in this.Properties)
            {
                ICProperty prop2 = prop as ICProperty;
                if (prop2 != null)
                {
                    foreach (var icPropElem in prop.Elements)
                    {
                        foreach (var propIf in icPropElem.Interfaces)
                        {
                            propIf.PropertyBeforeChange += this.itf_PropertyChange;
                            propIf.PropertyChanged += this.itf_PropertyChanged;
                            propIf.PropertyChanging += this.itf_PropertyChanging;
                            ICPropertyInterface propIf2 = propIf as ICPropertyInterface;
                            if (propIf2 != null)
                            {
                                propIf2.PropertyInvalid += this.itf_PropertyInvalid;
                            }
                        }
                    }
                }
            }
        }

        void itf_PropertyInvalid(object sender, PropertyUpdateEventArgs e)
        {
            _eventContext.OnPropertyInvalid(e);
        }

        /// <summary>
        /// Forwards device loss together with the name the device was opened under.
        /// </summary>
        private void _ic_DeviceLost(object sender, BRARERIX.Imaging.ICImagingControl.DeviceLostEventArgs e)
        {
            _eventContext.OnDeviceLost(new DeviceLostEventArgs(this) { DeviceName = _deviceName });
        }

        #endregion function

        #region VCDUTIL STUFF

        /// <summary>
        /// At construction the block flag is false, so the WDR filter is aligned with whatever
        /// multi-frame output state the camera already has.
        /// </summary>
        private void InitWDR()
        {
            RemapMultiFrameOutputModeproperty();
        }

        /// <summary>
        /// Example of turning it on while multi-frame output is available: tonemapping is saved,
        /// then enabled at intensity 1.5. MFO enabled, stacking and auto are switched on and
        /// mirrored to the filter, and the camera values are saved and forced. Turning it off
        /// restores the tonemapping state and camera values. Without MFO, only highlight reduction
        /// and tonemapping are switched, and nothing is saved.
        /// </summary>
        public bool AutoWDR
        {
            get
            {
                return _autoWDR;
            }
            set
            {
                if (_autoWDR == value)
                    return; // nothing else todo

                // Writing the MFO properties below raises PropertyChanged, and the preparation or
                // reset and the remap it triggers would run again here and overwrite the saved and
                // the filter settings. The flag makes the handler skip them until the setter ends.
                _blockMfoRemap = true;

                if (VCDUtil.MfoAvailable)
                {
                    if (value)
                    {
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

                    // The buffer count is read back from the camera after the MFO switches are
                    // written, so the filter uses the camera's count.
                    _wdrFilter.BufferCount = VCDUtil.MfoBufferCount;
                    _wdrFilter.Stacking = value;
                    _wdrFilter.Enabled = value;
                    _wdrFilter.AutoExposure = value;

                    // _autoWDR still holds the old state here, and equal values returned early. So
                    // prepare runs only on an off-to-on change and reset only on an on-to-off
                    // change.
                    if (!_autoWDR && value == true)
                        PrepareWDRSpecificProperties();
                    else if (_autoWDR && value == false)
                        ResetWDRSpecificProperties();
                }
                else
                {
                    VCDUtil.HighlightReduction = value;
                    VCDUtil.TonemappingEnabled = value;
                }
                _autoWDR = value;
                _blockMfoRemap = false;
            }
        }

        /// <summary>
        /// Saves each camera value that exists, then forces it: exposure auto off, gain auto off,
        /// gain 0, auto reference 128 and white balance auto off. Brightness is set to 0 without
        /// being saved, so a later reset leaves it at 0.
        /// </summary>
        private void PrepareWDRSpecificProperties()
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
                // fix gain to avoid overexposures
                VCDUtil.GainValue = 0;
            }

            // FindInterface returns null when the camera lacks this interface. That case skips
            // both the save and the write.
            var refInf = (RangeInterface)VCDUtil.FindInterface(PropertyID.Exposure, PropertyElementID.AutoReference, PropertyInterfaceID.Range);
            if (refInf != null)
            {
                lastReferenceValue = refInf.Value;
                refInf.Value = 128;
            }

            VCDUtil.BrightnessValue = 0;

            var whiteAutoSwitch = (SwitchInterface)VCDUtil.FindInterface(PropertyID.WhiteBalance, PropertyElementID.Auto, PropertyInterfaceID.Switch);
            if (whiteAutoSwitch != null)
            {
                lastWbSwitch = whiteAutoSwitch.Switch;
                whiteAutoSwitch.Switch = false;
            }
        }

        /// <summary>
        /// Writes back the values saved by the last prepare, skipping any interface the camera does
        /// not expose.
        /// </summary>
        private void ResetWDRSpecificProperties()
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

            var refInf = (RangeInterface)VCDUtil.FindInterface(PropertyID.Exposure, PropertyElementID.AutoReference, PropertyInterfaceID.Range);
            if (refInf != null)
            {
                refInf.Value = lastReferenceValue;
            }

            var whiteAutoSwitch = (SwitchInterface)VCDUtil.FindInterface(PropertyID.WhiteBalance, PropertyElementID.Auto, PropertyInterfaceID.Switch);
            if (whiteAutoSwitch != null)
            {
                whiteAutoSwitch.Switch = lastWbSwitch;
            }
        }

        /// <summary>
        /// Copies the camera's MFO settings into the WDR filter while MFO is enabled, and disables
        /// the filter when it is not. It does nothing during the AutoWDR setter or on cameras
        /// without MFO.
        /// </summary>
        private void RemapMultiFrameOutputModeproperty()
        {
            if (_blockMfoRemap)
                return;

            if (VCDUtil.MfoAvailable)
            {
                if (VCDUtil.MfoEnabled)
                {
                    _wdrFilter.Enabled = true;
                    _wdrFilter.AutoExposure = VCDUtil.MfoAuto;
                    _wdrFilter.Stacking = VCDUtil.MfoStacking;
                    _wdrFilter.BufferCount = VCDUtil.MfoBufferCount;
                }
                else
                {
                    if (VCDUtil.MfoEnabled == false || VCDUtil.MfoAuto == false && VCDUtil.MfoStacking == false)
                        _wdrFilter.Enabled = false;
                }
            }
        }

        #endregion VCDUTIL STUFF

        #region event handler

        /// <summary>
        /// For a change to the MFO value element that did not come from AutoWDR, the sender's
        /// switch state picks prepare or reset. The remap then follows. Every property change, MFO
        /// or not, is forwarded to the event context.
        /// </summary>
        private void itf_PropertyChanged(object sender, PropertyUpdateEventArgs e)
        {
            if (e.PropertyID == PropertyID.MultiFrameOutputMode)
            {
                if (e.ElementID == PropertyElementID.Value && !_blockMfoRemap)
                {
                    // The sender is cast directly to SwitchInterface, so this path expects the MFO
                    // value element to raise its events through a switch interface.
                    if (((SwitchInterface)sender).Switch)
                        PrepareWDRSpecificProperties();
                    else
                        ResetWDRSpecificProperties();
                }
                RemapMultiFrameOutputModeproperty();
            }

                _eventContext.OnPropertyChanged(e);
        }

        /// <summary>
        /// Forwards the notification that comes before a change, without acting on it.
        /// </summary>
        private void itf_PropertyChange(object sender, PropertyUpdateEventArgs e)
        {
            _eventContext.OnPropertyBeforeChange(e);
        }

        /// <summary>
        /// A video format change rebuilds the sink from the current format before the change is
        /// forwarded.
        /// </summary>
        private void itf_PropertyChanging(object sender, PropertyUpdateEventArgs e)
        {
            if (e.PropertyID == PropertyID.VideoFormat)
            {
                this.CreateSink();
            }
            
            _eventContext.OnPropertyChanging(e);
        }

        /// <summary>
        /// Frames that arrive while the running flag is false are dropped, including frames during
        /// the StopLive call.
        /// </summary>
        private void _ic_ImageAvailable(object sender, ImageReadyEventArgs e)
        {
            if (_liveVideoRunning)
            {
                _eventContext.OnImageReady(e);
            }
        }

        #endregion event handler

        #region implement ImageSource class

        /// <summary>
        /// Passes straight through to the control without ValidateDevice.
        /// </summary>
        public bool LivePause
        {
            get { return _ic.LivePause; }
            set { _ic.LivePause = value; }
        }

        /// <summary>
        /// Set once in SetInternalDevice and its helpers. It stays at its default for a device that
        /// was not valid when opened.
        /// </summary>
        public BayerFormat BayerFormat { get; private set; }

        public bool DeviceValid
        {
            get
            {
                ValidateDevice();
                return _ic.DeviceValid;
            }
        }

        /// <summary>
        /// Reports the control's own state, which can differ from the _liveVideoRunning flag that
        /// gates frame delivery.
        /// </summary>
        public bool LiveVideoRunning
        {
            get
            {
                ValidateDevice();
                return _ic.DeviceValid && _ic.LiveVideoRunning;
            }
        }

        /// <summary>
        /// The start events are raised only when the device is valid and not yet running. The flag
        /// is set in every case, including an invalid or already running device.
        /// </summary>
        public void StartLive()
        {
            ValidateDevice();

            if (_ic.DeviceValid && !_ic.LiveVideoRunning)
            {
                this._eventContext.OnLiveStart();

                _ic.LiveStart();

                this._eventContext.OnLiveStarted();
            }

            _liveVideoRunning = true;
        }

        /// <summary>
        /// The flag is cleared before stopping so that late frames are not forwarded. Exceptions
        /// from OnLiveStop or LiveStop are swallowed, so the call does not report a failed stop.
        /// </summary>
        public void StopLive()
        {
            ValidateDevice();

            _liveVideoRunning = false;

            if (_ic.DeviceValid && _ic.LiveVideoRunning)
            {
                try
                {
                    this._eventContext.OnLiveStop();
                    _ic.LiveStop();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the same list that PropertyList holds, after the disposed check.
        /// </summary>
        public IEnumerable<Property> Properties
        {
            get
            {
                ValidateDevice();
                return _properties;
            }
        }
        #endregion implement ImageSource class

        #region dispose

        /// <summary>
        /// A second call returns at once. With disposing set to false, the object is only marked as
        /// disposed and the control is not touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing && _ic != null)
            {
                // Live video stops and the sink is detached before the sink is disposed, so the
                // control never holds a disposed sink. A device that never got a sink (not valid
                // when opened) has none to dispose.
                if (_ic.LiveVideoRunning)
                    _ic.LiveStop();

                var sink = _ic.Sink;
                _ic.Sink = null;
                sink?.Dispose();

                _ic.Dispose();
                _ic = null;

                // A full collection followed by waiting for finalizers runs the pending finalizers
                // before Dispose returns.
                GC.Collect();
                // GC.WaitForFullGCComplete() was called here: without RegisterForFullGCNotification
                // it waits for nothing on .NET, and Mono does not implement it (it throws), so it is
                // left out.
                GC.WaitForPendingFinalizers();
            }

            _disposed = true;
        }

        /// <summary>
        /// Suppresses finalization because the managed resources are already released through
        /// Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion dispose

        /// <summary>
        /// Binds the C runtime memcpy from msvcrt.dll with the cdecl calling convention. The
        /// pointer signature requires an unsafe context.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memcpy")]
            public static extern unsafe void* MemCpy(void* dest, void* src, int count);
        }
    }
}
