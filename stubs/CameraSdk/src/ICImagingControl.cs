// Stand-in for the camera SDK's imaging control (ICImagingControl) and its Device entries. It opens
// one of the simulated cameras, holds its format, frame rate, norm, input and properties, and in
// live mode delivers the camera's test pattern from a timer thread through the sink's frame filters.
using System;
using System.Linq;
using System.Threading;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// A camera the control can open.
    /// </summary>
    public class Device
    {
        internal Device(SimCamera cam)
        {
            Camera = cam;
        }

        internal SimCamera Camera { get; private set; }

        /// <summary>Device name.</summary>
        public string Name { get { return Camera.Name; } }

        /// <summary>The camera's serial number; false when it has none.</summary>
        public bool GetSerialNumber(out string serial)
        {
            serial = Camera.Serial;
            return !string.IsNullOrEmpty(serial);
        }

        /// <summary>
        /// The driver interface of the camera (it answers IKSPropertySet and the camera-info
        /// reader); throws when the camera does not offer T.
        /// </summary>
        public T GetInternalInterface<T>() where T : class
        {
            var itf = Camera as T;
            if (itf == null)
            {
                throw new InvalidCastException("Interface not supported.");
            }
            return itf;
        }

        /// <summary>Same as Name.</summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Opens a camera, sets it up and delivers its frames.
    /// </summary>
    public class ICImagingControl : IDisposable
    {
        #region field

        readonly object _lock = new object();
        SimCamera _cam;
        SimProperties _props;
        VideoFormat _format;
        VideoNorm _norm;
        string _input;
        float _fps;
        Timer _timer;
        volatile bool _live;
        volatile bool _pause;
        long _frameNumber;
        byte[] _camBuf;
        byte[] _sinkBuf;
        readonly byte[] _lutR = new byte[256], _lutG = new byte[256], _lutB = new byte[256];
        volatile bool _lutsDirty = true;

        #endregion field

        /// <summary>A control with no camera open.</summary>
        public ICImagingControl()
        {
            lock (SimulatedCameras.OpenControls)
            {
                SimulatedCameras.OpenControls.Add(this);
            }
        }

        #region events

        /// <summary>Arguments of DeviceLost.</summary>
        public class DeviceLostEventArgs : EventArgs
        {
        }

        /// <summary>The open camera was unplugged.</summary>
        public event EventHandler<DeviceLostEventArgs> DeviceLost;

        /// <summary>A camera was plugged in or unplugged.</summary>
        public event EventHandler DeviceListChanged;

        /// <summary>Thread for frame events (kept for callers; frames always come on the delivery thread).</summary>
        public EventExecutionMode ImageAvailableExecutionMode { get; set; }

        /// <summary>Thread for DeviceLost (kept for callers; it is raised on the unplugging thread).</summary>
        public EventExecutionMode DeviceLostExecutionMode { get; set; }

        internal void OnDeviceListChanged(SimCamera changed)
        {
            if (_cam == changed && !changed.Connected)
            {
                StopTimer();
                _live = false;
                _cam = null;
                DeviceLost?.Invoke(this, new DeviceLostEventArgs());
            }
            DeviceListChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnPropertyWritten()
        {
            _lutsDirty = true;
        }

        #endregion events

        #region device

        /// <summary>Connected cameras.</summary>
        public Device[] Devices
        {
            get { return SimulatedCameras.All.Where(c => c.Connected).Select(c => new Device(c)).ToArray(); }
        }

        /// <summary>
        /// Name of the open camera ("" when none). Setting a name opens that camera at its first
        /// format, rate, norm and input, with power-up property values; "" closes it.
        /// </summary>
        public string Device
        {
            get { return _cam != null ? _cam.Name : string.Empty; }
            set
            {
                LiveStop();
                _cam = null;
                _props = null;
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                var cam = SimulatedCameras.All.FirstOrDefault(c => c.Connected && c.Name == value);
                if (cam == null)
                {
                    throw new ArgumentException("Device not found: " + value);
                }
                _norm = cam.Norms.FirstOrDefault();
                _input = cam.Inputs.FirstOrDefault();
                _fps = cam.FrameRates.Max();
                _props = cam.CreateProperties(this);
                _lutsDirty = true;
                _cam = cam;
                var desc = cam.DescsFor(_norm)[0];
                _format = desc.CreateVideoFormat(desc.MaxSize);
            }
        }

        /// <summary>True while a connected camera is open.</summary>
        public bool DeviceValid { get { return _cam != null && _cam.Connected; } }

        /// <summary>The open camera, null when none.</summary>
        public Device DeviceCurrent { get { return _cam != null ? new Device(_cam) : null; } }

        SimCamera Cam
        {
            get
            {
                if (_cam == null)
                {
                    throw new InvalidOperationException("No device open.");
                }
                return _cam;
            }
        }

        #endregion device

        #region formats

        /// <summary>Format descriptions of the open camera (under the current norm).</summary>
        public VideoFormatDesc[] VideoFormatDescs { get { return Cam.DescsFor(_norm); } }

        /// <summary>Every format: each description at each of its sizes.</summary>
        public VideoFormat[] VideoFormats
        {
            get { return VideoFormatDescs.SelectMany(d => d.Sizes.Select(d.CreateVideoFormat)).ToArray(); }
        }

        /// <summary>Current format; a format of another camera throws.</summary>
        public VideoFormat VideoFormat
        {
            get { return _format; }
            set
            {
                if (!VideoFormatDescs.Any(d => d.Subtype == value.Desc.Subtype && d.BinningFactorHorizontal == value.BinningFactorHorizontal
                                              && d.IsValidSize(value.FrameType.Size)))
                {
                    throw new ArgumentException("Video format not supported: " + value);
                }
                lock (_lock)
                {
                    _format = value;
                }
            }
        }

        /// <summary>Same as VideoFormat.</summary>
        public VideoFormat VideoFormatCurrent { get { return _format; } }

        /// <summary>True when the camera has video norms.</summary>
        public bool VideoNormAvailable { get { return Cam.Norms.Length > 0; } }

        /// <summary>The camera's norms.</summary>
        public VideoNorm[] VideoNorms { get { return Cam.Norms; } }

        /// <summary>Current norm name; a new norm sets the first format at the norm's size.</summary>
        public string VideoNorm
        {
            get { return _norm != null ? _norm.Name : string.Empty; }
            set
            {
                var norm = Cam.Norms.FirstOrDefault(n => n.Name == value);
                if (norm == null)
                {
                    throw new ArgumentException("Video norm not supported: " + value);
                }
                lock (_lock)
                {
                    _norm = norm;
                    var desc = Cam.DescsFor(norm).First(d => d.Subtype == _format.Desc.Subtype);
                    _format = desc.CreateVideoFormat(desc.MaxSize);
                }
            }
        }

        /// <summary>True when the camera has input channels.</summary>
        public bool InputChannelAvailable { get { return Cam.Inputs.Length > 0; } }

        /// <summary>The camera's inputs.</summary>
        public string[] InputChannels { get { return Cam.Inputs; } }

        /// <summary>Current input.</summary>
        public string InputChannel
        {
            get { return _input; }
            set
            {
                if (!Cam.Inputs.Contains(value))
                {
                    throw new ArgumentException("Input channel not supported: " + value);
                }
                _input = value;
            }
        }

        /// <summary>True when the camera's frame rate can be set.</summary>
        public bool DeviceFrameRateAvailable { get { return Cam.FrameRates.Length > 0; } }

        /// <summary>Frame rates of the camera.</summary>
        public float[] DeviceFrameRates { get { return Cam.FrameRates; } }

        /// <summary>Current frame rate; takes effect at the next live start.</summary>
        public float DeviceFrameRate
        {
            get { return _fps; }
            set
            {
                if (!Cam.FrameRates.Contains(value))
                {
                    throw new ArgumentException("Frame rate not supported: " + value);
                }
                _fps = value;
            }
        }

        /// <summary>The camera's property items.</summary>
        public VCDPropertyItems VCDPropertyItems
        {
            get
            {
                var p = _props;
                if (p == null)
                {
                    throw new InvalidOperationException("No device open.");
                }
                return p.Items;
            }
        }

        #endregion formats

        #region live

        /// <summary>Where overlays are drawn (the simulation draws none).</summary>
        public PathPositions OverlayBitmapPosition { get; set; }

        /// <summary>Whether the control would show the video itself (it has no window here).</summary>
        public bool LiveDisplay { get; set; }

        /// <summary>Sink that receives the frames.</summary>
        public FrameHandlerSink Sink { get; set; }

        /// <summary>Wraps a frame filter for a sink's FrameFilters.</summary>
        public FrameFilter FrameFilterCreate(FrameFilterImpl impl)
        {
            return new FrameFilter(impl);
        }

        /// <summary>True between LiveStart and LiveStop.</summary>
        public bool LiveVideoRunning { get { return _live; } }

        /// <summary>While true, frames are not delivered.</summary>
        public bool LivePause
        {
            get { return _pause; }
            set { _pause = value; }
        }

        /// <summary>Starts delivering frames at the current frame rate.</summary>
        public void LiveStart()
        {
            if (!DeviceValid)
            {
                throw new InvalidOperationException("No device open.");
            }
            if (_live)
            {
                return;
            }
            _frameNumber = 0;
            _live = true;
            int period = Math.Max(1, (int)Math.Round(1000.0 / _fps));
            _timer = new Timer(DeliverFrame, null, period, period);
        }

        /// <summary>Stops delivering frames; returns after a frame in delivery has finished.</summary>
        public void LiveStop()
        {
            _live = false;
            StopTimer();
        }

        void StopTimer()
        {
            var t = _timer;
            _timer = null;
            if (t != null)
            {
                t.Dispose();
                // A delivery that had already started finishes before LiveStop returns.
                lock (_lock)
                {
                }
            }
        }

        /// <summary>
        /// Timer callback: draws the next frame in the camera format, converts it to the sink's
        /// format and hands it to each frame filter. A tick that finds the previous frame still in
        /// delivery is dropped.
        /// </summary>
        void DeliverFrame(object state)
        {
            if (!Monitor.TryEnter(_lock))
            {
                return;
            }
            try
            {
                var sink = Sink;
                var cam = _cam;
                var props = _props;
                if (!_live || _pause || cam == null || props == null || sink == null)
                {
                    return;
                }
                var fmt = _format;
                int w = fmt.Width, h = fmt.Height;
                Guid camType = fmt.FrameType.Subtype;
                Guid sinkType = sink.FrameType.Subtype;
                if (_lutsDirty)
                {
                    _lutsDirty = false;
                    props.BuildLuts(_lutR, _lutG, _lutB);
                }
                int camStride = w * PatternRenderer.BytesPerPixel(camType);
                if (_camBuf == null || _camBuf.Length != camStride * h)
                {
                    _camBuf = new byte[camStride * h];
                }
                PatternRenderer.Draw(camType, w, h, _camBuf, camStride, _frameNumber, _lutR, _lutG, _lutB);
                byte[] outBuf = _camBuf;
                int outStride = camStride;
                if (sinkType != camType)
                {
                    outStride = w * PatternRenderer.BytesPerPixel(sinkType);
                    if (_sinkBuf == null || _sinkBuf.Length != outStride * h)
                    {
                        _sinkBuf = new byte[outStride * h];
                    }
                    PatternRenderer.Convert(camType, _camBuf, camStride, sinkType, _sinkBuf, outStride, w, h);
                    outBuf = _sinkBuf;
                }
                var frame = new Frame(new FrameType(sinkType, new System.Drawing.Size(w, h)), w, h, outStride, outBuf, _frameNumber++);
                foreach (var f in sink.FrameFilters.ToArray())
                {
                    f.Impl.OnFrame(frame);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("CameraSdk stand-in: frame delivery failed: " + e);
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        #endregion live

        /// <summary>Stops live video and closes the camera.</summary>
        public void Dispose()
        {
            LiveStop();
            _cam = null;
            _props = null;
            lock (SimulatedCameras.OpenControls)
            {
                SimulatedCameras.OpenControls.Remove(this);
            }
        }
    }
}
