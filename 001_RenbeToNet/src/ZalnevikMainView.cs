/*
 * Main window of a microscope measurement application. It hosts the live view (a ScrollZoomWindow
 * placed in panel1), a magnifier picture box, status-bar labels, a ribbon of view, filter and
 * device commands, and side panels for configuration, test load and magnification. Most commands
 * are forwarded to MainViewController (_controller) or MainViewUtil (_util), and the controller
 * drives the window back through IMainView. The constructor reads the registry serial and builds
 * the model, the live view, the controller and the util, in that order. Load then posts a callback
 * that runs ZalnevikBeforeLoad, the controller's OnFormLoad, ZalnevikLoad and the device check.
 * Frames enter through UpdateImage, pass the installed filters, are converted to RGB32 and drawn,
 * and a copy is posted to the UI thread for the magnifier.
 */
using System;
using System.Windows.Forms;
namespace RenbeTo.Net
{
    using System.Collections.Generic;
    using System.Linq;
    using DrawingColor = System.Drawing.Color;
    using System.Drawing;
    using ImageSource;
    using GraphicsGui;
    using BRARERIX.Image;
    using BRARERIX.Helper;
    using System.IO;

    public partial class ZalnevikMainView : DevComponents.DotNetBar.RibbonForm, IMainView
    {
        /// <summary>
        /// Opens the dialogs, draws the snap animation and converts between zoom factors and slider
        /// positions. It is created in the constructor right after _controller, and stays null in
        /// design mode.
        /// </summary>
        MainViewUtil _util;
        RibbonMenuUtil _menuUtil;
        MainViewController _controller;
        /// <summary>
        /// Device name last passed to UpdateDevice. An empty string means no device and disables
        /// the view commands. UpdateDeviceList compares each menu entry against it to pre-check the
        /// current device.
        /// </summary>
        string _selectedDevice = string.Empty;
        List<string> _deviceList;
        /// <summary>
        /// Flips on every click of the 100% button, so the clicks alternate between the two zoom
        /// factors set in cmdFixZoom_Click.
        /// </summary>
        bool _zoomIsFixed = false;
        /// <summary>
        /// Serializes UpdateOverlayParams, so the overlay text is built, and the profiler reset, by
        /// one caller at a time.
        /// </summary>
        object updateLock = new object();
        /// <summary>
        /// Debug overlay switch, written by the filter tab's checkbox and by DebugOverlayEnabled.
        /// It is read on the frame path by UpdateImage and UpdateOverlayParams, which is why it is
        /// volatile.
        /// </summary>
        volatile bool _denbugOverlayEnabled;
        /// <summary>
        /// Created in code by InitScrollZoomWindow rather than by the designer, so it is null in
        /// design mode and every member that touches it assumes runtime.
        /// </summary>
        ScrollZoomWindow.ScrollZoomWindow scrollZoomWindow1;
        /// <summary>
        /// The overlay label and its panel are created once, lazily, by CreateOverlayTextPanel on
        /// the first overlay update that runs with the overlay enabled.
        /// </summary>
        GraphicsGui.MyLabel _overlay;
        MyPanel _overlayPanel;
        MainViewModel model;
        /// <summary>
        /// Window state seen at the last SizeChanged. MainView_SizeChanged compares against it to
        /// detect maximize, minimize and restore transitions.
        /// </summary>
        FormWindowState LastWindowState;
        /// <summary>
        /// Gate for UpdateImage, ShowDeviceDialog and SelectDevice. It stays false, so frames and
        /// device dialogs are ignored, until CheckIfvalidDeviceIsConnected runs in the Load
        /// callback.
        /// </summary>
        volatile bool _validDeviceIsConnected;
        /// <summary>
        /// Measurement plugin, assigned by the preload hook registered in ZalnevikBeforeLoad. It is
        /// null until that plugin loads, and ZalnevikLoad closes the form if it is still null.
        /// </summary>
        PluginInterface.IMeasurementController _measurement;
        /// <summary>
        /// Set first thing in FormClosing, so the DeviceChanged and ConfigurationChanged handlers
        /// stop editing and saving the configuration map during shutdown.
        /// </summary>
        volatile bool closing;
        /// <summary>
        /// Back buffer of the magnifier and the image shown by pictureBox1. RenderZoomPanel
        /// reallocates it only when the picture box size changes and locks it while drawing.
        /// </summary>
        Bitmap _zoomImage;
        public bool DebugOverlayEnabled { get { return _denbugOverlayEnabled; } set { _denbugOverlayEnabled = value; } }
        /// <summary>
        /// Snapshot of the live view's zoom, angle, flips and origin, rebuilt by
        /// OnTransformChanged. Mouse-move mapping reads Angle and the flips from it.
        /// </summary>
        public Transform Transform { get; set; }
        /// <summary>
        /// Pushes a stored orientation (angle in degrees plus both flips) into the live view. The
        /// constructor calls it with the model's saved ImageTransform.
        /// </summary>
        public void SetLiveViewTransform(int angle, bool vflip, bool hflip)
        {
            scrollZoomWindow1.Angle = angle;
            scrollZoomWindow1.VFlip = vflip;
            scrollZoomWindow1.HFlip = hflip;
        }
        /// <summary>
        /// Decode SerialNumber in Registry
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string DecodeSerial(string text)
        {
            // Reads the first 16 characters as eight two-digit decimal numbers and appends each
            // transformed number as decimal text. Input shorter than 16 characters, or a pair that
            // is not digits, throws; CheckSerial catches and logs that.
            string Sn = string.Empty;
            for (int i = 0; i < 16; i = i + 2)
            {
                int a = Convert.ToInt32(text.Substring(i, 2));
                // In C#, / binds tighter than ^, and ^ on ints is XOR, so this computes ((a - 10)
                // / 2) XOR 13 with integer division. Example: "30" gives (30 - 10) / 2 = 10, and
                // 10 ^ 13 = 7, so "7" is appended.
                a = (a - 10) / 2 ^ 13;
                Sn = Sn + a.ToString();
            }
            return Sn;
        }
        public void UpdatePropertyDialog(global::ImageSource.PropertyInterface itf)
        {
            _util.UpdatePropertyDialog(itf);
        }
        /// <summary>
        /// Opens HKEY_CURRENT_USER in the registry view that matches the OS bitness, reads the
        /// SerialNumber value under a fixed two-level subkey path, and stores its decoded form in
        /// VideoCaptureDevice.DongledDeviceSerial for CheckIfvalidDeviceIsConnected. The
        /// constructor continues either way.
        /// </summary>
        private void CheckSerial()
        {
            bool success = false;
            try
            {
                Microsoft.Win32.RegistryKey key;
                if (Environment.Is64BitOperatingSystem)
                {
                    key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
                }
                else
                {
                    key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);
                }
                // OpenSubKey returns null for a missing key and GetValue returns null for a
                // missing value, so any missing piece surfaces here as a NullReferenceException,
                // which the catch below handles.
                string serial = key.OpenSubKey("Software\\The Imaging Source Europe GmbH", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree).OpenSubKey("Microskopie Measure", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree).GetValue("SerialNumber").ToString();
                VideoCaptureDevice.DongledDeviceSerial = DecodeSerial(serial);
            }
            catch (Exception ex)
            {
                Util.Log.WriteException(ex);
                // Despite its name, this flag is set only on the failure path, so the finally
                // block shows the reinstall message only when reading or decoding failed.
                success = true;
            }
            finally
            {
                if(success)
                {
                    MessageBox.Show("Failed to read device serial from registry. Please reinstall the application.");
                }
            }
        }
        /// <summary>
        /// The check passes when any device in the controller model's DeviceList reports a serial
        /// equal to the decoded registry serial. If it fails, the message shows the expected serial
        /// and the form closes.
        /// </summary>
        private void CheckIfvalidDeviceIsConnected()
        {
            _validDeviceIsConnected = true;
            bool success = false;
            try
            {
                // An exception while listing devices or querying serials is swallowed by the empty
                // catch and counts as no match.
                if (_controller.Model.DeviceList.Any(device => VideoCaptureDevice.GetDeviceSerialNumber(device) == VideoCaptureDevice.DongledDeviceSerial))
                {
                    success = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (!success)
                {
                    MessageBox.Show(string.Format(Localization.String_SerialError, VideoCaptureDevice.DongledDeviceSerial));
                    Close();
                }
                else
                {
                    _validDeviceIsConnected = true;
                }
            }
        }
        /// <summary>
        /// Time of the last render-thread profile dump in MainViewUtil.Millisecs units.
        /// OverlayUpdate uses it to dump at most once per 1000 of those units.
        /// </summary>
        long renderThreadProfileTimer = MainViewUtil.Millisecs;
        /// <summary>
        /// Last render-thread profile dump, appended by UpdateOverlayParams below the frame-path
        /// overlay lines.
        /// </summary>
        string renderThreadProfileText = string.Empty;

        /// <summary>
        /// One entry of cameraMicroscopeDict in XML form: id holds a measurement configuration name
        /// and value the device UniqueName (see AddNewConfiguration). Both are written as XML
        /// attributes, because XmlSerializer cannot write a Dictionary directly.
        /// </summary>
        public class MicroscopeDictItem
        {
            [System.Xml.Serialization.XmlAttribute]
            public string id;
            [System.Xml.Serialization.XmlAttribute]
            public string value;
        }
        /// <summary>
        /// Root object of cameraMicroscopeDict.xml in the model's ProgramPath. It holds the
        /// configuration-to-device pairs plus the configuration that was selected when the file was
        /// saved.
        /// </summary>
        public class MicroscopeDeviceConfig
        {
            public MicroscopeDictItem[] Dict { get; set; }
            public string SelectedConfig { get; set; }
        }

        /// <summary>
        /// Maps a measurement configuration name to the UniqueName of the camera used with it.
        /// Dictionary.Add throws on a key that already exists, so callers check ContainsKey first.
        /// </summary>
        Dictionary<string, string> cameraMicroscopeDict = new Dictionary<string, string>();

        public ZalnevikMainView()
        {
            InitializeComponent();

            // Runs before any other setup. A failed read only shows a message; the device check at
            // load is what closes the window.
            CheckSerial();

            // Built on the ribbon so that the AddMenu* and Get* members can later find tabs,
            // groups and controls by name.
            _menuUtil = new RibbonMenuUtil(ribbonControl1);
            this.AutoScaleMode = AutoScaleMode.Font;
            ribbonControl1.AutoSize = false;
            ribbonControl1.AutoScaleMode = AutoScaleMode.None;
            // Replaces the designer's button images with images loaded through
            // MainViewUtil.TryGetImage.
            FixRibbonIcons();
            Icon = Properties.Resources.icon;
            model = null;
            if (!DesignMode)
            {
                model = new MainViewModel();
            }
            if (!DesignMode)
            {
                try
                {
                    ZalnevikApplicationColors colors = new ZalnevikApplicationColors();
                    // The color settings tint the Metro style, the form's color table and every
                    // status-bar label. Any exception here is swallowed, which leaves the
                    // designer's white and blue Metro colors in place.
                    if (colors != null)
                    {
                        styleManager1.MetroColorParameters = new DevComponents.DotNetBar.Metro.ColorTables.MetroColorGeneratorParameters(colors.CanvasColor, colors.BaseColor);
                        colors.UpdateColorTable(this);
                        lblDevice.ForeColor = colors.StatusBarLabelColor;
                        lblVideoformat.ForeColor = colors.StatusBarLabelColor;
                        lblFramerate.ForeColor = colors.StatusBarLabelColor;
                        lblPosition.ForeColor = colors.StatusBarLabelColor;
                        lblColor.ForeColor = colors.StatusBarLabelColor;
                        zoomSlider.TextColor = colors.StatusBarLabelColor;
                    }
                }
                catch
                {
                }
                // Must come before the controller exists: the OnTransformChanged call at the end
                // of InitScrollZoomWindow then only sets Transform, because _controller is still
                // null.
                InitScrollZoomWindow();
                _controller = new MainViewController(this, model);
                // Created after _controller because MainViewUtil takes the controller.
                _util = new MainViewUtil(this, _controller);
                // The saved rotate and flip go to the live view at once: from here on the live
                // view's layout events store its transform in the model, before OnFormLoad applies it.
                SetLiveViewTransform(model.ImageTransform.Angle, model.ImageTransform.VFlip, model.ImageTransform.HFlip);
                LastWindowState = this.WindowState;
                // Only "en-US" and "de-DE" check a menu entry; any other stored language leaves
                // both entries unchecked.
                if (model.SelectedLanguage == "en-US")
                {
                    cmdLangEnglisch.Checked = true;
                }
                else if (model.SelectedLanguage == "de-DE")
                {
                    cmdLangGerman.Checked = true;
                }
                Text = @"Mikroskopie Measure";
            }
        }

        /// <summary>
        /// Any exception from the controller is ignored, including the one raised when _controller
        /// is still null because the event fires before the constructor has created it.
        /// </summary>
        private void MainView_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                _controller.OnLocationChanged();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Keeps the right pane of the splitter at least Size.Width - (ClientSize.Height - 200 -
        /// ribbon height) wide. Example: width 942, client height 728, ribbon 174 gives 728 - 200 -
        /// 174 = 354 and a minimum of 942 - 354 = 588 px. The 1 px widening on restore raises
        /// SizeChanged again; the state then already matches LastWindowState, so that nested call
        /// takes the else branch and does not loop.
        /// </summary>
        private void MainView_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                _controller.OnSizeChanged();
                if (WindowState != LastWindowState)
                {
                    LastWindowState = WindowState;
                    if (WindowState == FormWindowState.Normal)
                    {
                        // force the form to redraw in normal mode
                        panel0.Panel2MinSize = (Size.Width - (ClientSize.Height - 200 - ribbonControl1.Height));
                        Size = new Size(Size.Width + 1, Size.Height);
                    }
                }
                else
                {
                    panel0.Panel2MinSize = (Size.Width - (ClientSize.Height - 200 - ribbonControl1.Height));
                }
            }
            catch { }
        }

        /// <summary>
        /// Each image is looked up by resource name through MainViewUtil.TryGetImage and assigned
        /// to its ribbon button, replacing the designer image.
        /// </summary>
        private void FixRibbonIcons()
        {
            cmdDevice.Image = MainViewUtil.TryGetImage(this, "device");
            cmdZoomIn.Image = MainViewUtil.TryGetImage(this, "ZoomIn3");
            cmdZoomOut.Image = MainViewUtil.TryGetImage(this, "ZoomOut2");
            cmdFixZoom.Image = MainViewUtil.TryGetImage(this, "Zoom100_3");
            cmdVFlip.Image = MainViewUtil.TryGetImage(this, "vflip2");
            cmdHFlip.Image = MainViewUtil.TryGetImage(this, "hflip3");
            cmdRotateLeft.Image = MainViewUtil.TryGetImage(this, "rotate_ccw2");
            cmdRotateRight.Image = MainViewUtil.TryGetImage(this, "rotate_cw2");
            cmdShowHistogram.Image = MainViewUtil.TryGetImage(this, "histogram");
        }

        void MainView_Load(object sender, EventArgs e)
        {
            // The work is posted with BeginInvoke, so it runs from the message loop after the Load
            // event has returned, not inside it.
            if (!DesignMode)
            {
                BeginInvoke((MethodInvoker)delegate {
                    // This must run before OnFormLoad because it registers the preload hook that
                    // assigns _measurement when the plugin loads. ZalnevikLoad then closes the form
                    // if _measurement is still null.
                    ZalnevikBeforeLoad();
                    _controller.OnFormLoad();
                    ZalnevikLoad();
                    // Without the measurement plugin ZalnevikLoad has closed the form.
                    if (_measurement == null) return;
                    // Only reached with the plugin present. This call may close the form if no
                    // dongled device is attached.
                    CheckIfvalidDeviceIsConnected();
                    // Fits panel0 to the ribbon and status bar. The 1 px widening below then
                    // raises SizeChanged, so Panel2MinSize is recomputed for the final layout.
                    UpdateLiveViewPanelLayout();
                    ribbonControl1.SelectFirstVisibleRibbonTab();
                    Size = new Size(Size.Width + 1, Size.Height);
                });
            }
        }

        /// <summary>
        /// Order matters: closing is set first so configuration handlers raised during the
        /// controller's shutdown return early. Saving does nothing if the plugin never loaded, and
        /// the live view stops last. This handler never cancels the close.
        /// </summary>
        private void MainView_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!DesignMode)
            {
                closing = true;
                _controller.OnFormClose();
                SaveMicroscopeDeviceConfig();
                scrollZoomWindow1.Stop();
            }
        }

        public void CloseSequenceTimerDialog()
        {
            _util.CloseSequenceTimerDialog();

        }

        public void ShowSequenceTimerDialog(ImageSequenceProces process)
        {
            _util.ShowSequenceTimerDialog(process);
        }

        public void ShowImageImageSequenceSettings(SequenceSettings settings)
        {
            _util.ShowImageSequenceSettings(settings);
        }

        /// <summary>
        /// Rebuilds Transform as a new object from the live view, then tells the controller when
        /// one exists. It runs on zoom changes, on display-parameter changes and once at the end of
        /// InitScrollZoomWindow.
        /// </summary>
        void OnTransformChanged()
        {
            this.Transform = new Transform()
            {
                Zoomfactor = scrollZoomWindow1.ZoomFactor,
                Angle = scrollZoomWindow1.Angle,
                HFlip = scrollZoomWindow1.HFlip,
                VFlip = scrollZoomWindow1.VFlip,
                Origin = scrollZoomWindow1.DrawingOrigin
            };

            if (_controller != null)
            {
                _controller.OnTransformChanged();
            }
        }

        public void StopPreview()
        {
            scrollZoomWindow1.State = ScrollZoomWindow.ViewState.Stopped;
        }

        public void StartPreview()
        {
            scrollZoomWindow1.State = ScrollZoomWindow.ViewState.Idle;
        }

        /// <summary>
        /// The error text is carried in the live view's Name property together with the Error
        /// state.
        /// </summary>
        public void OnLiveViewError(string message)
        {
            scrollZoomWindow1.State = ScrollZoomWindow.ViewState.Error;
            scrollZoomWindow1.Name = message;
        }

        /// <summary>
        /// Builds the debug overlay panel (2500 x 2500 at layer 1000000) and its dark,
        /// white-bordered, auto-sized text label parented to that panel. Each is built only once
        /// and reused afterwards.
        /// </summary>
        private void CreateOverlayTextPanel()
        {
            if (_overlayPanel == null)
            {
                _overlayPanel = new MyPanel();
                _overlayPanel.Location = new Point(0, 0);
                _overlayPanel.Size = new Size(2500, 2500);
                _overlayPanel.Name = "FilterOverlay";
                _overlayPanel.Layer = 1000000;
            }
            if (_overlay == null)
            {
                _overlay = new GraphicsGui.MyLabel(String.Empty);
                _overlay.Location = new Point(0, 2);
                _overlay.Visible = true;
                _overlay.Padding = new Padding(3);
                _overlay.BackColor = DrawingColor.FromArgb(0xff, 64, 64, 64);
                _overlay.Color = DrawingColor.White;
                _overlay.BorderEnabled = true;
                _overlay.BorderColor = DrawingColor.FromArgb(255, 255, 255, 255);
                _overlay.BorderWidth = 1;
                _overlay.AutoSize = true;
                _overlay.Font = new Font("Arial", 8.0f, FontStyle.Regular);
                _overlay.TextAlign = ContentAlignment.TopLeft;
                _overlay.Alpha = 1.0F;
                _overlay.Parent = _overlayPanel;
            }
        }

        volatile bool _resetProfiler;
        /// <summary>
        /// Clears both the in-stack profiler's counters and the live view's own profiler, so the
        /// next dump starts from zero.
        /// </summary>
        public void ResetProfiler()
        {
            BRARERIX.Helper.InStackProfiler.Reset();
            scrollZoomWindow1.ResetProfiler();
        }

        /// <summary>
        /// Returns at once while the overlay is off, so the panel is not created and the profiler
        /// is left alone. Otherwise a pending reset request (set when a filter is checked or
        /// unchecked) or a frame error resets the profiler first; an error also skips the profile
        /// dump.
        /// </summary>
        public void UpdateOverlayParams(ImageTransformParameters param)
        {
            lock (updateLock)
            {
                if (_denbugOverlayEnabled == false) return;
                CreateOverlayTextPanel();
                if (_resetProfiler || param.ErrorOccured)
                {
                    _resetProfiler = false;
                    ResetProfiler();
                }
                if (!param.ErrorOccured)
                {
                    // Each profiler entry becomes one line indented four spaces per depth level.
                    // Example: depth 1, name "A", time 3000, count 3 gives "    [A] µs time=3000
                    // cnt=3 mean=1000".
                    InStackProfiler.DumpThreadStack((depth, name, time, count) =>
                    {
                        string prefix = "";
                        for (int i = 0; i < depth; ++i)
                            prefix += "    ";

                        param.AddOverlayLine(prefix + String.Format("[{0}] µs time={1} cnt={2} mean={3}", name, time, count, time / count));
                    });
                }
                string s = string.Empty;
                foreach (string str in param.OverlayStrings)
                {
                    s = s + str + "\n";
                }

               // The filter and pipeline lines are joined with "\n", and the latest render-thread
               // dump from OverlayUpdate is appended after them.
               _overlay.Text = s + renderThreadProfileText;
            }
        }

        public void UpdateImage(ImageDescriptor image)
        {
            // Frames are dropped until the dongled device has been found, so nothing is drawn
            // before that check.
            if (!_validDeviceIsConnected) { return; }
            InStackProfiler.StartSection("MainView::UpdateImage");

            if (!this.Disposing || !this.IsDisposed)
                try
                {
                    if (_overlayPanel != null)
                    {
                        // Profiling is switched on together with the overlay, but only once the
                        // overlay panel exists, that is after the first enabled overlay update.
                        _overlayPanel.Visible = _denbugOverlayEnabled;
                        InStackProfiler.Enabled = _denbugOverlayEnabled;
                    }
                    // Skips drawing while minimized, and before the window handle exists, since
                    // BeginInvoke below needs that handle.
                    if (IsHandleCreated && WindowState != FormWindowState.Minimized)
                    {
                        scrollZoomWindow1.UpdateImage(image, true);
                        // The magnifier gets a bitmap of its own: ApplyTransform turns it in place.
                        Bitmap zoomSource = image.CreateRGB32Bitmap();
                        // The copy is disposed by the using block after RenderZoomPanel has drawn
                        // it on the UI thread, so every frame allocates and frees one bitmap for
                        // the magnifier.
                        BeginInvoke((MethodInvoker)delegate { using (zoomSource) { RenderZoomPanel(zoomSource); } });
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    // ObjectDisposedException during shutdown is ignored silently; any other
                    // exception is only logged. EndSection sits outside the try, so the profiler
                    // section is closed either way.
                    Util.Log.WriteException(ex);
                }
            InStackProfiler.EndSection();
        }

        /// <summary>
        /// Written by UpdateOverlayParams(string) and read as the first overlay line of every
        /// frame; volatile so the frame path sees the latest text.
        /// </summary>
        volatile string _pipelineOverlayText = string.Empty;

        /// <summary>
        /// Runs the enabled filters on the frame of the device's ImageReady event, shows their
        /// overlay text after the device pipeline's, and draws the result. frameTimeMicroseconds,
        /// the expected time between frames, is not needed for drawing.
        /// </summary>
        public void UpdateImage(ImageReadyEventArgs e, int frameTimeMicroseconds)
        {
            // With no device the parameters are built with a null source. The filters then add
            // their overlay lines after the pipeline text added next.
            var param = new ImageTransformParameters(model.Device?.Source);
            param.AddOverlayLine(_pipelineOverlayText);
            var image = FilterList.NotifyNewImage(e.Image, param);
            UpdateOverlayParams(param);
            // The live view draws RGB32 only; other frame types are converted into a kept image.
            lock (_liveViewImageLock)
            {
                // _liveViewImage is passed by ref, so the RGB32 conversion target is kept and
                // reused across frames. The lock stops two frames from converting into it at the
                // same time.
                UpdateImage(LiveViewImage.ToRGB32(image, ref _liveViewImage));
            }
        }

        ImageDescriptor _liveViewImage;
        object _liveViewImageLock = new object();

        /// <summary>
        /// Keeps the text (the device pipeline's profile) for the overlay of the next frame.
        /// </summary>
        public void UpdateOverlayParams(string text)
        {
            _pipelineOverlayText = text;
        }

        /// <summary>
        /// Drops the frame shown; the live view waits for the next frame.
        /// </summary>
        public void ResetLiveView()
        {
            scrollZoomWindow1.State = ScrollZoomWindow.ViewState.Live;
        }

        /// <summary>
        /// The device's SmoothMotion switch; the live view draws every frame as it comes either
        /// way.
        /// </summary>
        public bool SmoothMotionEnabled { set { } }

        /// <summary>
        /// Both conversions are delegated to the live view, which applies its own zoom, origin,
        /// rotation and flips.
        /// </summary>
        public PointF WindowPointFromDataPoint(PointF p)
        {
            return scrollZoomWindow1.WindowPointFromDataPoint(p);
        }

        public PointF DataPointFromWindowPoint(PointF p)
        {
            return scrollZoomWindow1.DataPointFromWindowPoint(p);
        }

        /// <summary>
        /// Creates the live view in code, with zoom factor 50, no rotation or flips, and docked to
        /// fill panel1. ZoomChanged is attached before Start and the other handlers after it. The
        /// final OnTransformChanged guarantees Transform is not null before the first mouse move
        /// reads it.
        /// </summary>
        private void InitScrollZoomWindow()
        {
            if (!DesignMode)
            {
                this.scrollZoomWindow1 = new ScrollZoomWindow.ScrollZoomWindow();
                this.scrollZoomWindow1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.scrollZoomWindow1.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.scrollZoomWindow1.Name = "scrollZoomWindow1";
                this.scrollZoomWindow1.Angle = 0;
                this.scrollZoomWindow1.ControlEnable = false;
                this.scrollZoomWindow1.HFlip = false;
                this.scrollZoomWindow1.SnapSize = new System.Drawing.Size(0, 0);
                this.scrollZoomWindow1.TabIndex = 43;
                this.scrollZoomWindow1.VFlip = false;
                scrollZoomWindow1.ZoomFactor = 50.0f;
                panel1.Controls.Add(scrollZoomWindow1);

                scrollZoomWindow1.ZoomChanged += scrollZoomWindow1_ZoomChanged;
                scrollZoomWindow1.Start();

                scrollZoomWindow1.DisplayParamsChanged += scrollZoomWindow1_DisplayParamsChanged;
                scrollZoomWindow1.OverlayUpdate += scrollZoomWindow1_OverlayUpdate;
                scrollZoomWindow1.MouseClick += scrollZoomWindow1_MouseClick;
                scrollZoomWindow1.MouseDoubleClick += scrollZoomWindow1_MouseDoubleClick;
                scrollZoomWindow1.MouseDown += scrollZoomWindow1_MouseDown;
                scrollZoomWindow1.MouseUp += scrollZoomWindow1_MouseUp;
                scrollZoomWindow1.MouseMove += scrollZoomWindow1_Move;
                scrollZoomWindow1.KeyDown += scrollZoomWindow1_KeyDown;
                scrollZoomWindow1.KeyUp += scrollZoomWindow1_KeyUp;
                OnTransformChanged();
            }
        }

        /// <summary>
        /// UpdateZoomSlider(false) moves the status-bar slider to the new zoom without having the
        /// slider's ValueChanged write the zoom back.
        /// </summary>
        private void scrollZoomWindow1_DisplayParamsChanged(object sender, EventArgs e)
        {
            OnTransformChanged();
            UpdateZoomSlider(false);
        }

        void scrollZoomWindow1_KeyUp(object sender, KeyEventArgs e)
        {
            _controller.OnKeyUp(e);
        }

        void scrollZoomWindow1_KeyDown(object sender, KeyEventArgs e)
        {
            _controller.OnKeyDown(e);
        }

        void scrollZoomWindow1_Move(object sender, MouseEventArgs e)
        {
            // _mouseX and _mouseY stay in the view's rotated and flipped data coordinates; the
            // magnifier centers on them, because ApplyTransform gives its bitmap the same
            // orientation.
            PointF pLive = scrollZoomWindow1.DataPointFromWindowPoint(new Point(e.X, e.Y));
            _mouseX = (int)pLive.X;
            _mouseY = (int)pLive.Y;
            lblPosition.Text = String.Format("X, Y = {0}, {1}", _mouseX, _mouseY);
            // The device's image is not turned: the point is taken back through the view's
            // rotation, then its flips (the transform that snap applies), before it is read.
            Size size = scrollZoomWindow1.ImageSize;
            int x = _mouseX;
            int y = _mouseY;
            // Example with Angle 180, ImageSize 640 x 480 and mouse (10, 20): x = 639 - 10 = 629
            // and y = 479 - 20 = 459. With HFlip also set, x becomes 639 - 629 = 10. Angles other
            // than 90, 180 and 270 leave the point unchanged before the flips.
            switch (Transform.Angle)
            {
                case 90:
                    x = _mouseY;
                    y = size.Height - 1 - _mouseX;
                    break;
                case 180:
                    x = size.Width - 1 - _mouseX;
                    y = size.Height - 1 - _mouseY;
                    break;
                case 270:
                    x = size.Width - 1 - _mouseY;
                    y = _mouseX;
                    break;
            }
            if (Transform.HFlip)
            {
                x = size.Width - 1 - x;
            }
            if (Transform.VFlip)
            {
                y = size.Height - 1 - y;
            }
            // The pixel comes from the controller's last frame at the mapped coordinates, so the
            // RGB readout follows the device image rather than the turned view.
            Color pixel = _controller.GetLastPixel(x, y);
            lblColor.Text = String.Format("RGB = ({0}, {1}, {2})", pixel.R, pixel.G, pixel.B);
            _controller.OnMouseMove(e);
        }

        void scrollZoomWindow1_MouseUp(object sender, MouseEventArgs e)
        {
            _controller.OnMouseUp(e);
        }

        void scrollZoomWindow1_MouseDown(object sender, MouseEventArgs e)
        {
            _controller.OnMouseDown(e);
        }

        void scrollZoomWindow1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            _controller.OnMouseDoubleClick(e);
        }


        void scrollZoomWindow1_MouseClick(object sender, MouseEventArgs e)
        {
            _controller.OnMouseClick(e);
        }

        /// <summary>
        /// Runs when the live view draws overlays: plugin overlays through the controller first,
        /// then the snap animation, then the throttled render-thread profile dump. The dump text
        /// appears on screen with the next UpdateOverlayParams call.
        /// </summary>
        void scrollZoomWindow1_OverlayUpdate(object sender, ScrollZoomWindow.ScrollZoomWindow.OverlayUpdateEventArgs e)
        {
            _controller.OnRenderOverlay(new PluginInterface.RenderOverlayEventArgs(e.Renderer));
            RenderAwesomeSnapAnimation(e.Renderer);
            if (MainViewUtil.Millisecs - renderThreadProfileTimer > 1000)
            {
                renderThreadProfileTimer = MainViewUtil.Millisecs;
                List<string> _OverlayStrings = new List<string>();

                InStackProfiler.DumpThreadStack((depth, name, time, count) =>
                {
                    string prefix = "";
                    for (int i = 0; i < depth; ++i)
                        prefix += "    ";

                    _OverlayStrings.Add(prefix + String.Format("[{0}] µs time={1} cnt={2} mean={3}", name, time, count, time / count));
                });
                string s = string.Empty;
                foreach (string str in _OverlayStrings)
                {
                    s = s + str + "\n";
                }

                renderThreadProfileText = s;
            }
        }

        void RenderAwesomeSnapAnimation(Rendering.IRenderer renderer)
        {
            _util.RenderAwesomeSnapAnimation(renderer, scrollZoomWindow1);
        }

        void scrollZoomWindow1_ZoomChanged(object sender, EventArgs e)
        {
            OnTransformChanged();
        }

        /// <summary>
        /// Until the dongled device is found, this returns Cancel without showing a dialog and
        /// leaves every ref argument unchanged.
        /// </summary>
        public DialogResult ShowDeviceDialog(VideoCaptureDevice device, ref string fmt, ref string fps, ref string videoNorm, ref string inputChannel)
        {
            if (!_validDeviceIsConnected) { return DialogResult.Cancel; }
            return _util.ShowDeviceDialog(device, ref fmt, ref fps, ref videoNorm, ref inputChannel);
        }

        /// <summary>
        /// An empty name disables the device settings, snap, zoom, rotate, flip and histogram
        /// commands; any other name enables all of them.
        /// </summary>
        public void UpdateDevice(string name)
        {
            _selectedDevice = name;
            bool hasDevice = _selectedDevice != string.Empty;
            toolDeviceSettings.Enabled = hasDevice;
            cmdSnapTool.Enabled = hasDevice;
            cmdZoomIn.Enabled = hasDevice;
            cmdZoomOut.Enabled = hasDevice;
            cmdFixZoom.Enabled = hasDevice;
            cmdRotateLeft.Enabled = hasDevice;
            cmdRotateRight.Enabled = hasDevice;
            cmdHFlip.Enabled = hasDevice;
            cmdVFlip.Enabled = hasDevice;
            cmdShowHistogram.Enabled = hasDevice;
        }

        public void UpdateDeviceInfo(string device, string videoformat, string framerate)
        {
            lblDevice.Text = device;
            lblVideoformat.Text = videoformat;
            lblFramerate.Text = framerate;
        }

        public void SelectDevice()
        {
            if (!_validDeviceIsConnected) { return; }
            _util.SelectDevice();
        }

        /// <summary>
        /// Removes any toolbar entry with the same name first so adding does not duplicate it; a
        /// failed removal is ignored.
        /// </summary>
        void AddItemToQuickAccessToolbar(MenuButton btn)
        {
            try
            {
                ribbonControl1.QuickToolbarItems.Remove(btn.Name);
            }
            catch
            {

            }
            ribbonControl1.AddItemToQuickAccessToolbar(btn);
        }

        /// <summary>
        /// Rebuilds the device menu from scratch, one button per name in the order given.
        /// </summary>
        public void UpdateDeviceList(IEnumerable<string> devices)
        {
            _deviceList = devices.ToList();
            cmdDevice.SubItems.Clear();
            foreach (string d in _deviceList)
            {
                var b = new DevComponents.DotNetBar.ButtonItem()
                {
                    Text = d,
                    Visible = true
                };

                // A click unchecks every sibling, checks this entry and asks the controller to
                // switch to the device by its text. A failure while unchecking is ignored, so the
                // check and the device change still happen.
                b.Click += delegate
                {
                    try
                    {
                        foreach (DevComponents.DotNetBar.ButtonItem item in b.Parent.SubItems)
                        {
                            item.Checked = false;
                        }
                    }
                    catch
                    {

                    }
                    b.Checked = true;
                    b.CanCustomize = false;
                    _controller.OnDeviceChange(b.Text);
                };
                // The current device is pre-checked only once the controller exists and the name
                // equals the one last passed to UpdateDevice.
                if (_controller != null)
                {
                    if (_selectedDevice == d)
                    {
                        b.Checked = true;
                    }
                }
                cmdDevice.SubItems.Add(b);
            }
            cmdDevice.ShowSubItems = true;
        }

        public DialogResult ShowErrorMessage(string message, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            return _util.ShowErrorMessage(message, caption, buttons);
        }

        public DialogResult ShowSaveImageDialog(ref string filename)
        {
            return _util.ShowSaveImageDialog(ref filename);
        }

        /// <summary>
        /// Invoke runs the removal on the UI thread and blocks the caller until it has finished.
        /// </summary>
        public void RemoveMenuItem(string itemName)
        {
            Invoke((MethodInvoker)delegate() { _menuUtil.RemoveMenuItem(itemName); });
        }

        public void SetMenuItemEnabled(string itemName, bool enabled)
        {
            // Does nothing before the window handle is created or after disposal, because Invoke
            // needs a live handle; the two methods below follow the same rule.
            if (Created && !IsDisposed)
            {
                Invoke((MethodInvoker)delegate() { _menuUtil.SetMenuItemEnabled(itemName, enabled); });
            }
        }

        public void SetMenuEnabled(string itemName, bool enabled)
        {
            if (Created && !IsDisposed)
            {
                Invoke((MethodInvoker)delegate() { _menuUtil.SetMenuEnabled(itemName, enabled); });
            }
        }

        public void ClearMenu(string tabName, string groupName)
        {
            if (Created && !IsDisposed)
            {
                Invoke((MethodInvoker)delegate() { _menuUtil.ClearMenu(tabName, groupName); });
            }
        }

        /// <summary>
        /// Unlike AddMenuPanel, which makes the same call, this does not refit the live view panel
        /// afterwards.
        /// </summary>
        public Panel GetMenuPanel(string tabName, string groupName, string controlName)
        {
            return _menuUtil.GetMenuPanel(tabName, groupName, controlName);
        }

        /// <summary>
        /// Every Add* and GetMenuControl member fetches or creates the control through _menuUtil,
        /// then refits panel0 to the ribbon's current height before returning it.
        /// </summary>
        public T GetMenuControl<T>(string tabName, string groupName, string controlName) where T : DevComponents.DotNetBar.BaseItem
        {
            T ret = _menuUtil.GetMenuControl<T>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        public Panel AddMenuPanel(string tabName, string groupName, string controlName)
        {
            Panel ret = _menuUtil.GetMenuPanel(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();

            return ret;
        }

        public PluginInterface.IMenuTextBox AddMenuTextBox(string tabName, string groupName, string controlName)
        {
            MenuTextBox ret = _menuUtil.GetMenuControl<MenuTextBox>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        public PluginInterface.IMenuLabel AddMenuLabel(string tabName, string groupName, string controlName)
        {
            MenuLabel ret = _menuUtil.GetMenuControl<MenuLabel>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        public PluginInterface.IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName)
        {
            // As in SimpleMainView, adding a list again replaces the old one, so the controller's
            // rebuilt device menus do not collect their entries and handlers twice.
            _menuUtil.RemoveMenuItem(controlName);
            MenuListButton ret = _menuUtil.GetMenuControl<MenuListButton>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        public MenuAbsoluteSliderButton AddMenuButtonAbsoluteSlider(string tabName, string groupName, string controlName)
        {
            MenuAbsoluteSliderButton ret = _menuUtil.GetMenuControl<MenuAbsoluteSliderButton>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        public MenuSliderButton AddMenuButtonSlider(string tabName, string groupName, string controlName)
        {
            MenuSliderButton ret = _menuUtil.GetMenuControl<MenuSliderButton>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        public PluginInterface.IMenuButton AddMenuButton(string tabName, string groupName, string controlName)
        {
            MenuButton ret = _menuUtil.GetMenuControl<MenuButton>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        public PluginInterface.IMenuComboBox AddMenuComboBox(string tabName, string groupName, string controlName)
        {
            MenuComboBox ret = _menuUtil.GetMenuControl<MenuComboBox>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        public PluginInterface.IMenuContainer AddMenuContainer(string tabName, string groupName, string controlName)
        {
            MenuContainer ret = _menuUtil.GetMenuControl<MenuContainer>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        public PluginInterface.IMenuCheckBox AddMenuCheckBox(string tabName, string groupName, string controlName)
        {
            MenuCheckBox ret = _menuUtil.GetMenuControl<MenuCheckBox>(tabName, groupName, controlName);
            UpdateLiveViewPanelLayout();
            return ret;
        }

        /// <summary>
        /// Returns a new, unattached 2500 x 2500 panel on every call; the caller places it and
        /// decides when it is disposed.
        /// </summary>
        public MyPanel AddLiveViewOverlayLayer(int layer)
        {
            return new MyPanel()
            {
                Location = new Point(0, 0),
                Size = new Size(2500, 2500),
                Layer = layer,
            };
        }
        #region Filter Tab Section
        private void checkedListBox1_ItemCheck_1(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the check state changes, so e.NewValue carries the new state.
            // A profiler reset is requested for every change, even when the change came from the
            // filter dialog and is skipped.
            if(e.Index >= 0)
            {
                _resetProfiler = true;
                if (_skipFilterCheckedEvent) return;
                // Items are the IImageTransform objects added by SetInstalledFilters, so the cast
                // holds for every list entry.
                var filter = (IImageTransform)checkedListBox1.Items[e.Index];
                if (filter != null)
                {
                    filter.Enabled = e.NewValue == CheckState.Checked;
                    _util.SelectedFilterEnabled = filter.Enabled;
                }
            }
        }

        /// <summary>
        /// Fills the list from the same array kept in _filters, so list indices and array indices
        /// match. Each SetItemChecked raises ItemCheck, which writes the filter's own Enabled value
        /// back to it. The dialog button stays disabled until an entry is selected.
        /// </summary>
        public void SetInstalledFilters(IEnumerable<IImageTransform> filters)
        {
            _filters = filters.ToArray();
            checkedListBox1.Items.Clear();
            checkedListBox1.Items.AddRange(_filters);
            for (int i = 0; i < checkedListBox1.Items.Count; ++i)
            {
                checkedListBox1.SetItemChecked(i, ((IImageTransform)checkedListBox1.Items[i]).Enabled);
            }
            cmdFilterDlgShow.Enabled = false;
        }

        IImageTransform[] _filters;

        IImageTransform _selectedFilter;
        void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Uses the shared indices to find the filter. The filter dialog is refreshed only when
            // the selection moves to a different filter, while the show button follows whether
            // there is any valid selection.
            if (_filters != null && checkedListBox1.SelectedIndex >= 0 && _filters.Length > checkedListBox1.SelectedIndex)
            {
                IImageTransform filter = _filters[checkedListBox1.SelectedIndex];
                if (_selectedFilter != filter)
                {
                    _selectedFilter = filter;
                    _util.UpdateFilterDialog(filter);
                }
                cmdFilterDlgShow.Enabled = true;
            }
            else
            {
                cmdFilterDlgShow.Enabled = false;
            }
        }

        volatile bool _skipFilterCheckedEvent;
        /// <summary>
        /// The skip flag stays set for the whole ShowFilterDialog call, so enable-state callbacks
        /// that arrive during the call are ignored. Later callbacks sync the checkbox of the first
        /// entry with the same Name.
        /// </summary>
        public void ShowFilterDialog(IImageTransform filter)
        {
            _skipFilterCheckedEvent = true;
            _util.ShowFilterDialog(_filters, filter, currentFilter =>
            {
                if (_skipFilterCheckedEvent) return;
                // the filter enabled state was changed by the filter dialog
                // we have to update the corresponding checkedListBox
                _resetProfiler = true;
                // onItemChecked should not react to this change
                _skipFilterCheckedEvent = true;
                int i = checkedListBox1.Items.OfType<IImageTransform>().ToList().FindIndex(item => item.Name == currentFilter.Name);
                if (i >= 0)
                {
                    checkedListBox1.SetItemChecked(i, currentFilter.Enabled);
                }
                _skipFilterCheckedEvent = false;
            });
            _skipFilterCheckedEvent = false;
        }

        public void CloseFilterDialog()
        {
            _util.CloseFilterDialog();
        }
        #endregion
        private void cmdSnapImage_Click(object sender, EventArgs e)
        {
            _controller.OnSnapImage();
        }

        private void cmdDeviceProperties_Click(object sender, EventArgs e)
        {
            ShowpropertyDialog();
        }

        /// <summary>
        /// Each click changes ZoomFactor by 0.25; for example 1.0 becomes 1.25, and zoom out takes
        /// 1.25 back to 1.0. Any limits belong to the live view.
        /// </summary>
        private void cmdZoomIn_Click(object sender, EventArgs e)
        {
            scrollZoomWindow1.ZoomFactor+=0.25f;
        }

        private void cmdZoomOut_Click(object sender, EventArgs e)
        {
            scrollZoomWindow1.ZoomFactor-=0.25f;
        }

        /// <summary>
        /// The first click sets 1.0 (100%) and the next sets 0.0000001, alternating from then on;
        /// the live view decides what the tiny factor does.
        /// </summary>
        private void cmdFixZoom_Click(object sender, EventArgs e)
        {
            scrollZoomWindow1.ZoomFactor = _zoomIsFixed ? 0.0000001f : 1.0f;
            _zoomIsFixed = !_zoomIsFixed;
        }

        /// <summary>
        /// Adding 270 modulo 360 turns a quarter counter-clockwise and keeps the angle in 0..270: 0
        /// becomes 270 and 90 becomes 0. Rotate right adds 90, so 270 becomes 0.
        /// </summary>
        private void cmdRotateLeft_Click(object sender, EventArgs e)
        {
            scrollZoomWindow1.Angle = (scrollZoomWindow1.Angle + 270) % 360;
        }

        private void cmdRotateRight_Click(object sender, EventArgs e)
        {
            scrollZoomWindow1.Angle = (scrollZoomWindow1.Angle + 90) % 360;
        }

        private void cmdHFlip_Click(object sender, EventArgs e)
        {
            scrollZoomWindow1.HFlip = !scrollZoomWindow1.HFlip;
        }

        private void cmdVFlip_Click(object sender, EventArgs e)
        {
            scrollZoomWindow1.VFlip = !scrollZoomWindow1.VFlip;
        }

        private void cmsSnap_Click(object sender, EventArgs e)
        {
            _controller.OnSnapImage();
        }

        /// <summary>
        /// Opens the property dialog for the device currently in the controller's model.
        /// </summary>
        public void ShowpropertyDialog()
        {
            _util.ShowpropertyDialog(_controller.Model.Device);
        }

        public void UpdatePropertyDialog()
        {
            _util.UpdatePropertyDialog();
        }

        public void UpdatePropertyDialog(global::ImageSource.PropertyID id)
        {
            _util.UpdatePropertyDialog(id);
        }

        public void ResetPropertyDialog()
        {
            _util.ResetPropertyDialog();
        }

        public void ClosePropertyDialog()
        {
            _util.ClosePropertyDialog();
        }

        /// <summary>
        /// The getter returns false whatever the button's state; only the setter has an effect.
        /// </summary>
        public bool SnapButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                // The controller disables snapping when live stops (also after "no images in
                // live mode") and enables it when live starts.
                cmdSnapTool.Enabled = value;
            }
        }

        /// <summary>
        /// Neither accessor has an effect: writes are ignored and reads give false.
        /// </summary>
        public bool DeviceSettingsButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public Size LiveViewSize
        {
            get
            {
                return scrollZoomWindow1.Size;
            }
        }

        public Control LiveView
        {
            get
            {
                return scrollZoomWindow1;
            }
        }

        private void cmdSnapImage0_Click(object sender, EventArgs e)
        {
            _controller.OnSnapImage();
        }


        private void cmdSaveToSequence_Click(object sender, EventArgs e)
        {
            _controller.SaveToSequence();
        }

        /// <summary>
        /// The snap animation is started through the util with the saved file's name.
        /// </summary>
        public void UpdateSnapFileName(string name)
        {
            _util.StartSnap(name);
        }

        private void cmdSequenceTimer_Click(object sender, EventArgs e)
        {
            _controller.ShowSequenceTimerDialog();
        }

        private void cmdSequenceSettings_Click(object sender, EventArgs e)
        {
            ShowImageImageSequenceSettings(_controller.Model.SequenceSettings);
        }

        #region Filter Tab

        private void cmdShowHistogram_Click_1(object sender, EventArgs e)
        {
            _util.ShowHistogramDialog();
        }

        private void cmdFilterDlgShow_Click(object sender, EventArgs e)
        {
            ShowFilterDialog(_selectedFilter);
        }

        private void chkFilterShowDebug_CheckedChanged(object sender, DevComponents.DotNetBar.CheckBoxChangeEventArgs e)
        {
            _denbugOverlayEnabled = chkFilterShowDebug.Checked;
        }

        /// <summary>
        /// Set to false by UpdateZoomSlider(false) so the next ValueChanged skips writing the zoom
        /// back. ValueChanged sets it to true again, so the user's later slider moves do apply.
        /// </summary>
        volatile bool _updateZoomSlider;
        void UpdateZoomSlider(bool val = true)
        {
            _updateZoomSlider = val;
            zoomSlider.Value = _util.zoomToSlider(scrollZoomWindow1.ZoomFactor);
            // The label shows the zoom truncated to a whole percent: a zoom factor of 1.257 reads
            // "125%".
            zoomSlider.Text = ((int)(scrollZoomWindow1.ZoomFactor * 100)).ToString() + "%";
        }

        private void zoomSlider_ValueChanged(object sender, EventArgs e)
        {
            if (_updateZoomSlider)
            {
                // Converts the slider position back to a zoom factor through the util; the
                // conversion in the other direction is _util.zoomToSlider.
                scrollZoomWindow1.ZoomFactor = _util.SliderToZoom(zoomSlider.Value);
            }
            _updateZoomSlider = true;
        }

        #endregion
        private void buttonFile_Click(object sender, EventArgs e)
        {
            _controller.OnShowHelp();
        }

        private void ribbonControl1_ExpandedChanged(object sender, EventArgs e)
        {
            UpdateLiveViewPanelLayout();
        }

        /// <summary>
        /// Places panel0 just below the ribbon and stretches it down to the status bar. Example:
        /// client area 942 x 728, ribbon 174 and bar 20 give location (5, 175) and size 932 x (728
        /// - 174 - 20 - 3) = 932 x 531.
        /// </summary>
        private void UpdateLiveViewPanelLayout()
        {
            panel0.Location = new System.Drawing.Point(5, (int)(ribbonControl1.Height) + 1);
            panel0.Size = new System.Drawing.Size(ClientSize.Width - 10, ClientRectangle.Height - ribbonControl1.Height - bar1.Height - 3);
        }

        private void toolDeviceSettings_Click(object sender, EventArgs e)
        {
            ShowpropertyDialog();
        }

        private void cmdSnapTool_Click(object sender, EventArgs e)
        {
            _controller.OnSnapImage();
        }

        /// <summary>
        /// A failure while walking the sub-items, such as a cast error, is ignored, so the caller
        /// still checks the new language entry.
        /// </summary>
        private void UncheckLanguageItems()
        {

            try
            {
                foreach (DevComponents.DotNetBar.ButtonItem item in cmdLanguage.SubItems)
                {
                    item.Checked = false;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The menu check moves to the chosen language before the controller is told the new
        /// culture; the German handler below does the same with "de-DE".
        /// </summary>
        private void cmdLangEnglisch_Click(object sender, EventArgs e)
        {
            UncheckLanguageItems();
            cmdLangEnglisch.Checked = true;
            _controller.OnSetLanguage(new System.Globalization.CultureInfo("en-US"));
        }

        private void cmdLangGerman_Click(object sender, EventArgs e)
        {
            UncheckLanguageItems();
            cmdLangGerman.Checked = true;
            _controller.OnSetLanguage(new System.Globalization.CultureInfo("de-DE"));
        }

        public DialogResult ShowLangRestartDialog()
        {
            return _util.ShowLangRestartDialog();
        }

        private void buttonItem1_Click(object sender, EventArgs e)
        {
            _controller.OnShowHelp();
        }

        private void cmdSeuqnce_Click(object sender, EventArgs e)
        {
            ShowImageImageSequenceSettings(_controller.Model.SequenceSettings);
        }

        private void button11_Click(object sender, EventArgs e)
        {
            _controller.ShowSequenceTimerDialog();
        }

        private void btnSaveToSequence_Click(object sender, EventArgs e)
        {
            _controller.SaveToSequence();
        }

        #region Zalnevik
        /// <summary>
        /// Rebuilds one toggle-style radio button per configured zoom factor in panelMagnification
        /// and pre-checks the selected one. Checked is set before the handler is attached, so
        /// building the buttons does not write back. Radio buttons sharing a parent uncheck each
        /// other.
        /// </summary>
        private void UpdateMagnifactionButtons()
        {
            panelMagnification.Controls.Clear();
            foreach (var p in _measurement.ConfigZoomFactors)
            {
                var btn = new RadioButton();
                btn.Text = p;
                btn.Parent = panelMagnification;
                btn.Appearance = Appearance.Button;
                btn.BackColor = SystemColors.ButtonFace;
                btn.Size = new Size(75, btn.Size.Height);

                if (p == _measurement.SelectedZoomFactor)
                {
                    btn.Checked = true;
                }

                // Writes the text of whichever button raised the event, whether it was just
                // checked or just unchecked.
                btn.CheckedChanged += (s, e) =>
                {
                    _measurement.SelectedZoomFactor = ((RadioButton)s).Text;
                };
            }
            panelMagnification.Update();
        }

        private readonly string ApplicationColor = "ApplicationColor";
        // Befehle, die vor dem Erzeugen der Liveview-Oberflähce angezeigt werden sollen, wenn sie nicht woanders konfiguriert wurden
        private void ZalnevikBeforeLoad()
        {
            // MenuIDs is static, so setting Tab_Device to the config panel's name affects every
            // later use of that ID: the controller's device menus go to the configuration tab.
            _controller.PropertyMenuControlsEnabled = false;

            MainViewController.MenuIDs.Tab_Device = ribbonPanelConfig.Name;

            // Registered under the IMeasurementController type, so the hook receives that plugin
            // when it loads. It keeps the plugin and sets its options, such as the tab panel names
            // it places its controls in.
            PluginInterface.PluginManager.PreloadFilters[typeof(PluginInterface.IMeasurementController)] = (p) =>
            {
                _measurement = (PluginInterface.IMeasurementController)p;
                _measurement.HardnessAvailable = true;
                // inhibit init of undo buttons
                _measurement.InitUndoRedoButtons = false;
                _measurement.CustomMeasureTabTabEnabled = true;
                _measurement.MeasurementTab = ribbonPanelMicroscopy.Name;
                _measurement.ShowMagnificationConfigControls = true;
                _measurement.ConfigTab = ribbonPanelConfig.Name;
                _measurement.ScalingAlignment = ContentAlignment.BottomLeft;

                // update undo and redo buttons
                _measurement.UndoRedoStackChanged += (s, e) =>
                {
                    // since the CustomMeasureTab mode was set we have to enable the menu buttons here
                    cmdUndo.Enabled = _measurement.UndoEnabled;
                    cmdRedo.Enabled = _measurement.RedoEnabled;
                };
                // The hardness button checks itself when clicked (AutoCheckOnClick). This handler
                // unchecks it once the plugin reports any other tool type.
                _measurement.SelectedToolTypeChanged += (s, e) =>
                {
                    if (_measurement.SelectedToolType != PluginInterface.ToolType.Hardness)
                    {
                        cmdHardnessMeasure.Checked = false;
                    }
                };
            };
            // Keeps the magnifier square, as wide as the left pane, with the zoom label 10 px
            // below it and the slider 20 px below the label. Example: pane width 186 gives a 186 x
            // 186 picture, the label at y 196 and, with a 13 px label, the slider at y 219.
            panel0.Panel1.SizeChanged += (s, e) =>
            {
                panel2.Size = new Size(panel0.Panel1.Width, panel0.Panel1.Width);

                ZoomPanelZoomLabel.Location = new Point(3, panel2.Size.Height + 10);
                ZoomPanelZoomLabelValue.Location = new Point(ZoomPanelZoomLabel.Size.Width + 3, panel2.Size.Height + 10);

                sldZoomPanel.Location = new Point(3, panel2.Size.Height + ZoomPanelZoomLabelValue.Size.Height + 20);
                sldZoomPanel.Size = new Size(panel2.Size.Width, sldZoomPanel.Size.Height);
            };
        }

        /// <summary>
        /// A missing file keeps the empty map. Duplicate ids make ToDictionary throw, and a file
        /// without Dict entries fails as well; each such exception is logged and shown as a
        /// message. A saved selection is restored only if the plugin still lists that
        /// configuration.
        /// </summary>
        void LoadMicroscopeDeviceConfig()
        {
            try
            {
                string file = Path.Combine(model.ProgramPath, "cameraMicroscopeDict.xml");
                if (File.Exists(file))
                {
                    var c = (MicroscopeDeviceConfig)Util.Serialization.DeserializeFromXML(typeof(MicroscopeDeviceConfig), file);
                    if (c != null)
                    {
                        cameraMicroscopeDict = c.Dict.ToDictionary(i => i.id, i => i.value);
                        if (_measurement.Configurations.Contains(c.SelectedConfig))
                        {
                            _measurement.SelectedConfiguration = c.SelectedConfig;
                        }
                        else
                        {
                            c.SelectedConfig = _measurement.SelectedConfiguration;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ShowErrorMessage(ex.Message, Localization.String_FailedToLoadConfig, MessageBoxButtons.OK);
                Util.Log.WriteException(ex);
            }
        }

        /// <summary>
        /// Does nothing when the plugin never loaded. Otherwise it rewrites the whole file from the
        /// map and the current selection; any exception from serializing reaches the caller, since
        /// nothing here catches it.
        /// </summary>
        void SaveMicroscopeDeviceConfig()
        {
            if (_measurement == null) return;
            var c = new MicroscopeDeviceConfig()
            {
                Dict = cameraMicroscopeDict.Select(kv => new MicroscopeDictItem() { id = kv.Key, value = kv.Value }).ToArray(),
                SelectedConfig = _measurement.SelectedConfiguration
            };
            Util.Serialization.SerializeToXML(typeof(MicroscopeDeviceConfig), c, Path.Combine(model.ProgramPath, "cameraMicroscopeDict.xml"));
        }

        /// <summary>
        /// Maps the selected configuration to the current device. With no device a message is
        /// shown, but the entry is still added with an empty name, which ConfigurationChanged later
        /// answers with the same message.
        /// </summary>
        void AddNewConfiguration()
        {
            string deviceName = model.Device != null ? model.Device.UniqueName : string.Empty;
            if (string.IsNullOrEmpty(deviceName))
            {
                ShowErrorMessage(Localization.String_NoDeviceForMicroscope, "Info", MessageBoxButtons.OK);
            }
            cameraMicroscopeDict.Add(_measurement.SelectedConfiguration, deviceName);
            SaveMicroscopeDeviceConfig();
        }

        private void ZalnevikLoad()
        {
            this.Text = @"Mikroskopie Measure";
            // Without the measurement plugin the window shows an error and closes, and the Load
            // callback stops there.
            if (_measurement == null)
            {
                ShowErrorMessage("Measurement Plugin not available.", "Error", MessageBoxButtons.OK);
                Close();
                return;
            }
            // Loading the saved selection happens before the change handlers below are attached,
            // so it does not switch devices or add entries. Test load then starts at its first
            // entry, "1s".
            LoadMicroscopeDeviceConfig();
            cboTestLoad.SelectedIndex = 0;
            UpdateMagnifactionButtons();

            // A device change rewrites the mapping of the selected configuration to the new device
            // and saves it, but only when the device has a unique name. A configuration without an
            // entry gets a new one instead.
            model.DeviceChanged += (s, ee) =>
            {
                if (closing) return;
                if (cameraMicroscopeDict.ContainsKey(_measurement.SelectedConfiguration))
                {
                    if (model.Device != null && !string.IsNullOrEmpty(model.Device.UniqueName))
                    {
                        cameraMicroscopeDict[_measurement.SelectedConfiguration] = model.Device.UniqueName;
                        SaveMicroscopeDeviceConfig();
                    }
                }
                else
                {
                    AddNewConfiguration();
                }
            };

            // Switches to the device mapped to the new configuration, or adds a mapping for it. It
            // then rebuilds the combo box and magnification buttons, and syncs the combo index;
            // FindIndex returns -1 for an unlisted configuration, which clears the selection.
            _measurement.ConfigurationChanged += (s, ee) =>
            {
                if (closing) return;
                if (cameraMicroscopeDict.ContainsKey(_measurement.SelectedConfiguration))
                {
                    string deviceName = cameraMicroscopeDict[_measurement.SelectedConfiguration];
                    if (!string.IsNullOrEmpty(deviceName))
                    {
                        _controller.OnDeviceChange(deviceName);
                    }
                    else
                    {
                        ShowErrorMessage(Localization.String_NoDeviceForMicroscope, "Info", MessageBoxButtons.OK);
                    }
                }
                else
                {
                    AddNewConfiguration();
                }
                UpdateConfigCombobox();
                UpdateMagnifactionButtons();
                int index = _measurement.Configurations.FindIndex(u => u == _measurement.SelectedConfiguration);
                if (index != cboConfigurations.SelectedIndex)
                {
                    cboConfigurations.SelectedIndex = index;
                }
            };
            // Filled before the handler is attached, so the initial fill does not write the
            // configuration back to the plugin.
            UpdateConfigCombobox();
            cboConfigurations.SelectedIndexChanged += (s, ee) =>
            {
                // Items.Clear in UpdateConfigCombobox resets the index to -1, which this guard
                // ignores; the following SelectedItem assignment then writes the same
                // configuration back.
                if (cboConfigurations.SelectedIndex >= 0)
                {
                    _measurement.SelectedConfiguration = cboConfigurations.SelectedItem.ToString();
                    UpdateMagnifactionButtons();
                }
            };
        }

        private void UpdateConfigCombobox()
        {
            cboConfigurations.Items.Clear();
            cboConfigurations.Items.AddRange(_measurement.Configurations.ToArray());
            cboConfigurations.SelectedItem = _measurement.SelectedConfiguration;
        }

        private void sldZoomPanel_Scroll(object sender, EventArgs e)
        {
            // The slider runs from 100 to 250 and is mapped to a zoom factor by the util; the
            // label shows that factor as a truncated percent.
            _panelZoom = _util.SliderToZoom(sldZoomPanel.Value);
            ZoomPanelZoomLabelValue.Text = ((int)(_panelZoom * 100)).ToString() + "%";
        }

        private volatile float _panelZoom = 1.5f;
        private volatile int _mouseX;
        private volatile int _mouseY;


        private void RenderZoomPanel(Bitmap image)
        {
            // The buffer is reused while the picture box keeps its size; a resize allocates a new
            // bitmap matching it.
            if (_zoomImage == null || _zoomImage.Width != pictureBox1.Width || _zoomImage.Height != pictureBox1.Height)
            {
                _zoomImage = new Bitmap(pictureBox1.Width, pictureBox1.Height);
            }
            lock (_zoomImage)
            {
                using (Graphics g = Graphics.FromImage(_zoomImage))
                {
                    ApplyTransform(image);
                    // The source window is the picture size divided by the zoom. Example: a 186 x
                    // 186 picture at zoom 1.5 reads a 124 x 124 window, with the mouse point at
                    // its center.
                    float width = _zoomImage.Width / _panelZoom;
                    float height = _zoomImage.Height / _panelZoom;

                    // Move mark to middle
                    float x = width / 2;
                    float y = height / 2;

                    float offX = _mouseX - x;
                    float offY = _mouseY - y;

                    // Clamps the window into the image. Example with a 640-wide image: mouse x 10
                    // gives 10 - 62 = -52, clamped to 0; mouse x 630 gives 568, and 568 + 124 =
                    // 692 >= 640, so 640 - 124 = 516.
                    if (offX < 0)
                    {
                        offX = 0;
                    }
                    else if (offX + width >= image.Width)
                    {
                        offX = image.Width - width;
                    }

                    if (offY < 0)
                    {
                        offY = 0;
                    }
                    else if (offY + height >= image.Height)
                    {
                        offY = image.Height - height;
                    }

                    int renderOffX = 0;
                    // When the image is narrower than the window, all of it is drawn and centered.
                    // Example: a 100 px wide image in a 186 px picture at zoom 1.5 is drawn 150
                    // wide at renderOffX = 93 - 75 = 18. Height is handled the same way below.
                    if (width > image.Width)
                    {
                        offX = 0;
                        width = image.Width;
                        renderOffX = _zoomImage.Width / 2 - (int)(width * _panelZoom) / 2;
                    }

                    int renderOffY = 0;
                    if (height > image.Height)
                    {
                        offY = 0;
                        height = image.Height;
                        renderOffY = _zoomImage.Height / 2 - (int)(height * _panelZoom) / 2;
                    }
                    // Nearest-neighbor sampling keeps enlarged pixels as sharp blocks, and the
                    // white clear fills any area the image does not cover.
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.Clear(DrawingColor.White);
                    g.DrawImage(image,
                        new Rectangle(renderOffX,
                        renderOffY,
                        (int)(width * _panelZoom),
                        (int)(height * _panelZoom)),
                        offX,
                        offY,
                        width,
                        height,
                        GraphicsUnit.Pixel);
                }
                // The image is reassigned only when the buffer is new; Invalidate then repaints
                // the picture box with the freshly drawn contents.
                if (pictureBox1.Image != _zoomImage)
                {
                    pictureBox1.Image = _zoomImage;
                }
            }
            pictureBox1.Invalidate();
        }

        /// <summary>
        /// Applies the live view's angle and flip flags to a bitmap, so the magnifier shows the
        /// same orientation as the main view: first the flips, then the clockwise rotation.
        /// </summary>
        private void ApplyTransform(Bitmap image)
        {
            // Both flips together equal a 180 degree turn, so at 270 they combine into a plain 90
            // degree rotation, and at 90 (below) into a 270 degree rotation.
            if (scrollZoomWindow1.Angle == 270)
            {
                if (scrollZoomWindow1.VFlip && scrollZoomWindow1.HFlip)
                {
                    image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                else if (scrollZoomWindow1.VFlip)
                {
                    image.RotateFlip(RotateFlipType.Rotate270FlipX);
                }
                else if (scrollZoomWindow1.HFlip)
                {
                    image.RotateFlip(RotateFlipType.Rotate90FlipX);
                }
                else
                {
                    image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }
            }
            else if (scrollZoomWindow1.Angle == 90)
            {
                if (scrollZoomWindow1.VFlip && scrollZoomWindow1.HFlip)
                {
                    image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }
                else if (scrollZoomWindow1.VFlip)
                {
                    image.RotateFlip(RotateFlipType.Rotate90FlipX);
                }
                else if (scrollZoomWindow1.HFlip)
                {
                    image.RotateFlip(RotateFlipType.Rotate270FlipX);
                }
                else
                {
                    image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
            }
            else
            {
                // Angle 0, 180 or any other value takes this branch. A vertical flip alone is
                // Rotate180FlipX, which equals a flip about the horizontal axis; an extra 180
                // degree turn follows only for exactly 180.
                if (scrollZoomWindow1.VFlip && scrollZoomWindow1.HFlip)
                {
                    image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
                else if (scrollZoomWindow1.VFlip)
                {
                    image.RotateFlip(RotateFlipType.Rotate180FlipX);
                }
                else if (scrollZoomWindow1.HFlip)
                {
                    image.RotateFlip(RotateFlipType.RotateNoneFlipX);
                }
                else
                {
                    image.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                }
                if (scrollZoomWindow1.Angle == 180)
                {
                    image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
            }
        }
        #endregion
        private void cmdHardnessMeasure_Click(object sender, EventArgs e)
        {
            // Selecting the hardness tool goes through the plugin; its SelectedToolTypeChanged
            // event keeps this button's check state in step.
            _measurement.SelectedToolType = PluginInterface.ToolType.Hardness;
        }

        private void cmdUndo_Click(object sender, EventArgs e)
        {
            // Each button is enabled according to whether the plugin reports that a further undo
            // (or redo, below) is possible after this one.
            cmdUndo.Enabled = _measurement.Undo();
        }

        private void cmdRedo_Click(object sender, EventArgs e)
        {
            cmdRedo.Enabled = _measurement.Redo();
        }
    }
}
