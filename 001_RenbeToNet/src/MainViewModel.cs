using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using ImageSource;

namespace RenbeTo.Net
{
    /// <summary>
    /// The program's data: the open device, the image sequence and the settings kept between
    /// runs in an XML file under the user's application-data folder.
    /// </summary>
    public class MainViewModel
    {
        #region Settings
        /// <summary>
        /// Video format and frame rate last used with one device.
        /// </summary>
        public class DeviceState
        {
            /// <summary>
            /// Unique name of the device.
            /// </summary>
            public string DeviceName { get; set; }
            /// <summary>
            /// Video format string of the device.
            /// </summary>
            public string VideoFormat { get; set; }
            /// <summary>
            /// Frame rate string of the device.
            /// </summary>
            public string Framerate { get; set; }
        }

        /// <summary>
        /// What is kept between runs (the settings file's content).
        /// </summary>
        public class Settings
        {
            /// <summary>
            /// Window bounds in the normal state.
            /// </summary>
            public Rectangle FormPositionSize { get; set; } = new Rectangle(50, 50, 1200, 800);
            /// <summary>
            /// Whether the window was maximized.
            /// </summary>
            public bool Maximized { get; set; }
            /// <summary>
            /// Culture name of the user interface.
            /// </summary>
            public string SelectedLanguage { get; set; } = "en-US";
            /// <summary>
            /// Unique name of the last opened device.
            /// </summary>
            public string DeviceName { get; set; } = string.Empty;
            /// <summary>
            /// Zoom, rotation and flips of the live view.
            /// </summary>
            public Transform ImageTransform { get; set; } = new Transform();
            /// <summary>
            /// Image sequence settings.
            /// </summary>
            public SequenceSettings SequenceSettings { get; set; } = new SequenceSettings();
            /// <summary>
            /// Whether the multi-frame (WDR) output was on.
            /// </summary>
            public bool WdrEnabled { get; set; }
            /// <summary>
            /// Last video format and frame rate per device.
            /// </summary>
            public DeviceState[] DeviceStates { get; set; } = new DeviceState[0];
        }

        private Settings _settings;
        #endregion

        #region Constructor
        /// <summary>
        /// Reads the settings file (defaults when there is none or it cannot be read), applies
        /// the stored language and follows the device list.
        /// </summary>
        public MainViewModel()
        {
            Instance = this;
            Directory.CreateDirectory(ProgramPath);
            _settings = new Settings();
            if (File.Exists(SettingsFile))
            {
                try
                {
                    _settings = (Settings)Util.Serialization.DeserializeFromXML(typeof(Settings), SettingsFile);
                }
                catch (Exception ex)
                {
                    Util.Log.WriteException(ex);
                }
            }
            Util.LocalizationManager.SelectLanguage(SelectedLanguage);
            ImageSequenceProces = new ImageSequenceProces();
            ImageSequenceProces.ImageSnaped += ImageSequenceProces_ImageSnaped;
            VideoCaptureDevice.DeviceListChanged += VideoCaptureDevice_DeviceListChanged;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Name of the program, used as message box caption.
        /// </summary>
        public static string ApplicationName { get { return "RenbeTo.Net"; } }

        /// <summary>
        /// The model created last.
        /// </summary>
        public static MainViewModel Instance { get; private set; }

        /// <summary>
        /// Version of the program.
        /// </summary>
        public string Version { get { return typeof(MainViewModel).Assembly.GetName().Version.ToString(); } }

        /// <summary>
        /// The program's folder under the user's application-data folder; settings and
        /// configuration files are kept there.
        /// </summary>
        public string ProgramPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationName); }
        }

        /// <summary>
        /// The settings file.
        /// </summary>
        public string SettingsFile { get { return Path.Combine(ProgramPath, "settings.xml"); } }

        /// <summary>
        /// The help file, beside the exe.
        /// </summary>
        public string HelpFile
        {
            get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(MainViewModel).Assembly.CodeBase).LocalPath), "Help.pdf"); }
        }

        /// <summary>
        /// The open device, null when none is open.
        /// </summary>
        public VideoCaptureDevice Device { get; private set; }

        /// <summary>
        /// Unique names of the devices that can be opened.
        /// </summary>
        public List<string> DeviceList { get { return VideoCaptureDevice.UniqueDeviceList.ToList(); } }

        /// <summary>
        /// Unique name of the last opened device.
        /// </summary>
        public string DeviceName
        {
            get { return _settings.DeviceName; }
            set { _settings.DeviceName = value; }
        }

        /// <summary>
        /// Window bounds in the normal state.
        /// </summary>
        public Rectangle FormPositionSize
        {
            get { return _settings.FormPositionSize; }
            set { _settings.FormPositionSize = value; }
        }

        /// <summary>
        /// Whether the window is maximized.
        /// </summary>
        public bool Maximized
        {
            get { return _settings.Maximized; }
            set { _settings.Maximized = value; }
        }

        /// <summary>
        /// Culture name of the user interface, applied at the next start.
        /// </summary>
        public string SelectedLanguage
        {
            get { return _settings.SelectedLanguage; }
            set { _settings.SelectedLanguage = value; }
        }

        /// <summary>
        /// Zoom, rotation and flips of the live view.
        /// </summary>
        public Transform ImageTransform
        {
            get { return _settings.ImageTransform; }
            set { _settings.ImageTransform = value; }
        }

        /// <summary>
        /// Image sequence settings.
        /// </summary>
        public SequenceSettings SequenceSettings
        {
            get { return _settings.SequenceSettings; }
            set { _settings.SequenceSettings = value; }
        }

        /// <summary>
        /// Whether the multi-frame (WDR) output is on.
        /// </summary>
        public bool WdrEnabled
        {
            get { return _settings.WdrEnabled; }
            set { _settings.WdrEnabled = value; }
        }

        /// <summary>
        /// The timed image sequence of the open device.
        /// </summary>
        public ImageSequenceProces ImageSequenceProces { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// The list of devices changed.
        /// </summary>
        public event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;
        /// <summary>
        /// The device is about to change.
        /// </summary>
        public event EventHandler DeviceChange;
        /// <summary>
        /// The device has changed.
        /// </summary>
        public event EventHandler DeviceChanged;
        /// <summary>
        /// A sequence image was snapped.
        /// </summary>
        public event EventHandler<ImageSequenceSnapEventArgs> ImageSequenceSnap;
        /// <summary>
        /// Snapping or saving failed.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        private void OnError(ErrorID id, Exception ex)
        {
            Util.Log.WriteException(ex);
            Error?.Invoke(this, new ErrorEventArgs(id, ex));
        }

        private void VideoCaptureDevice_DeviceListChanged(object sender, DeviceListChangedEventArgs e)
        {
            DeviceListChanged?.Invoke(this, e);
        }
        #endregion

        #region General
        /// <summary>
        /// Stores the culture name; the program uses it from the next start on.
        /// </summary>
        public void SetLanguage(CultureInfo cultureInfo)
        {
            SelectedLanguage = cultureInfo.Name;
        }

        /// <summary>
        /// Opens the help file with the program the system has for it.
        /// </summary>
        /// <exception cref="FileNotFoundException">There is no help file.</exception>
        public void ShowHelp()
        {
            if (!File.Exists(HelpFile))
            {
                throw new FileNotFoundException("No help file.", HelpFile);
            }
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono's shell execute tries to run a document itself and fails, so the desktop's
                // opener is asked to open it.
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + HelpFile + "\"") { UseShellExecute = false });
            }
            else
            {
                Process.Start(new ProcessStartInfo(HelpFile) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Stops the image sequence, closes the device and writes the settings file.
        /// </summary>
        public void Close()
        {
            VideoCaptureDevice.DeviceListChanged -= VideoCaptureDevice_DeviceListChanged;
            StopImageSequence();
            CloseDevice();
            Util.Serialization.SerializeToXML(typeof(Settings), _settings, SettingsFile);
        }
        #endregion

        #region Device
        /// <summary>
        /// Closes the open device and opens the named one; its name is kept for the next start.
        /// </summary>
        public void SetDevice(string name)
        {
            DeviceChange?.Invoke(this, EventArgs.Empty);
            CloseDevice();
            Device = new VideoCaptureDevice(name);
            DeviceName = name;
            DeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives the open device the video format and frame rate it last had.
        /// </summary>
        public void LoadDeviceState()
        {
            var state = _settings.DeviceStates.FirstOrDefault(s => s.DeviceName == Device.UniqueName);
            if (state != null)
            {
                UpdateDeviceSettings(state.VideoFormat, string.Empty, string.Empty, state.Framerate);
            }
        }

        /// <summary>
        /// Applies the given settings; empty ones and ones the device lacks are left as they are.
        /// </summary>
        public void UpdateDeviceSettings(string videoFormat, string inputChannel, string videoNorm, string framerate)
        {
            if (!string.IsNullOrEmpty(videoFormat) && Device.VideoformatAvailable)
            {
                Device.VideoFormat = videoFormat;
            }
            if (!string.IsNullOrEmpty(inputChannel) && Device.InputChannelAvailable)
            {
                Device.InputChannel = inputChannel;
            }
            if (!string.IsNullOrEmpty(videoNorm) && Device.VideoNormAvailable)
            {
                Device.VideoNorm = videoNorm;
            }
            if (!string.IsNullOrEmpty(framerate) && Device.FramerateAvailable)
            {
                Device.Framerate = framerate;
            }
        }

        /// <summary>
        /// Starts the open device's live video.
        /// </summary>
        public void StartLive()
        {
            Device?.Start();
        }

        /// <summary>
        /// Stops the open device's live video.
        /// </summary>
        public void StopLive()
        {
            Device?.Stop();
        }

        /// <summary>
        /// Stops and releases the open device, keeping its video format and frame rate.
        /// </summary>
        public void CloseDevice()
        {
            if (Device == null)
            {
                return;
            }
            var device = Device;
            Device = null;
            try
            {
                if (device.DeviceValid)
                {
                    var states = _settings.DeviceStates.Where(s => s.DeviceName != device.UniqueName).ToList();
                    states.Add(new DeviceState()
                    {
                        DeviceName = device.UniqueName,
                        VideoFormat = device.VideoformatAvailable ? device.VideoFormat : string.Empty,
                        Framerate = device.FramerateAvailable ? device.Framerate : string.Empty
                    });
                    _settings.DeviceStates = states.ToArray();
                }
                device.Stop();
            }
            finally
            {
                device.Dispose();
            }
        }
        #endregion

        #region Images
        /// <summary>
        /// Saves the image in the format its file name's extension names. Failures raise Error.
        /// </summary>
        /// <param name="image">The image</param>
        /// <param name="filename">File name with extension</param>
        /// <param name="dispose">Dispose the image afterwards</param>
        public void SaveImage(Bitmap image, string filename, bool dispose)
        {
            try
            {
                ImageFormat format;
                switch (Path.GetExtension(filename).ToLowerInvariant())
                {
                    case ".bmp":
                        format = ImageFormat.Bmp;
                        break;
                    case ".jpg":
                    case ".jpeg":
                        format = ImageFormat.Jpeg;
                        break;
                    case ".png":
                        format = ImageFormat.Png;
                        break;
                    case ".tif":
                    case ".tiff":
                        format = ImageFormat.Tiff;
                        break;
                    case ".gif":
                        format = ImageFormat.Gif;
                        break;
                    default:
                        OnError(ErrorID.UnknownImageFormat, new NotSupportedException(filename));
                        return;
                }
                // The file is opened here, so a missing folder or a locked file is an IOException
                // (Mono's GDI+ reports them only as a generic error).
                using (var stream = File.Create(filename))
                {
                    image.Save(stream, format);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ExternalException || ex is UnauthorizedAccessException)
            {
                OnError(ErrorID.IOError, ex);
            }
            catch (Exception ex)
            {
                OnError(ErrorID.Unknown, ex);
            }
            finally
            {
                if (dispose)
                {
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves the raw buffer as a DNG file. Failures raise Error.
        /// </summary>
        public void SaveRawImage(ImageDescriptor buffer, string filename)
        {
            try
            {
                DngWriter.Write(buffer, Device.BayerFormat, Device.Name, filename);
            }
            catch (NotSupportedException ex)
            {
                OnError(ErrorID.DNGFormatError, ex);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                OnError(ErrorID.IOError, ex);
            }
            catch (Exception ex)
            {
                OnError(ErrorID.Unknown, ex);
            }
        }
        #endregion

        #region Image sequence
        /// <summary>
        /// Snaps one image of the sequence.
        /// </summary>
        public void SnapImageSequence()
        {
            // Runs on a pool thread, so the caller (a button or the hotkey) does not wait for
            // the image.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    ImageSequenceProces.Snap();
                }
                catch (Exception ex)
                {
                    OnError(ErrorID.SnapError, ex);
                }
            });
        }

        /// <summary>
        /// Snaps the next image of the device and saves it under the sequence's file name,
        /// rotated and flipped as the view shows it. Runs on the thread that snaps.
        /// </summary>
        private void ImageSequenceProces_ImageSnaped(object sender, ImageSequenceSnapEventArgs e)
        {
            Bitmap bitmap;
            try
            {
                bitmap = Device.SnapImage(true, true);
            }
            catch (OperationCanceledException)
            {
                // The sequence was stopped while the snap waited.
                return;
            }
            catch (Exception ex)
            {
                OnError(ErrorID.SnapError, ex);
                return;
            }
            using (bitmap)
            {
                var transform = ImageTransform;
                SaveImage(Util.ImageUtil.TransformBitmap(bitmap, transform.Angle, transform.VFlip, transform.HFlip), e.Filename, true);
            }
            if (File.Exists(e.Filename))
            {
                ImageSequenceSnap?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Stops a running sequence and binds the sequence to the open device and the settings.
        /// </summary>
        public void ResetImageSequence()
        {
            ImageSequenceProces.Stop();
            ImageSequenceProces.Init(SequenceSettings, Device);
        }

        /// <summary>
        /// Stops a running sequence.
        /// </summary>
        public void StopImageSequence()
        {
            ImageSequenceProces.Stop();
        }
        #endregion
    }
}
