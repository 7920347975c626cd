using ImageSource;
using System;
using System.IO;
using System.Threading;
using Util;

namespace RenbeTo.Net
{
    public class ImageSequenceSnapEventArgs : EventArgs
    {
        public string Filename { get; set; }
    }


    public class ImageSequenceProces
    {
        private VideoCaptureDevice _device;
        private SequenceSettings _settings;
        private Timer _timer;
        private Timer _endTimer;

        private volatile int _frameCount;
        private long _timeToNextImageTimer;
        private volatile bool _isRunning = false;
        private volatile bool timeoutCancel = false;
        private ManualResetEventSlim _snapEvent = new ManualResetEventSlim();
        private volatile bool snapRunning = false;

        public int FrameCount { get { return _frameCount; } }
        public long StartTime { get; private set; }

        public event EventHandler<ImageSequenceSnapEventArgs> ImageSnaped;
        public event EventHandler Stopped;

        protected void OnImageSnaped(string filename)
        {
            if (this.ImageSnaped != null)
            {
                ImageSnaped(this, new ImageSequenceSnapEventArgs() { Filename = filename});
            }
        }

        /// <summary>
        /// Initialize the image sequence capture.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="device"></param>
        public void Init(SequenceSettings settings, VideoCaptureDevice device)
        {
            _device = device;
            _settings = settings;
        }

        /// <summary>
        /// Intervall in milliseconds.
        /// </summary>
        public long SnapMillisecs
        {
            get { return MinutesToMillisecs(_settings.IntervallMinutes) + SecondsToMillisecs(_settings.IntervallSeconds); }
        }

        /// <summary>
        /// Current sequence settings. These can be altered during runtime.
        /// </summary>
        public SequenceSettings Settings { get { return _settings; } }

        /// <summary>
        /// Single image snap. Snap one image, 
        /// count the image,
        /// and if the capture is not stopped, update the time to the next image capture.
        /// </summary>
        public void Snap()
        {
            snapRunning = true;
            OnImageSnaped(Filename);
            snapRunning = false;
            _frameCount++;
            _timeToNextImageTimer = Millisecs;

            // Only a run started with Start ends here on reaching the frame limit; Snap called
            // while idle just counts. The limit is matched with ==, so lowering EndAfterFrames
            // below the current count at runtime means the limit is never hit.
            if (_isRunning  && _settings.EndAfterFramesEnabled && _settings.EndAfterFrames == _frameCount)
            {
                timeoutCancel = true;
                _snapEvent.Set();
            }
        }

        public int TimeToNextImage
        {
            get
            {
                if (!_isRunning)
                    return 0;

                // Time left is the interval minus the time since the last snap. Example: a 10000
                // ms interval with the last snap 3500 ms ago gives 6500. It can go negative if a
                // snap is late.
                return (int)(SnapMillisecs - (Millisecs - _timeToNextImageTimer));            }
        }

        /// <summary>
        /// Return the current running state.
        /// </summary>
        public bool IsRunning { get { return _isRunning; } }

        /// <summary>
        /// Starts the sequence process.
        /// </summary>
        /// <param name="resetFrameCount">Reset the framecount?</param>
        public void Start(bool resetFrameCount = true)
        {
            if (!_isRunning)
            {
                if (resetFrameCount)
                    _frameCount = 0;

                _snapEvent.Reset();
                _timeToNextImageTimer = Millisecs;

                _isRunning = true;
                timeoutCancel = false;

                // Create a timer that elapses, when the capture should be terminated.
                // This timer elapses at most once.
                if (_settings.EndAfterIntervallEnabled)
                {
                    // This timer fires only once: the period of -1 disables repeating. It cancels
                    // a snap in progress, then wakes the snap thread so that it leaves its loop
                    // without taking another image.
                    _endTimer = new Timer((o) =>
                    {
                        if (snapRunning)
                        {
                            snapRunning = false;
                            _device.CancelAsyncImageSnap();
                        }
                        timeoutCancel = true;
                        _snapEvent.Set();
                    });

                    _endTimer.Change(Runtime, -1);
                }

                // Create a timer that ticks at an interval, that the snap should be performed.
                _timer = new Timer((o) =>
                {
                    _snapEvent.Set();
                    // The timer is re-armed only after each tick, so a changed interval takes
                    // effect from the next shot. Ticks never overlap. The timer is the state o, as
                    // Stop may null the field meanwhile; a timer Stop has disposed stays unarmed.
                    try
                    {
                        ((Timer)o).Change(SnapMillisecs, -1);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                });

                // With a zero interval the timer is never armed. SnapThread then skips waiting and
                // snaps in a tight loop.
                if (SnapMillisecs > 0)
                {
                    // setup the initial tick of the timer.
                    _timer.Change(SnapMillisecs, -1);
                }

                StartTime = Millisecs;

                // The first image is taken at once on the calling thread. It also resets the time
                // to the next image.
                Snap();

                // And the snap thread, itself, started only now so that it never snaps together
                // with the first image.
                new Thread(SnapThread) { Name = "SnapThread" }.Start();
            }
        }

        ///
        /// This thread class makes the snaps. It waits on a manual reset snap event.
        private void SnapThread()
        {
            try
            {
                while (_isRunning)
                {
                    // Don't wait for the snap event if no intervall is configured.
                    if (SnapMillisecs > 0)
                    {
                        // The event is manual reset, so it is cleared straight after waking. Ticks
                        // that arrive while a snap is running are merged into one.
                        _snapEvent.Wait();
                        _snapEvent.Reset();
                    }

                    // After a timeout, no further image is taken. The loop only checks the stop
                    // conditions and ends.
                    if (!timeoutCancel)
                        Snap();

                    if (timeoutCancel || (_settings.EndAfterFramesEnabled && _settings.EndAfterFrames == _frameCount))
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is logged; we fall out and dispose the acquisition stuff.
                Log.WriteException(ex);
            }
            finally
            {
                // Whatever way the loop ends, Stop runs, so the timers are disposed and Stopped is
                // raised.
                Stop();
            }
        }

        /// <summary>
        /// Stops processing.
        /// </summary>
        public void Stop()
        {
            try
            {
                // This is cleared first so that the loops and the TimeToNextImage getter see the
                // stopped state before the timers go away. A snap thread waiting for the next tick
                // is woken, as by the end timer, and leaves its loop without another image.
                _isRunning = false;
                timeoutCancel = true;
                _snapEvent.Set();
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                if (_endTimer != null)
                {
                    _endTimer.Dispose();
                    _endTimer = null;
                }
                if (snapRunning)
                {
                    snapRunning = false;
                    _device.CancelAsyncImageSnap();
                }
            }
            catch { }
            finally
            {
                // Stopped is raised even if disposing fails. It is raised for every call,
                // including calls made while already stopped.
                if (Stopped != null)
                    Stopped(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the next filename.
        /// </summary>
        public string Filename
        {
            get
            {
                string filename = _settings.FilenamePrefix;

                // add all attributes
                foreach (SequenceSettingsAttribute attr in _settings.Attributes)
                {
                    if (attr.Enabled)
                        filename += "_" + attr.Update(_frameCount.ToString());
                }

                return Path.Combine(_settings.TargetDir, filename + ImageUtil.ExtensionFromImageFormat(_settings.ImageFormat));
            }
        }

        /// <summary>
        /// Current millisecons. This function should return the same
        /// value in a finer granularity than milliseconds from a less
        /// exact timesource. The returned values needs to be spaced apart
        /// for more than 1ms as Threading.Timer and DateTime uses at maximum
        /// this timeresolution.
        /// </summary>
        public long Millisecs
        {
            // One tick is 100 ns, so dividing by 10000 gives milliseconds. This uses local time,
            // so a clock change shifts the timings.
            get { return DateTime.Now.Ticks/ 10000; }
        }

        private long Runtime
        {
            get { return MinutesToMillisecs(_settings.EndAfterMinutes) + SecondsToMillisecs(_settings.EndAfterSeconds); }
        }

        private long MinutesToMillisecs(int minutes)
        {
            // The 60L and 1000L keep the arithmetic in long. Example: 2 minutes gives 120000.
            return minutes  * 60L * 1000L;
        }

        private long SecondsToMillisecs(int seconds)
        {
            return seconds * 1000L;
        }

    }
}
