/*
 * Lists the cameras found by an imaging control and creates image sources for them by name.
 * UpdateDeviceList rebuilds, under one lock, the list of device names and a map from name to
 * serial number, skipping names that match the ignore list. The constructor fills these once, then
 * subscribes to the control's device-list event, so each change rebuilds them before raising
 * DeviceListChnaged with a copy. CreateSource accepts either "name (serial)" or a bare device
 * name.
 */
using System.Linq;
using System.Collections.Generic;
using BRARERIX.Imaging;

namespace ImageSource
{
    public class Z_ICImageSourceFactory : ImageSourceFactory
    {
        private BRARERIX.Imaging.ICImagingControl _ic = null;
        /// <summary>
        /// The lock guards _devices and _serialDict together, because both are replaced in the same
        /// rebuild.
        /// </summary>
        private object _deviceListLock = new object();
        Dictionary<string, string> _serialDict = null;


        List<string> IngonreList = new List<string> { "mc4" };

        public event System.EventHandler<DeviceListChangedEventArgs> DeviceListChnaged;
        protected void OnDeviceListChanged()
        {
            DeviceListChnaged?.Invoke(this, new DeviceListChangedEventArgs { DeviceList = _devices.ToList() });
        }

        public string FileFilter => string.Empty;
        List<string> _devices = null;
        void UpdateDeviceList()
        {
            lock (_deviceListLock)
            {
                _serialDict = new Dictionary<string, string>();
                _devices = new List<string>();
                BRARERIX.Imaging.Device[] devices = IC.Devices;
                // iterate over all contained devices
                foreach (BRARERIX.Imaging.Device device in devices)
                {
                    try
                    {
                        // The match is a case-insensitive substring test, so any name containing
                        // an entry of IngonreList in any letter case is skipped.
                        if (!IngonreList.Any(s => device.Name.ToUpper().Contains(s.ToUpper())))
                        {
                            var serial = string.Empty;
                            device.GetSerialNumber(out serial);
                            if (string.IsNullOrEmpty(serial))//build a serial number from the name
                            {
                                serial = SerialFromName(device.Name);
                            }

                            _devices.Add(device.Name);
                            // The name is added to _devices before this Add. A duplicate name
                            // makes Add throw, so that name stays in the list while the first
                            // serial is kept.
                            _serialDict.Add(device.Name, serial);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A device that fails is logged and skipped, and the loop continues with
                        // the rest.
                        Util.Log.WriteException(ex);
                    }
                    // This is outside the try, so it runs after every device, whether or not it
                    // failed.
                    IC.Device = "";
                }
            }
        }

        public static string SerialFromName(string name)
        {
            // Math.Abs throws an OverflowException if the hash is int.MinValue. Inside
            // UpdateDeviceList that exception is caught and the device is skipped.
            return System.Math.Abs(name.GetHashCode()).ToString();
        }

        public string GetDeviceSerialNumber(string name)
        {
            lock (_deviceListLock)
            {
                if (_serialDict.ContainsKey(name))
                {
                    return _serialDict[name];
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The control is created on first use. The constructor's call to UpdateDeviceList is that
        /// first use.
        /// </summary>
        BRARERIX.Imaging.ICImagingControl IC
        {
            get
            {
                if (_ic == null)
                    _ic = new BRARERIX.Imaging.ICImagingControl();
                return _ic;
            }
        }
        public Z_ICImageSourceFactory()
        {
            UpdateDeviceList();
            BRARERIX.Imaging.ICImagingControl ic = IC;
            ic.DeviceListChanged += (s, e) =>
            {
                UpdateDeviceList();
                OnDeviceListChanged();
            };
        }

        public ImageSource CreateSource(string name, ImageSourceEventContext context)
        {
            lock (_deviceListLock)
                try
                {
                    // For example, a device "Cam" with serial "123" matches the name "Cam (123)".
                    // First throws when nothing matches, which sends control to the bare-name
                    // fallback below.
                    var device = _serialDict.First(kv => kv.Key + " (" + kv.Value + ")" == name);
                    return new ICImageSource(device.Key, context);
                }
                catch
                {
                    if (_devices.Contains(name))
                    {
                        return new ICImageSource(name, context);
                    }
                    throw new System.Exception("Device does not exist.");
                }
        }

        public IEnumerable<string> Sources
        {
            get
            {
                // The lock is taken when enumeration starts and held until it ends or is disposed,
                // so a rebuild waits for any enumeration in progress.
                lock (_deviceListLock)
                {
                    foreach (var device in _devices)
                        yield return device;
                }
            }
        }
    }
}
