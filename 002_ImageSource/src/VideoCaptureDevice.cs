using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BRARERIX.Image;

namespace ImageSource
{
    /// <summary>
    /// The device the program works with: one image source (camera, image file or stacked image
    /// sequence) created through the source factories, its settings as plain lists and values, its
    /// events, and snapshots of the last delivered image.
    /// </summary>
    public class VideoCaptureDevice : ImageSourceEventContext, IDisposable
    {
        #region static: factories and device list

        private static readonly object _factoryLock = new object();
        private static List<ImageSourceFactory> _factories;
        private static Dictionary<string, KeyValuePair<ImageSourceFactory, string>> _uniqueNames = new Dictionary<string, KeyValuePair<ImageSourceFactory, string>>();

        /// <summary>
        /// The source factories: cameras, one image file, an image sequence. Made at first use.
        /// </summary>
        private static List<ImageSourceFactory> Factories
        {
            get
            {
                lock (_factoryLock)
                {
                    if (_factories == null)
                    {
                        _factories = new List<ImageSourceFactory>
                        {
                            new Z_ICImageSourceFactory(),
                            new BitmapImageSourceFactory(),
                            new C_SequenceImageSourceFactory()
                        };
                        foreach (var f in _factories)
                        {
                            f.DeviceListChnaged += (s, e) => DeviceListChanged?.Invoke(null, new DeviceListChangedEventArgs { DeviceList = UniqueDeviceList });
                        }
                    }
                    return _factories;
                }
            }
        }

        /// <summary>
        /// Raised when a factory's sources change (a camera is plugged in or out).
        /// </summary>
        public static event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;

        /// <summary>
        /// Every source of every factory, cameras first. A source with a serial number is listed as
        /// "Name (serial)", so two cameras of one model stay apart; the others by name.
        /// </summary>
        public static List<string> UniqueDeviceList
        {
            get
            {
                var names = new Dictionary<string, KeyValuePair<ImageSourceFactory, string>>();
                foreach (var factory in Factories)
                {
                    foreach (var name in factory.Sources.ToList())
                    {
                        string serial = factory.GetDeviceSerialNumber(name);
                        string unique = string.IsNullOrEmpty(serial) ? name : name + " (" + serial + ")";
                        names[unique] = new KeyValuePair<ImageSourceFactory, string>(factory, name);
                    }
                }
                lock (_factoryLock)
                {
                    _uniqueNames = names;
                }
                return names.Keys.ToList();
            }
        }

        /// <summary>
        /// Serial number of a listed device; empty (never null) when the device has none or is not
        /// listed.
        /// </summary>
        public static string GetDeviceSerialNumber(string uniqueName)
        {
            KeyValuePair<ImageSourceFactory, string> entry;
            if (uniqueName == null || !TryResolve(uniqueName, out entry))
            {
                return string.Empty;
            }
            return entry.Key.GetDeviceSerialNumber(entry.Value) ?? string.Empty;
        }

        /// <summary>
        /// Serial number of the device the licence is bound to (read from the registry by the main
        /// view); null until set.
        /// </summary>
        public static string DongledDeviceSerial { get; set; }

        private static bool TryResolve(string uniqueName, out KeyValuePair<ImageSourceFactory, string> entry)
        {
            lock (_factoryLock)
            {
                if (_uniqueNames.TryGetValue(uniqueName, out entry))
                {
                    return true;
                }
            }
            UniqueDeviceList.ToList();
            lock (_factoryLock)
            {
                return _uniqueNames.TryGetValue(uniqueName, out entry);
            }
        }

        #endregion static: factories and device list

        #region field

        /// <summary>Time without images in live mode after which NoImagesInLiveMode is raised.</summary>
        private const int NoImageTimeoutMs = 5000;
        /// <summary>Time SnapImage waits for a new image.</summary>
        private const int SnapTimeoutMs = 5000;

        private readonly object _frameLock = new object();
        private ImageDescriptor _lastImage;
        private long _frameCount;
        private bool _snapCancel;
        private readonly Queue<long> _frameTimes = new Queue<long>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private long _lastFrameMs;
        private Timer _watchdog;
        private bool _noImagesReported;

        #endregion field

        #region ctor

        /// <summary>
        /// Opens a device by its entry in UniqueDeviceList, or an image file by its path. Throws when
        /// the name is neither, or when the source fails to open.
        /// </summary>
        public VideoCaptureDevice(string uniqueName)
        {
            UniqueName = uniqueName;
            KeyValuePair<ImageSourceFactory, string> entry;
            if (TryResolve(uniqueName, out entry))
            {
                Source = entry.Key.CreateSource(entry.Value, this);
            }
            else if (File.Exists(uniqueName))
            {
                Source = Factories.OfType<BitmapImageSourceFactory>().First().CreateSource(uniqueName, this);
            }
            else
            {
                throw new Exception("Device does not exist.");
            }
        }

        #endregion ctor

        #region events

        /// <summary>A new image, raised on the source's delivery thread.</summary>
        public event EventHandler<ImageReadyEventArgs> ImageReady;
        /// <summary>The device was lost.</summary>
        public event EventHandler<DeviceLostEventArgs> DeviceLost;
        /// <summary>A property changed.</summary>
        public event EventHandler<PropertyUpdateEventArgs> PropertyChanged;
        /// <summary>A property change was refused by the device.</summary>
        public event EventHandler<PropertyUpdateEventArgs> PropertyInvalid;
        /// <summary>Live delivery starts.</summary>
        public event EventHandler LiveStart;
        /// <summary>Live delivery stops.</summary>
        public event EventHandler LiveStop;
        /// <summary>Live mode runs, not paused, but no image came for NoImageTimeoutMs.</summary>
        public event EventHandler NoImagesInLiveMode;
        /// <summary>The image path is rebuilt (new video format): images may change size or type.</summary>
        public event EventHandler PipelineChange;
        /// <summary>The rebuilt image path is in use.</summary>
        public event EventHandler PipelineChnaged;

        #endregion events

        #region property

        /// <summary>The open source.</summary>
        public ImageSource Source { get; private set; }

        /// <summary>The name the device was opened with.</summary>
        public string UniqueName { get; private set; }

        /// <summary>The source's own name (camera name or file name).</summary>
        public string Name { get { return Source.ToString(); } }

        /// <summary>Serial number of the source; empty when it has none.</summary>
        public string SerialNumber { get { return Source.SerialNumber; } }

        /// <summary>Colour filter pattern of the delivered data.</summary>
        public BayerFormat BayerFormat { get { return Source.BayerFormat; } }

        /// <summary>Wide dynamic range mode of the source.</summary>
        public bool AutoWDR
        {
            get { return Source.AutoWDR; }
            set { Source.AutoWDR = value; }
        }

        /// <summary>The source's settings.</summary>
        public IEnumerable<Property> Properties { get { return Source.Properties; } }

        /// <summary>False when no source is open, it is disposed or it lost its device.</summary>
        public bool DeviceValid
        {
            get
            {
                try
                {
                    return Source != null && Source.DeviceValid;
                }
                catch (ObjectDisposedException)
                {
                    return false;
                }
            }
        }

        /// <summary>True while the source delivers live images.</summary>
        public bool LiveVideoRunning { get { return Source.LiveVideoRunning; } }

        /// <summary>While true, the source delivers no images.</summary>
        public bool Pause
        {
            get { return Source.LivePause; }
            set { Source.LivePause = value; }
        }

        /// <summary>Same as Name.</summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion property

        #region properties by interface

        /// <summary>The interface of the given property, element and kind, or null.</summary>
        public PropertyInterface FindInterface(PropertyID propertyID, PropertyElementID elementID, PropertyInterfaceID interfaceID)
        {
            return (from p in Properties
                    where p.ID == propertyID
                    from e in p.Elements
                    where e.ID == elementID
                    from i in e.Interfaces
                    where i.ID == interfaceID
                    select i).FirstOrDefault();
        }

        /// <summary>The first interface of type T of the given property and element, or null.</summary>
        public T FindInterface<T>(PropertyID propertyID, PropertyElementID elementID) where T : class
        {
            return (from p in Properties
                    where p.ID == propertyID
                    from e in p.Elements
                    where e.ID == elementID
                    from i in e.Interfaces
                    select i).OfType<T>().FirstOrDefault();
        }

        private ListValueInterface ValueList(PropertyID id)
        {
            return FindInterface<ListValueInterface>(id, PropertyElementID.Value);
        }

        /// <summary>Returns every interface to its default; a failing interface is logged and skipped.</summary>
        public void ResetProperties()
        {
            foreach (var itf in Properties.SelectMany(p => p.Elements).SelectMany(e => e.Interfaces).ToList())
            {
                try
                {
                    itf.Reset();
                }
                catch (Exception e)
                {
                    Util.Log.WriteException(e);
                }
            }
        }

        #endregion properties by interface

        #region video format, frame rate, norm, input, binning

        /// <summary>True when the source has a video format list.</summary>
        public bool VideoformatAvailable { get { return ValueList(PropertyID.VideoFormat) != null; } }

        /// <summary>Current format, "FourCC (WxH)".</summary>
        public string VideoFormat
        {
            get { return ValueList(PropertyID.VideoFormat).Value; }
            set { ValueList(PropertyID.VideoFormat).Value = value; }
        }

        /// <summary>The offered formats, "FourCC (WxH)".</summary>
        public IEnumerable<string> VideoFormats { get { return ValueList(PropertyID.VideoFormat).Values; } }

        /// <summary>The offered formats with their sizes.</summary>
        public IEnumerable<VideoFormat> VideoformatObjects
        {
            get
            {
                var prop = Properties.FirstOrDefault(p => p.ID == PropertyID.VideoFormat) as VideoFormatProperty;
                return prop != null && prop.Formats != null ? prop.Formats : Enumerable.Empty<VideoFormat>();
            }
        }

        /// <summary>The current format with its size; null when the format is not in the list.</summary>
        public VideoFormat VideoFormatCurrrent
        {
            get
            {
                string name = VideoFormat;
                return VideoformatObjects.FirstOrDefault(f => f.Name == name);
            }
        }

        /// <summary>True when the source has a frame rate list.</summary>
        public bool FramerateAvailable { get { return ValueList(PropertyID.Framerate) != null; } }

        /// <summary>Current frame rate as the device lists it.</summary>
        public string Framerate
        {
            get { return ValueList(PropertyID.Framerate).Value; }
            set { ValueList(PropertyID.Framerate).Value = value; }
        }

        /// <summary>The offered frame rates.</summary>
        public IEnumerable<string> Framerates { get { return ValueList(PropertyID.Framerate).Values; } }

        /// <summary>Current frame rate in whole frames per second (at least 1); 0 without a frame rate.</summary>
        public int DeviceFramerate
        {
            get
            {
                if (!FramerateAvailable)
                {
                    return 0;
                }
                float fps = float.Parse(Framerate.Replace(',', '.'), CultureInfo.InvariantCulture);
                return Math.Max(1, (int)Math.Round(fps));
            }
        }

        /// <summary>True when the source has video norms.</summary>
        public bool VideoNormAvailable { get { return ValueList(PropertyID.VideoNorm) != null; } }

        /// <summary>Current video norm.</summary>
        public string VideoNorm
        {
            get { return ValueList(PropertyID.VideoNorm).Value; }
            set { ValueList(PropertyID.VideoNorm).Value = value; }
        }

        /// <summary>The offered video norms.</summary>
        public IEnumerable<string> VideoNorms { get { return ValueList(PropertyID.VideoNorm).Values; } }

        /// <summary>True when the source has input channels.</summary>
        public bool InputChannelAvailable { get { return ValueList(PropertyID.InputChannel) != null; } }

        /// <summary>Current input channel.</summary>
        public string InputChannel
        {
            get { return ValueList(PropertyID.InputChannel).Value; }
            set { ValueList(PropertyID.InputChannel).Value = value; }
        }

        /// <summary>The offered input channels.</summary>
        public IEnumerable<string> InputChannels { get { return ValueList(PropertyID.InputChannel).Values; } }

        /// <summary>True when the source offers more than one binning/skipping mode.</summary>
        public bool BinningAvailable
        {
            get
            {
                var list = ValueList(PropertyID.BinningSkipping);
                return list != null && list.Values.Count() > 1;
            }
        }

        /// <summary>Current binning/skipping mode, for example "Binning 2x".</summary>
        public string Binning
        {
            get { return ValueList(PropertyID.BinningSkipping).Value; }
            set { ValueList(PropertyID.BinningSkipping).Value = value; }
        }

        /// <summary>The offered binning/skipping modes.</summary>
        public IEnumerable<string> BinningModes { get { return ValueList(PropertyID.BinningSkipping).Values; } }

        #endregion video format, frame rate, norm, input, binning

        #region live

        /// <summary>Starts live delivery and watches for missing images.</summary>
        public void Start()
        {
            lock (_frameLock)
            {
                _lastFrameMs = _clock.ElapsedMilliseconds;
                _noImagesReported = false;
                _frameTimes.Clear();
            }
            Source.StartLive();
            if (_watchdog == null)
            {
                _watchdog = new Timer(CheckImages, null, 1000, 1000);
            }
        }

        /// <summary>Stops live delivery.</summary>
        public void Stop()
        {
            StopWatchdog();
            Source.StopLive();
        }

        private void StopWatchdog()
        {
            var t = _watchdog;
            _watchdog = null;
            if (t != null)
            {
                t.Dispose();
            }
        }

        /// <summary>Raises NoImagesInLiveMode once when live runs unpaused without images.</summary>
        private void CheckImages(object state)
        {
            bool report = false;
            try
            {
                if (DeviceValid && LiveVideoRunning && !Pause)
                {
                    lock (_frameLock)
                    {
                        if (!_noImagesReported && _clock.ElapsedMilliseconds - _lastFrameMs > NoImageTimeoutMs)
                        {
                            _noImagesReported = true;
                            report = true;
                        }
                    }
                }
                else
                {
                    lock (_frameLock)
                    {
                        _lastFrameMs = _clock.ElapsedMilliseconds;
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            if (report)
            {
                NoImagesInLiveMode?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion live

        #region snapshots

        /// <summary>
        /// The newest image as an RGB32 bitmap. With waitForNewImage it waits for an image that
        /// arrives after the call (also when none has arrived yet). Throws TimeoutException when none
        /// comes within 5 s, and OperationCanceledException when cancelable and CancelAsyncImageSnap
        /// ends the wait.
        /// </summary>
        public Bitmap SnapImage(bool waitForNewImage, bool cancelable)
        {
            lock (_frameLock)
            {
                _snapCancel = false;
                long start = _frameCount;
                var timer = Stopwatch.StartNew();
                while ((waitForNewImage || _lastImage == null) && _frameCount == start)
                {
                    if (cancelable && _snapCancel)
                    {
                        throw new OperationCanceledException("Image snap cancelled.");
                    }
                    int left = SnapTimeoutMs - (int)timer.ElapsedMilliseconds;
                    if (left <= 0 || !Monitor.Wait(_frameLock, left))
                    {
                        throw new TimeoutException("No image received.");
                    }
                }
                return _lastImage.CreateRGB32Bitmap();
            }
        }

        /// <summary>Ends a SnapImage(…, true) that is waiting for an image.</summary>
        public void CancelAsyncImageSnap()
        {
            lock (_frameLock)
            {
                _snapCancel = true;
                Monitor.PulseAll(_frameLock);
            }
        }

        /// <summary>A copy of the newest image in its own format; null before the first image.</summary>
        public ImageDescriptor ImageActiveBuffer
        {
            get { return CopyLastImage(); }
        }

        /// <summary>A copy of the newest image, for the histogram; null before the first image.</summary>
        public ImageDescriptor HistogramImage
        {
            get { return CopyLastImage(); }
        }

        private ImageDescriptor CopyLastImage()
        {
            lock (_frameLock)
            {
                if (_lastImage == null)
                {
                    return null;
                }
                var copy = ImageDescriptor.Create(_lastImage.Size, _lastImage.Type);
                copy._Fill(_lastImage);
                return copy;
            }
        }

        /// <summary>
        /// Colour of the newest image at pixel (x, y); Color.Empty outside the image, before the
        /// first image, or for a type without a colour reading (16-bit samples give their high byte).
        /// </summary>
        public unsafe Color PickColor(int x, int y)
        {
            lock (_frameLock)
            {
                var img = _lastImage;
                if (img == null || x < 0 || y < 0 || x >= img.Width || y >= img.Height)
                {
                    return Color.Empty;
                }
                using (var data = img.GetImageData(ImageLockMode.ReadOnly))
                {
                    byte* row = data.BytePtr + y * data.Stride;
                    switch (img.Type)
                    {
                        case ImageType.Y800:
                            return Color.FromArgb(row[x], row[x], row[x]);
                        case ImageType.Y16:
                            int g = ((ushort*)row)[x] >> 8;
                            return Color.FromArgb(g, g, g);
                        case ImageType.RGB24:
                            return Color.FromArgb(row[x * 3 + 2], row[x * 3 + 1], row[x * 3]);
                        case ImageType.RGB32:
                            return Color.FromArgb(row[x * 4 + 2], row[x * 4 + 1], row[x * 4]);
                        case ImageType.RGB64:
                            ushort* p = (ushort*)row + x * 4;
                            return Color.FromArgb(p[2] >> 8, p[1] >> 8, p[0] >> 8);
                    }
                }
                return Color.Empty;
            }
        }

        /// <summary>
        /// Gives back a buffer lent by the image path. A buffer holds nothing, so there is nothing
        /// to free.
        /// </summary>
        public void ReleaseBuffer(FilterLibNet.Buffer buffer)
        {
        }

        /// <summary>Measured delivery: images so far and frame rate over the last images.</summary>
        public string PipelineProfilerString
        {
            get
            {
                lock (_frameLock)
                {
                    double fps = 0;
                    if (_frameTimes.Count > 1)
                    {
                        long span = _frameTimes.Last() - _frameTimes.Peek();
                        fps = span > 0 ? (_frameTimes.Count - 1) * 1000.0 / span : 0;
                    }
                    return string.Format(CultureInfo.InvariantCulture, "Images: {0}\nFrame rate: {1:0.0} fps", _frameCount, fps);
                }
            }
        }

        #endregion snapshots

        #region ImageSourceEventContext

        // The model raises its own device-change events around creating the device, so preparing
        // and prepared need no event here.
        void ImageSourceEventContext.OnDevicePrepare()
        {
        }

        void ImageSourceEventContext.OnDevicePrepared()
        {
        }

        void ImageSourceEventContext.OnLiveStart()
        {
            LiveStart?.Invoke(this, EventArgs.Empty);
        }

        void ImageSourceEventContext.OnLiveStarted()
        {
            lock (_frameLock)
            {
                _lastFrameMs = _clock.ElapsedMilliseconds;
            }
        }

        void ImageSourceEventContext.OnLiveStop()
        {
            LiveStop?.Invoke(this, EventArgs.Empty);
        }

        void ImageSourceEventContext.OnImageReady(ImageReadyEventArgs e)
        {
            lock (_frameLock)
            {
                _lastImage = e.Image;
                _frameCount++;
                _lastFrameMs = _clock.ElapsedMilliseconds;
                _noImagesReported = false;
                _frameTimes.Enqueue(_lastFrameMs);
                while (_frameTimes.Count > 30)
                {
                    _frameTimes.Dequeue();
                }
                Monitor.PulseAll(_frameLock);
            }
            ImageReady?.Invoke(this, e);
        }

        void ImageSourceEventContext.OnDeviceLost(DeviceLostEventArgs e)
        {
            StopWatchdog();
            DeviceLost?.Invoke(this, e);
        }

        void ImageSourceEventContext.OnPropertyBeforeChange(PropertyUpdateEventArgs e)
        {
        }

        void ImageSourceEventContext.OnPropertyChanging(PropertyUpdateEventArgs e)
        {
            if (e.PropertyID == PropertyID.VideoFormat)
            {
                PipelineChange?.Invoke(this, EventArgs.Empty);
            }
        }

        void ImageSourceEventContext.OnPropertyChanged(PropertyUpdateEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
            if (e.PropertyID == PropertyID.VideoFormat)
            {
                PipelineChnaged?.Invoke(this, EventArgs.Empty);
            }
        }

        void ImageSourceEventContext.OnPropertyInvalid(PropertyUpdateEventArgs e)
        {
            PropertyInvalid?.Invoke(this, e);
        }

        #endregion ImageSourceEventContext

        #region dispose

        /// <summary>Stops watching, ends a waiting snap and closes the source.</summary>
        public void Dispose()
        {
            StopWatchdog();
            CancelAsyncImageSnap();
            if (Source != null)
            {
                Source.Dispose();
            }
        }

        #endregion dispose
    }
}
