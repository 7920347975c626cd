using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PluginInterface;
using PluginMeasurement;
using RenbeTo.Net;

namespace Tests.Part010
{
    /// <summary>
    /// The real main view behind the licence check, with the measurement plug-in loaded by the
    /// program's PluginManager: the view is built (its serial message box dismissed), the
    /// load steps its Load handler posts are run, and the view is put in the state a successful
    /// device check leaves. Mouse events go through the view's live view handlers, given in data
    /// coordinates. The plug-in's configurations are kept in a temporary folder.
    /// </summary>
    public class MeasurementHost : IDisposable
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        private readonly string _dir;
        private readonly Timer _dialogCloser;

        public MeasurementHost()
        {
            _dir = Path.Combine(Path.GetTempPath(), "Part010-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            // Message boxes and dialogs the view opens (serial message, device selection) are
            // closed as the user would.
            _dialogCloser = new Timer() { Interval = 50 };
            _dialogCloser.Tick += (s, e) =>
            {
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    f.Close();
                }
            };
            _dialogCloser.Start();
            Start();
        }

        public ZalnevikMainView View { get; private set; }

        /// <summary>
        /// The view's controller (internal to the program).
        /// </summary>
        public object ViewController { get; private set; }

        /// <summary>
        /// The plug-in as the view holds it.
        /// </summary>
        public IMeasurementController Controller { get; private set; }

        public MeasurementPlugin Plugin
        {
            get { return (MeasurementPlugin)Controller; }
        }

        private void Start()
        {
            View = new ZalnevikMainView();
            ViewController = typeof(ZalnevikMainView).GetField("_controller", Private).GetValue(View);
            typeof(ZalnevikMainView).GetMethod("ZalnevikBeforeLoad", Private).Invoke(View, null);
            ViewController.GetType().GetMethod("OnFormLoad").Invoke(ViewController, null);
            typeof(ZalnevikMainView).GetMethod("ZalnevikLoad", Private).Invoke(View, null);
            typeof(ZalnevikMainView).GetField("_validDeviceIsConnected", Private).SetValue(View, true);
            Controller = (IMeasurementController)typeof(ZalnevikMainView).GetField("_measurement", Private).GetValue(View);
            ((ScrollZoomWindow.ScrollZoomWindow)View.LiveView).ZoomFactor = 1.0f;
        }

        private void Stop()
        {
            typeof(ZalnevikMainView).GetMethod("MainView_FormClosing", Private).Invoke(View, new object[] { View, new FormClosingEventArgs(CloseReason.UserClosing, false) });
            View.Dispose();
            PluginManager.DestroyInstances();
        }

        /// <summary>
        /// Closes the program and starts it again.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// Runs the view's handler of a live view mouse event.
        /// </summary>
        private void Raise(string handler, MouseEventArgs e)
        {
            typeof(ZalnevikMainView).GetMethod(handler, Private).Invoke(View, new object[] { View.LiveView, e });
        }

        private MouseEventArgs Args(float x, float y, int clicks)
        {
            var w = View.WindowPointFromDataPoint(new PointF(x, y));
            return new MouseEventArgs(MouseButtons.Left, clicks, (int)Math.Round(w.X), (int)Math.Round(w.Y), 0);
        }

        public void Down(float x, float y)
        {
            Raise("scrollZoomWindow1_MouseDown", Args(x, y, 1));
        }

        public void Move(float x, float y)
        {
            Raise("scrollZoomWindow1_Move", Args(x, y, 0));
        }

        public void Up(float x, float y)
        {
            Raise("scrollZoomWindow1_MouseUp", Args(x, y, 1));
        }

        public void Click(float x, float y)
        {
            Down(x, y);
            Up(x, y);
        }

        public void DoubleClick(float x, float y)
        {
            Click(x, y);
            Down(x, y);
            Raise("scrollZoomWindow1_MouseDoubleClick", Args(x, y, 2));
            Up(x, y);
        }

        public void Drag(PointF from, PointF to)
        {
            Down(from.X, from.Y);
            Move((from.X + to.X) / 2, (from.Y + to.Y) / 2);
            Move(to.X, to.Y);
            Up(to.X, to.Y);
        }

        public void Dispose()
        {
            Stop();
            _dialogCloser.Dispose();
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
