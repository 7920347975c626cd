using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RenbeTo.Net;

namespace Tests.Part001
{
    /// <summary>
    /// Runs the real ZalnevikMainView on its own UI thread, for tests of the program and its
    /// parts. Message boxes are answered by a timer on the UI thread (Answer, default OK/Yes)
    /// and their texts kept in Messages. Settings go to a fresh application-data folder per
    /// harness unless one is given.
    ///
    /// StartBehindCheck puts the view in the state a successful licence check leaves: the
    /// form's Load handler is detached and its steps run here with the check left out, the
    /// view's private _validDeviceIsConnected is set (tests only), and the messages shown so
    /// far are cleared.
    /// </summary>
    public sealed class MainViewHarness : IDisposable
    {
        private Thread _thread;
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _done = new ManualResetEventSlim();
        private Exception _startError;
        private readonly List<string> _messages = new List<string>();

        /// <summary>
        /// The view; use Invoke to touch it.
        /// </summary>
        public ZalnevikMainView View { get; private set; }

        /// <summary>
        /// The application-data folder the settings are written to.
        /// </summary>
        public string AppDataDir { get; private set; }

        /// <summary>
        /// Answer to a message box, by its text. Default: Yes for Yes/No boxes, else OK.
        /// </summary>
        public Func<string, DialogResult> Answer { get; set; }

        /// <summary>
        /// Texts of the message boxes shown so far.
        /// </summary>
        public List<string> Messages
        {
            get { lock (_messages) { return _messages.ToList(); } }
        }

        /// <summary>
        /// True once the view's message loop has ended (the form closed).
        /// </summary>
        public bool Closed { get { return _done.IsSet; } }

        private MainViewHarness(string appDataDir)
        {
            AppDataDir = appDataDir ?? Path.Combine(Path.GetTempPath(), "RenbeToTest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AppDataDir);
            // Mono takes ApplicationData from XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppDataDir);
        }

        /// <summary>
        /// Starts the view as a user starts it: the licence check runs.
        /// </summary>
        public static MainViewHarness Start(string appDataDir = null)
        {
            var h = new MainViewHarness(appDataDir);
            h.Run(false, null);
            return h;
        }

        /// <summary>
        /// Starts the view behind the licence check (see the class comment).
        /// </summary>
        /// <param name="appDataDir">Application-data folder; null for a new one</param>
        /// <param name="constructed">Runs on the view's thread right after the view was
        /// constructed, before it is shown</param>
        public static MainViewHarness StartBehindCheck(string appDataDir = null, Action<ZalnevikMainView> constructed = null)
        {
            var h = new MainViewHarness(appDataDir);
            h.Run(true, constructed);
            return h;
        }

        private void Run(bool behindCheck, Action<ZalnevikMainView> constructed)
        {
            _thread = new Thread(() =>
            {
                try
                {
                    var timer = new System.Windows.Forms.Timer() { Interval = 50 };
                    timer.Tick += (s, e) => AnswerMessageBoxes();
                    timer.Start();
                    View = new ZalnevikMainView();
                    constructed?.Invoke(View);
                    if (behindCheck)
                    {
                        View.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), View, "MainView_Load");
                        View.Load += (s, e) => View.BeginInvoke((MethodInvoker)LoadBehindCheck);
                    }
                    else
                    {
                        View.Shown += (s, e) => _ready.Set();
                    }
                    Application.Run(View);
                    timer.Stop();
                }
                catch (Exception ex)
                {
                    _startError = ex;
                }
                finally
                {
                    _ready.Set();
                    _done.Set();
                }
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            if (!_ready.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("The main view did not start.");
            }
            if (_startError != null)
            {
                throw new Exception("The main view failed to start.", _startError);
            }
        }

        /// <summary>
        /// MainView_Load's steps without CheckIfvalidDeviceIsConnected, whose success is
        /// stood in for by setting _validDeviceIsConnected.
        /// </summary>
        private void LoadBehindCheck()
        {
            try
            {
                Call("ZalnevikBeforeLoad");
                // The controller class is internal to the program.
                var controller = GetField<object>("_controller");
                controller.GetType().GetMethod("OnFormLoad").Invoke(controller, null);
                Call("ZalnevikLoad");
                // Here MainView_Load runs the check.
                SetField("_validDeviceIsConnected", true);
                Call("UpdateLiveViewPanelLayout");
                GetField<DevComponents.DotNetBar.RibbonControl>("ribbonControl1").SelectFirstVisibleRibbonTab();
                View.Size = new System.Drawing.Size(View.Size.Width + 1, View.Size.Height);
            }
            catch (Exception ex)
            {
                _startError = ex;
            }
            // The registry message of the constructor is not part of what a test drives.
            lock (_messages)
            {
                _messages.Clear();
            }
            _ready.Set();
        }

        private void AnswerMessageBoxes()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                // A box already answered may still be open until its modal loop ends.
                if (f.GetType().Name != "MessageBoxForm" || !f.Visible || f.DialogResult != DialogResult.None)
                {
                    continue;
                }
                var text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                var buttons = (MessageBoxButtons)f.GetType().GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                lock (_messages)
                {
                    _messages.Add(text);
                }
                f.DialogResult = Answer != null ? Answer(text) : (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.OK);
            }
        }

        /// <summary>
        /// Runs the action on the view's thread.
        /// </summary>
        public void Invoke(Action action)
        {
            View.Invoke((MethodInvoker)(() => action()));
        }

        /// <summary>
        /// Runs the function on the view's thread.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            return (T)View.Invoke(func);
        }

        /// <summary>
        /// A private field of the view (call on the view's thread for controls).
        /// </summary>
        public T GetField<T>(string name)
        {
            return (T)typeof(ZalnevikMainView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View);
        }

        private void SetField(string name, object value)
        {
            typeof(ZalnevikMainView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(View, value);
        }

        /// <summary>
        /// Calls a private parameterless method of the view, or a handler with (sender, EventArgs.Empty).
        /// </summary>
        public void Call(string name)
        {
            var m = typeof(ZalnevikMainView).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
            m.Invoke(View, m.GetParameters().Length == 0 ? new object[0] : new object[] { View, EventArgs.Empty });
        }

        /// <summary>
        /// Waits until the condition holds, polling; false on timeout.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// Waits until the view's message loop has ended.
        /// </summary>
        public bool WaitClosed(int timeoutMs = 20000)
        {
            return _done.Wait(timeoutMs);
        }

        /// <summary>
        /// Closes the view (settings are saved as on a user's close) and waits for its thread.
        /// </summary>
        public void Dispose()
        {
            if (!_done.IsSet)
            {
                try
                {
                    View.BeginInvoke((MethodInvoker)(() => View.Close()));
                }
                catch (Exception)
                {
                }
                _done.Wait(TimeSpan.FromSeconds(30));
            }
        }
    }
}
