using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace ScrollZoomWindow
{
    /// <summary>
    /// A worker thread that raises OnRender once per wake-up. Update calls made before the thread
    /// wakes collapse into a single render.
    /// </summary>
    class RenderThread
    {
        private Thread _thread;
        private volatile bool _isRunning = false;
        private ManualResetEventSlim _waitHandle = new ManualResetEventSlim();
        private Stopwatch sw = new Stopwatch();

        public event EventHandler OnRender;
        public event EventHandler OnClose;

        public void Update()
        {
            _waitHandle.Set();
        }
        private CancellationTokenSource _cancel;
        public void Start()
        {
            // Return if Start isn't first called
            if (_thread != null)
                return;

            // Set running flag
            _isRunning = true;

            // Setup WaitHandle
            _waitHandle.Reset();

            // Start Thread
            _cancel = new CancellationTokenSource();
            _thread = new Thread(new ThreadStart(ThreadFunc));
            _thread.Name = "RenderThread";
            _thread.Start();
        }

        public static long Millisecs
        {
            // This is based on the local wall clock, so it jumps whenever the system time changes.
            get { return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; }
        }
        private void ThreadFunc()
        {
            try
            {
                long passedTime = Millisecs;

                while (_isRunning)
                {
                    // Wait for next rendering
                    _waitHandle.Wait(_cancel.Token);
                    // The event is reset before rendering, so an Update that arrives during
                    // OnRender triggers one more render.
                    _waitHandle.Reset();

                    if (OnRender != null)
                        OnRender.Invoke(this, null);
                }
            }
            catch (OperationCanceledException) { }       // It's OK
            catch (Exception e)
            {
                // A render handler's exception ends the thread, which then no longer runs.
                _isRunning = false;
                Util.Log.WriteException(e);
            }
        }

        protected void _OnClose()
        {
            if (OnClose != null)
                OnClose.Invoke(this, null);
        }

        public void Stop()
        {
            // ignore if it isn't started
            if (_thread == null)
                return;

            try
            {
                // Reset running flag, then end rendering thread
                _isRunning = false;
                // Cancelling ends the wait without a render; a render under way ends the loop
                // when it returns and the loop sees the cleared flag.
                _cancel.Cancel();

                // Wait thread ends
                _thread.Join();
                // Clearing the thread lets Start create a new one later.
                _thread = null;
            }
            catch { }
        }

        public bool IsRunning { get { return _isRunning; } }
    }
}
