/*
 * Main window of the capture program: it hosts a ScrollZoomWindow live view, a menu bar and a
 * status bar, and hands user actions to a MainViewController and dialog work to a MainViewUtil. A
 * frame arrives through UpdateImage(ImageReadyEventArgs, int). There a parameter object starts
 * with the device pipeline text kept by UpdateOverlayParams(string), FilterList runs the filters,
 * UpdateOverlayParams fills the debug overlay under a lock, and UpdateImage(descriptor) matches
 * the overlay's visibility to the debug switch. Zoom, rotation and flip changes, whether from the
 * menu or from the live view itself, are copied into Transform and reported to the controller.
 * Plugin-facing members find or create top-level menus by name and place controls under them. The
 * model, controller, util and live view are created only outside design mode.
 */
using ImageSource;
using Rendering;
using ScrollZoomWindow;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BRARERIX.Helper;
using GraphicsGui;
using PluginInterface;
using RenbeTo.Net.Test;
using System.ComponentModel;
using System.Globalization;

namespace RenbeTo.Net
{
    /// <summary>
    /// Several members read or set controls through Invoke, so callers on other threads reach the
    /// controls on the UI thread. The frame path shares the volatile fields and updateLock with the
    /// menu handlers.
    /// </summary>
    public class SimpleMainView : Form, IMainView
    {
        /// <summary>
        /// Read on the frame path (UpdateOverlayParams, UpdateImage) and written by the Show Debug
        /// Overlay menu click. Being volatile, each thread sees the latest value without taking a
        /// lock.
        /// </summary>
        private volatile bool _denbugOverlayEnabled = false;

        /// <summary>
        /// Gets or sets the debug overlay enabled.
        /// </summary>
        /// <value>
        /// The debug overlay enabled.
        /// </value>
        public bool DebugOverlayEnabled { get { return _denbugOverlayEnabled; } set { _denbugOverlayEnabled = value; } }

        /// <summary>
        /// Last mouse position in image data coordinates, truncated to int by
        /// scrollZoomWindow1_Move and shown in lblPosition.
        /// </summary>
        private volatile int _mouseX;
        private volatile int _mouseY;
        /// <summary>
        /// Debug overlay label and its panel. Both start null and are created once, by
        /// CreateOverlayTextPanel, on the first overlay update that runs with the debug switch on.
        /// </summary>
        private MyLabel _overlay;
        private MyPanel _overlayPanel;
        /// <summary>
        /// Dialog helper; built in the constructor together with the controller, so neither exists
        /// in design mode.
        /// </summary>
        private MainViewUtil _util;
        private MainViewController _controller;
        /// <summary>
        /// Created in code by InitScrollZoomWindow rather than by the designer, and docked into
        /// scrollZoomPanel.
        /// </summary>
        private ScrollZoomWindow.ScrollZoomWindow scrollZoomWindow1;
        /// <summary>
        /// Set by the filter dialog callback in ShowFilterDialog and cleared by the next
        /// UpdateOverlayParams, which resets the profiler once for that frame.
        /// </summary>
        private volatile bool _resetProfiler = false;

        /// <summary>
        /// Snapshot of zoom, angle, flips and origin, rebuilt as a new object by each
        /// OnTransformChanged call.
        /// </summary>
        public Transform Transform { get; set; }

        /// <summary>
        /// Writes the rotation and both flips straight into the live view. Transform is rebuilt
        /// only if the live view raises one of its change events.
        /// </summary>
        public void SetLiveViewTransform(int angle, bool vflip, bool hflip)
        {
            scrollZoomWindow1.Angle = angle;
            scrollZoomWindow1.VFlip = vflip;
            scrollZoomWindow1.HFlip = hflip;
        }

        /// <summary>
        /// An empty string means no device is open. UpdateDevice enables or disables the device
        /// commands by comparing against it, and UpdateDeviceList uses it to pre-check the matching
        /// entry.
        /// </summary>
        private string _selectedDevice = string.Empty;

        /// <summary>
        /// Serialises UpdateOverlayParams, so two frames cannot build the overlay text or reset the
        /// profiler at the same time.
        /// </summary>
        private object updateLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleMainView" /> class.
        /// </summary>
        public SimpleMainView()
        {
            // Required designer runtime support.
            InitializeComponent();

            AutoScaleMode = AutoScaleMode.Font;

            // Load resources
            // Form icon
            Icon = Properties.Resources.icon;

            // model stays null in design mode. It is dereferenced only inside the second
            // DesignMode guard, so both guards must stay in agreement.
            MainViewModel model = null;
            // Design view will not proceed
            if (!DesignMode)
            {
                model = new MainViewModel();
            }

            // Behind this not needed for design, avoid exception
            if (!DesignMode)
            {
                // The controller gets this view and the model; util gets this view and the
                // controller. This order is needed because util needs the controller.
                _controller = new MainViewController(this, model);
                _util = new MainViewUtil(this, _controller);

                // Must run after the controller exists: its final OnTransformChanged call forwards
                // to _controller when that field is non-null.
                InitScrollZoomWindow();

                // Only these three culture names are recognised. Any other value leaves every
                // language item unchecked.
                if (model.SelectedLanguage == "en-US")
                {
                    cmdLangEnglisch.Checked = true;
                }
                else if (model.SelectedLanguage == "de-DE")
                {
                    cmdLangGerman.Checked = true;
                }
                else if (model.SelectedLanguage == "ja-JP")
                {
                    cmdLangJapanese.Checked = true;
                }
            }
        }


        /// <summary>
        /// Updates the property dialog.
        /// </summary>
        /// <param name="itf">The property interface.</param>
        public void UpdatePropertyDialog(PropertyInterface itf)
        {
            _util.UpdatePropertyDialog(itf);
        }

        /// <summary>
        /// Handles the LocationChanged event of the MainView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void MainView_LocationChanged(object sender, EventArgs e)
        {
            // Any exception from the controller is swallowed, so a move event never brings up an
            // error from this handler.
            try
            {
                _controller.OnLocationChanged();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the MainView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void MainView_SizeChanged(object sender, EventArgs e)
        {
            // Same pattern as LocationChanged: controller errors during a resize are discarded.
            try
            {
                _controller.OnSizeChanged();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hooked to Load by InitializeComponent.
        /// </summary>
        private void MainView_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                // Delay this until after the MainView is shown.
                BeginInvoke((MethodInvoker)(() =>
                {
                    // BeginInvoke posts the call to the message queue, so OnFormLoad runs only
                    // after the Load handler has returned.
                    _controller.OnFormLoad();
                }));
            }
        }

        private void MainView_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!DesignMode)
            {
                // Runs for every close request; e.Cancel is not touched here, so closing always
                // continues.
                _controller.OnFormClose();
            }
        }

        /// <summary>
        /// Close deferred interface
        /// </summary>
        public void CloseSequenceTimerDialog()
        {
            _util.CloseSequenceTimerDialog();
        }

        /// <summary>
        /// Shows the sequence timer dialog.
        /// </summary>
        /// <param name="process"></param>
        public void ShowSequenceTimerDialog(ImageSequenceProces process)
        {
            _util.ShowSequenceTimerDialog(process);
        }

        /// <summary>
        /// Shows the image sequence settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void ShowImageImageSequenceSettings(SequenceSettings settings)
        {
            _util.ShowImageSequenceSettings(settings);
        }

        /// <summary>
        /// Builds a new Transform from the live view's five display values. The controller is then
        /// told to read it; while _controller is null only Transform is refreshed.
        /// </summary>
        private void OnTransformChanged()
        {
            Transform = new Transform()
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

        /// <summary>
        /// Stops the preview.
        /// </summary>
        public void StopPreview()
        {
            // Stop and start only switch the live view's state; the device is not touched here.
            scrollZoomWindow1.State = ViewState.Paused;
        }

        /// <summary>
        /// Starts the preview.
        /// </summary>
        public void StartPreview()
        {
            scrollZoomWindow1.State = ViewState.Running;
        }

        public void OnLiveViewError(string message)
        {
            // Puts the live view in its error state and stores the message in the control's Name
            // property.
            scrollZoomWindow1.State = ViewState.Error;

            scrollZoomWindow1.Name = message;
        }

        /// <summary>
        /// Each part is created only while its field is null, so repeated calls reuse the same
        /// label and panel. The label is attached to the panel through its Parent property.
        /// </summary>
        private void CreateOverlayTextPanel()
        {
            if (_overlayPanel == null)
            {
                _overlayPanel = new MyPanel();
                _overlayPanel.Location = new Point(0, 0);
                // The same 2500 by 2500 size at the origin that AddLiveViewOverlayLayer gives
                // plugin panels.
                _overlayPanel.Size = new Size(2500, 2500);
                _overlayPanel.Name = "FilterOverlay";
                _overlayPanel.Layer = 1000000;
            }

            if (_overlay == null)
            {
                _overlay = new MyLabel(string.Empty);

                _overlay.Location = new Point(0, 2);
                _overlay.Visible = true;
                _overlay.Padding = new Padding(3);
                // Opaque dark grey background with white text and a one-pixel white border.
                _overlay.BackColor = Color.FromArgb(255, 64, 64, 64);
                _overlay.Color = Color.White;
                _overlay.BorderEnabled = true;
                _overlay.BorderColor = Color.FromArgb(255, 255, 255, 255);
                _overlay.BorderWidth = 1;
                _overlay.AutoSize = true;
                _overlay.Font = new Font("Arial", 8, FontStyle.Regular);
                _overlay.TextAlign = ContentAlignment.TopLeft;
                _overlay.Alpha = 1.0f;
                _overlay.Parent = _overlayPanel;
            }
        }

        /// <summary>
        /// Clears both the InStackProfiler figures and the live view's own profiling.
        /// </summary>
        public void ResetProfiler()
        {
            InStackProfiler.Reset();

            scrollZoomWindow1.ResetProfiler();
        }

        /// <summary>
        /// Builds the debug overlay text for one frame; returns at once while the debug switch is
        /// off. On a normal frame the profiler dump is appended after the lines already in param.
        /// On an error frame the profiler is reset and not dumped, but the lines already collected
        /// are still shown.
        /// </summary>
        public void UpdateOverlayParams(ImageTransformParameters param)
        {
            lock (updateLock)
            {
                if (!_denbugOverlayEnabled)
                {
                    return;
                }

                CreateOverlayTextPanel();

                // A pending reset request or an error resets the profiler before any dump. After a
                // filter change, the figures shown therefore begin afresh.
                if (_resetProfiler || param.ErrorOccured)
                {
                    _resetProfiler = false;

                    ResetProfiler();
                }

                if (!param.ErrorOccured)
                {
                    InStackProfiler.DumpThreadStack
                        ((depth, name, time, count) =>
                    {
                        // Four spaces per depth level. At depth 2 a node named Blur with time 1200
                        // and count 4 becomes eight spaces plus "[Blur] µs time=1200 cnt=4
                        // mean=300".
                        string s = "";
                        for (int i = 0; i < depth; i++)
                        {
                            s += "    ";
                        }

                        param.AddOverlayLine(s + string.Format("[{0}] µs time={1} cnt={2} mean={3}", name, time, count, (time / count)));
                    });
                }

                // Every line, the last included, ends with "\n". With no lines the label text is
                // empty.
                string text = string.Empty;
                foreach (string line in param.OverlayStrings)
                {
                    text += line + "\n";
                }
                _overlay.Text = text;
            }
        }

        /// <summary>
        /// Updates the image.
        /// </summary>
        /// <param name="image">The image.</param>
        public void UpdateImage(BRARERIX.Image.ImageDescriptor image)
        {
            // Returns when either flag is set.
            if (Disposing || IsDisposed)
            {
                // A frame can come in while the form is closing; the method stops here once
                // disposal has started or finished.
                return;
            }

            try
            {
                // Nothing happens until the overlay panel exists. From then on, each frame makes
                // the panel's visibility and the profiler's Enabled switch follow the debug flag,
                // so switching it off hides the overlay on the next frame.
                if (_overlayPanel != null)
                {
                    _overlayPanel.Visible = _denbugOverlayEnabled;

                    InStackProfiler.Enabled = _denbugOverlayEnabled;
                }

            }
            catch (ObjectDisposedException)
            {
                // sometimes form window has been disposed but some one still try to update image
            }
            catch (Exception ex)
            {
                // Errors other than disposal are logged and not rethrown, so one bad frame does
                // not stop later ones.
                Util.Log.WriteException(ex);
            }
        }

        /// <summary>
        /// Holds the latest pipeline profile text. The reference is replaced whole by
        /// UpdateOverlayParams(string) and read by the next frame, hence volatile.
        /// </summary>
        volatile string _pipelineOverlayText = string.Empty;

        /// <summary>
        /// Runs the enabled filters on the frame of the device's ImageReady event, shows their
        /// overlay text after the device pipeline's, and draws the result. frameTimeMicroseconds,
        /// the expected time between frames, is not needed for drawing.
        /// </summary>
        public void UpdateImage(ImageReadyEventArgs e, int frameTimeMicroseconds)
        {
            // Source is null when no device is open. The pipeline text becomes the first overlay
            // line, any lines the filters add come after it, and the profiler dump comes last.
            var param = new ImageTransformParameters(_controller.Model.Device?.Source);
            param.AddOverlayLine(_pipelineOverlayText);
            var image = FilterList.NotifyNewImage(e.Image, param);
            // The overlay is built from the same param the filters just used, before the image
            // call syncs its visibility.
            UpdateOverlayParams(param);
            UpdateImage(image);
        }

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
            scrollZoomWindow1.State = ViewState.Live;
        }

        /// <summary>
        /// The device's SmoothMotion switch; the live view draws every frame as it comes either
        /// way.
        /// </summary>
        public bool SmoothMotionEnabled { set { } }

        /// <summary>
        /// Both conversions forward to the live view, so controller and plugins use the same
        /// mapping as the mouse position in the status bar.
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
        /// The property values below are set before ZoomChanged and DisplayParamsChanged are
        /// subscribed, so the closing OnTransformChanged call is needed to build the first
        /// Transform.
        /// </summary>
        private void InitScrollZoomWindow()
        {
            if (DesignMode)
            {
                return;
            }

            scrollZoomWindow1 = new ScrollZoomWindow.ScrollZoomWindow();

            // 
            // scrollZoomWindow1
            // 
            scrollZoomWindow1.Dock = System.Windows.Forms.DockStyle.Fill;
            scrollZoomWindow1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            scrollZoomWindow1.Name = "scrollZoomWindow1";
            scrollZoomWindow1.Angle = 0;
            scrollZoomWindow1.ControlEnable = false;
            scrollZoomWindow1.HFlip = false;
            scrollZoomWindow1.SnapSize = new System.Drawing.Size(0, 0);
            scrollZoomWindow1.TabIndex = 43;
            scrollZoomWindow1.VFlip = false;
            // The live view starts with a zoom factor of 50.
            scrollZoomWindow1.ZoomFactor = 50F;
            scrollZoomPanel.Controls.Add(scrollZoomWindow1);

            scrollZoomWindow1.ZoomChanged += new EventHandler(scrollZoomWindow1_ZoomChanged);
            // Start is called after ZoomChanged is subscribed but before the other handlers,
            // including DisplayParamsChanged, are attached.
            scrollZoomWindow1.Start();
            scrollZoomWindow1.DisplayParamsChanged += new EventHandler(scrollZoomWindow1_DisplayParamsChanged);
            scrollZoomWindow1.OverlayUpdate += scrollZoomWindow1_OverlayUpdate;
            scrollZoomWindow1.MouseClick += new MouseEventHandler(scrollZoomWindow1_MouseClick);
            scrollZoomWindow1.MouseDoubleClick += new MouseEventHandler(scrollZoomWindow1_MouseDoubleClick);
            scrollZoomWindow1.MouseDown += new MouseEventHandler(scrollZoomWindow1_MouseDown);
            scrollZoomWindow1.MouseUp += new MouseEventHandler(scrollZoomWindow1_MouseUp);
            scrollZoomWindow1.MouseMove += new MouseEventHandler(scrollZoomWindow1_Move);
            scrollZoomWindow1.KeyDown += scrollZoomWindow1_KeyDown;
            scrollZoomWindow1.KeyUp += scrollZoomWindow1_KeyUp;

            OnTransformChanged();
        }

        /// <summary>
        /// Refreshes Transform and clears the zoom-slider flag through UpdateZoomSlider(false).
        /// </summary>
        private void scrollZoomWindow1_DisplayParamsChanged(object sender, EventArgs e)
        {
            OnTransformChanged();
            UpdateZoomSlider(false);
        }

        private void scrollZoomWindow1_KeyUp(object sender, KeyEventArgs e)
        {
            _controller.OnKeyUp(e);
        }

        private void scrollZoomWindow1_KeyDown(object sender, KeyEventArgs e)
        {
            _controller.OnKeyDown(e);
        }

        private void scrollZoomWindow1_Move(object sender, MouseEventArgs e)
        {
            // Converts the window pixel to data coordinates and truncates toward zero. A data
            // point of (12.7, 3.2) shows "X, Y = 12, 3".
            PointF p = scrollZoomWindow1.DataPointFromWindowPoint(new PointF(e.X, e.Y));
            _mouseX = (int)p.X;
            _mouseY = (int)p.Y;

            lblPosition.Text = "X, Y = " + _mouseX + ", " + _mouseY;

            // The status bar is updated before the controller sees the move.
            _controller.OnMouseMove(e);
        }

        private void scrollZoomWindow1_MouseUp(object sender, MouseEventArgs e)
        {
            _controller.OnMouseUp(e);
        }

        private void scrollZoomWindow1_MouseDown(object sender, MouseEventArgs e)
        {
            _controller.OnMouseDown(e);
        }

        private void scrollZoomWindow1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            _controller.OnMouseDoubleClick(e);
        }

        private void scrollZoomWindow1_MouseClick(object sender, MouseEventArgs e)
        {
            _controller.OnMouseClick(e);
        }

        private void scrollZoomWindow1_OverlayUpdate(object sender, ScrollZoomWindow.ScrollZoomWindow.OverlayUpdateEventArgs e)
        {
            // Call the plugin's render event first.
            _controller.OnRenderOverlay(new RenderOverlayEventArgs(e.Renderer));

            // Drawn after the controller's overlay, so the snap animation is painted over whatever
            // the plugins render.
            RenderAwesomeSnapAnimation(e.Renderer);
        }

        private void cmdSaveToSequence_Click_1(object sender, EventArgs e)
        {
            _controller.SaveToSequence();
        }

        private void cmdSequenceTimer_Click_1(object sender, EventArgs e)
        {
            _controller.ShowSequenceTimerDialog();
        }

        private void cmdSequenceSettings_Click_1(object sender, EventArgs e)
        {
            ShowImageImageSequenceSettings(_controller.Model.SequenceSettings);
        }

        private void RenderAwesomeSnapAnimation(IRenderer renderer)
        {
            // Util draws with the renderer and reads the live view it is given.
            _util.RenderAwesomeSnapAnimation(renderer, scrollZoomWindow1);
        }

        private void scrollZoomWindow1_ZoomChanged(object sender, EventArgs e)
        {
            OnTransformChanged();
        }

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _util.ShowpropertyDialog(_controller.Model.Device);
        }

        private void snapImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _controller.OnSnapImage();
        }


        /// <summary>
        /// The four strings are passed by reference, so values util changes reach the caller.
        /// </summary>
        public DialogResult ShowDeviceDialog(VideoCaptureDevice device, ref string fmt, ref string fps, ref string videoNorm, ref string inputChannel)
        {
            return _util.ShowDeviceDialog(device, ref fmt, ref fps, ref videoNorm, ref inputChannel);
        }

        /// <summary>
        /// Stores the name and enables every device command for any non-empty name; an empty name
        /// disables them all.
        /// </summary>
        public void UpdateDevice(string name)
        {
            _selectedDevice = name;

            bool deviceOpened = _selectedDevice != string.Empty;
            {
                cmdDeviceProperties.Enabled = deviceOpened;
                cmdSnapImage.Enabled = deviceOpened;

                cmdSnapImage.Enabled = deviceOpened;
                cmdDeviceProperties.Enabled = deviceOpened;

                cmdSaveToSequence.Enabled = deviceOpened;
                cmdSequenceTimer.Enabled = deviceOpened;
                cmdSequenceSettings.Enabled = deviceOpened;

                cmdZoomIn.Enabled = deviceOpened;
                cmdZoomOut.Enabled = deviceOpened;
                cmdFixZoom.Enabled = deviceOpened;
                cmdRotateLeft.Enabled = deviceOpened;
                cmdRotateRight.Enabled = deviceOpened;
                cmdHFlip.Enabled = deviceOpened;
                cmdVFlip.Enabled = deviceOpened;
                cmdShowHistogram.Enabled = deviceOpened;
            }
        }

        public void UpdateDeviceInfo(string device, string videoformat, string framerate)
        {
            lblDevice.Text = device;
            lblVideoformat.Text = videoformat;
            lblFramerate.Text = framerate;
        }

        public void SelectDevice()
        {
            _util.SelectDevice();
        }

        /// <summary>
        /// Copy of the latest device names; the menu below is built from it.
        /// </summary>
        List<string> _deviceList;
        public void UpdateDeviceList(IEnumerable<string> devices)
        {
            // Each call clears the submenu and rebuilds it from scratch.
            _deviceList = devices.ToList();
            cmdDevice.DropDownItems.Clear();
            foreach (string name in _deviceList)
            {
                var subItem = new ToolStripMenuItem();
                subItem.Text = name;
                subItem.Visible = true;
                // foreach makes a new subItem variable on each pass, so each click handler refers
                // to its own item.
                subItem.Click += (sender, e) =>
                {
                    try
                    {
                        // The try/catch keeps the click going if an entry is not a
                        // ToolStripMenuItem, since the cast in the foreach would throw.
                        foreach (ToolStripMenuItem x in cmdDevice.DropDownItems)
                        {
                            x.Checked = false;
                        }
                    }
                    catch
                    {
                    }

                    subItem.Checked = true;
                    subItem.CheckOnClick = true;

                    // The controller receives the entry's text, which is the device name from the
                    // list.
                    _controller.OnDeviceChange(subItem.Text);
                };

                // Marks the device currently open, so after a rebuild the check mark stays on the
                // same name.
                if ((_controller != null) && (_selectedDevice == name))
                {
                    subItem.Checked = true;
                }
                cmdDevice.DropDownItems.Add(subItem);
            }
        }

        public DialogResult ShowErrorMessage(string message, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            return _util.ShowErrorMessage(message, caption, buttons);
        }

        public DialogResult ShowSaveImageDialog(ref string filename)
        {
            return _util.ShowSaveImageDialog(ref filename);
        }

        public void RemoveMenuItem(string itemName)
        {
        }

        // MenuItem
        private DevComponents.DotNetBar.ButtonItem FindMenuItem(string itemName)
        {
            return null;
        }

        private DevComponents.DotNetBar.RibbonPanel FindMenuPanel(string tabName)
        {
            return null;
        }

        /// <param name="itemName"></param>
        /// <param name="enabled"></param>
        public void SetMenuItemEnabled(string itemName, bool enabled)
        {
            if (Created && !IsDisposed)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    DevComponents.DotNetBar.ButtonItem b = FindMenuItem(itemName);
                    if (b != null)
                    {
                        b.Enabled = enabled;
                    }
                }));
            }
        }

        /// <param name="itemName"></param>
        /// <param name="enabled"></param>
        public void SetMenuEnabled(string itemName, bool enabled)
        {
            if (Created && !IsDisposed)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    DevComponents.DotNetBar.RibbonPanel b = FindMenuPanel(itemName);
                    if (b != null)
                    {
                        b.Enabled = enabled;
                    }
                }));
            }
        }

        public void ClearMenu(string tabName, string groupName)
        {
        }

        public T GetMenuControl<T>(string tabName, string groupName, string controlName) where T: DevComponents.DotNetBar.BaseItem
        {
            return default(T);
        }

        /// <summary>
        /// Find-or-create by Name in the given menu's drop-down; a new item gets the name as both
        /// Name and Text.
        /// </summary>
        private ToolStripMenuItem GetRibbonGroupBar(ToolStripMenuItem panel, string name)
        {
            ToolStripMenuItem found = panel.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(p => p.Name == name);

            if (found == null)
            {
                found = new ToolStripMenuItem();
                panel.DropDownItems.Add(found);
                found.Text = name;
                found.Name = name;
            }

            return found;
        }

        /// <summary>
        /// Find-or-create among the top-level menus by Name. "ribbonTabFilter" returns the
        /// designer's Filter menu, while an unknown name such as "Tools" adds a new top-level menu
        /// with that text.
        /// </summary>
        private ToolStripMenuItem GetRibbonTabPanel(string name)
        {
            ToolStripMenuItem found = ribbonControl1.Items.OfType<ToolStripMenuItem>().FirstOrDefault(ctrl => ctrl.Name == name);

            if (found == null)
            {
                found = new ToolStripMenuItem();
                found.Name = name;
                found.Text = name;
                found.Visible = true;
                ribbonControl1.Items.Add(found);
            }

            return found;
        }

        public Panel GetMenuPanel(string tabName, string groupName, string controlName)
        {
            return null;
        }

        public Panel AddMenuPanel(string tabName, string groupName, string controlName)
        {
            return GetMenuPanel(tabName, groupName, controlName);
        }

        /// <summary>
        /// The tab alone decides placement; groupName is not consulted. A ToolStripMenuItem under
        /// the tab with the same Name is removed first.
        /// </summary>
        public IMenuTextBox AddMenuTextBox(string tabName, string groupName, string controlName)
        {
            ToolStripMenuItem tab = GetRibbonTabPanel(tabName);

            ToolStripMenuItem foundControl = tab.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => c.Name == controlName);
            if (foundControl != null)
            {
                tab.DropDownItems.Remove(foundControl);
            }

            // Activator calls the type's constructor that takes the control name as a string; it
            // throws if that constructor is missing.
            var button = (Test.MenuTextBox)Activator.CreateInstance(typeof(Test.MenuTextBox), controlName);
            if (button != null)
            {
                button.Enabled = true;
                return button;
            }

            return null;
        }

        public IMenuLabel AddMenuLabel(string tabName, string groupName, string controlName)
        {
            ToolStripMenuItem tab = GetRibbonTabPanel(tabName);

            ToolStripMenuItem foundControl = tab.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => c.Name == controlName);
            if (foundControl != null)
            {
                tab.DropDownItems.Remove(foundControl);
            }

            var button = (Test.MenuLabel)Activator.CreateInstance(typeof(Test.MenuLabel), controlName);
            if (button != null)
            {
                button.Enabled = true;
                return button;
            }

            return null;
        }

        /// <summary>
        /// Same removal step as the other Add methods; the control's MenuItem, not the control
        /// itself, goes into the tab's drop-down.
        /// </summary>
        public IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName)
        {
            ToolStripMenuItem tab = GetRibbonTabPanel(tabName);

            ToolStripMenuItem foundControl = tab.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => c.Name == controlName);
            if (foundControl != null)
            {
                tab.DropDownItems.Remove(foundControl);
            }

            var button = (Test.MenuListButton)Activator.CreateInstance(typeof(Test.MenuListButton), controlName);
            if (button != null)
            {
                button.Enabled = true;
                tab.DropDownItems.Add(button.MenuItem);
                return button;
            }

            return null;
        }

        public MenuAbsoluteSliderButton AddMenuButtonAbsoluteSlider(string tabName, string groupName, string controlName)
        {
            return GetMenuControl<MenuAbsoluteSliderButton>(tabName, groupName, controlName);
        }

        public MenuSliderButton AddMenuButtonSlider(string tabName, string groupName, string controlName)
        {
            return GetMenuControl<MenuSliderButton>(tabName, groupName, controlName);
        }

        public IMenuButton AddMenuButton(string tabName, string groupName, string controlName)
        {
            ToolStripMenuItem tab = GetRibbonTabPanel(tabName);

            ToolStripMenuItem foundControl = tab.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => c.Name == controlName);
            if (foundControl != null)
            {
                tab.DropDownItems.Remove(foundControl);
            }

            var button = (Test.MenuButton)Activator.CreateInstance(typeof(Test.MenuButton), controlName);
            if (button != null)
            {
                button.Enabled = true;
                tab.DropDownItems.Add(button.MenuItem);
                return button;
            }

            return null;
        }

        /// <summary>
        /// Unlike the button methods, the control object itself is added to the drop-down.
        /// </summary>
        public IMenuComboBox AddMenuComboBox(string tabName, string groupName, string controlName)
        {
            ToolStripMenuItem tab = GetRibbonTabPanel(tabName);

            ToolStripMenuItem foundControl = tab.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => c.Name == controlName);
            if (foundControl != null)
            {
                tab.DropDownItems.Remove(foundControl);
            }

            var button = (Test.MenuComboBox)Activator.CreateInstance(typeof(Test.MenuComboBox), controlName);
            if (button != null)
            {
                button.Enabled = true;
                tab.DropDownItems.Add(button);
                return button;
            }

            return null;
        }

        public IMenuContainer AddMenuContainer(string tabName, string groupName, string controlName)
        {
            ToolStripMenuItem tab = GetRibbonTabPanel(tabName);

            ToolStripMenuItem foundControl = tab.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => c.Name == controlName);
            if (foundControl != null)
            {
                tab.DropDownItems.Remove(foundControl);
            }

            var button = (Test.MenuContainer)Activator.CreateInstance(typeof(Test.MenuContainer), controlName);
            if (button != null)
            {
                button.Enabled = true;
                tab.DropDownItems.Add(button);
                return button;
            }

            return null;
        }

        public IMenuCheckBox AddMenuCheckBox(string tabName, string groupName, string controlName)
        {
            ToolStripMenuItem tab = GetRibbonTabPanel(tabName);

            ToolStripMenuItem foundControl = tab.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => c.Name == controlName);
            if (foundControl != null)
            {
                tab.DropDownItems.Remove(foundControl);
            }

            var button = (Test.MenuCheckBox)Activator.CreateInstance(typeof(Test.MenuCheckBox), controlName);
            if (button != null)
            {
                button.Enabled = true;
                tab.DropDownItems.Add(button);
                return button;
            }

            return null;
        }

        /// <summary>
        /// Each call returns a new panel with the caller's layer; it is not attached to any parent
        /// here.
        /// </summary>
        public MyPanel AddLiveViewOverlayLayer(int layer)
        {
            return new MyPanel() { Location = new Point(0, 0), Size = new Size(2500, 2500), Layer = layer };
        }

        // Filters

        private IImageTransform[] _filters;

        /// <summary>
        /// Keeps the first two Filter items (Show Dialog and Show Debug Overlay) and drops
        /// everything after them, old filter entries included. It then adds a separator and one
        /// check-on-click item per filter, tagged with that filter. The Filter menu must hold at
        /// least two items, or the indexing throws.
        /// </summary>
        public void SetInstalledFilters(IEnumerable<IImageTransform> filters)
        {
            _filters = filters.ToArray();

            ToolStripItem first = ribbonTabFilter.DropDownItems[0];
            ToolStripItem second = ribbonTabFilter.DropDownItems[1];
            ribbonTabFilter.DropDownItems.Clear();

            ribbonTabFilter.DropDownItems.Add(first);
            ribbonTabFilter.DropDownItems.Add(second);
            ribbonTabFilter.DropDownItems.Add(new ToolStripSeparator());

            ribbonTabFilter.DropDownItemClicked += new ToolStripItemClickedEventHandler(ribbonTabFilter_DropDownItemClicked);

            for (int i = 0; i < _filters.Length; i++)
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                item.Text = _filters[i].Name;
                item.CheckOnClick = true;
                // The tag is how the click handler and the dialog callback find the filter behind
                // an item. Items start unchecked whatever the filter's Enabled state.
                item.Tag = _filters[i];

                ribbonTabFilter.DropDownItems.Add(item);
            }
        }

        private void cmdFilterDlgShow_Click_1(object sender, EventArgs e)
        {
            // Always opens the dialog on the first installed filter; without one, no dialog opens.
            ShowFilterDialog(_filters?.FirstOrDefault());
        }

        private void ribbonTabFilter_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Every item in the Filter drop-down comes through here, including separators, which
            // are no ToolStripMenuItem.
            ToolStripMenuItem item = e.ClickedItem as ToolStripMenuItem;

            // Only filter items carry an IImageTransform tag. The dialog and debug-overlay items
            // and the separators have a null tag and are ignored below.
            var tag = (IImageTransform)(item?.Tag);

            if (_filters != null)
            {
                if (_filters.Length > 0)
                {
                    if (tag != null)
                    {
                        // Enabled becomes the inverse of the check mark as read in this handler,
                        // so an item read as unchecked turns its filter on.
                        tag.Enabled = !item.Checked;

                        _util.UpdateFilterDialog(tag);

                        // The dialog command is enabled once a filter has been toggled.
                        cmdFilterDlgShow.Enabled = true;
                    }
                }
            }
        }

        public void ShowFilterDialog(IImageTransform filter)
        {
            // Util calls the lambda with the current filter. It walks a copied list of the menu
            // items and sets each tagged item's check mark from the first installed filter with
            // the same Name. Items without a tag find no filter and are left alone. The profiler
            // is then reset on the next frame.
            _util.ShowFilterDialog(_filters, filter, (currentFilter) =>
            {
                foreach (ToolStripMenuItem item in ribbonTabFilter.DropDownItems.OfType<ToolStripMenuItem>().ToList())
                {
                    IImageTransform f = _filters.FirstOrDefault(f2 => item.Tag != null &&
                                ((IImageTransform)item.Tag).Name == f2.Name);

                    if (f != null)
                    {
                        item.Checked = f.Enabled;
                    }
                }
                _resetProfiler = true;
            });
        }

        public void CloseFilterDialog()
        {
            _util.CloseFilterDialog();
        }

        private void cmdSnapImage_Click(object sender, EventArgs e)
        {
            _controller.OnSnapImage();
        }

        private void cmdDeviceProperties_Click(object sender, EventArgs e)
        {
            ShowpropertyDialog();
        }

        private void cmdZoomIn_Click_1(object sender, EventArgs e)
        {
            // Steps are additive, not multiplicative: 1.0 becomes 1.25, then 1.5.
            scrollZoomWindow1.ZoomFactor = scrollZoomWindow1.ZoomFactor + 0.25f;
        }

        private bool _zoomIsFixed = false;

        private void cmdZoomOut_Click_1(object sender, EventArgs e)
        {
            scrollZoomWindow1.ZoomFactor = scrollZoomWindow1.ZoomFactor - 0.25f;
        }

        private void cmdFixZoom_Click_1(object sender, EventArgs e)
        {
            // Alternates on each click. The first click sets 1.0 and marks zoom as fixed; the next
            // sets 0.0000001f and clears the mark.
            scrollZoomWindow1.ZoomFactor = (_zoomIsFixed) ? 0.0000001f : 1.0f;
            _zoomIsFixed = !_zoomIsFixed;
        }

        private void cmdRotateLeft_Click_1(object sender, EventArgs e)
        {
            // Adding 270 modulo 360 turns 90 degrees left while keeping the value non-negative: 0
            // becomes 270, and 90 becomes 0.
            scrollZoomWindow1.Angle = (scrollZoomWindow1.Angle + 270) % 360;
        }

        private void cmdRotateRight_Click_1(object sender, EventArgs e)
        {
            // 270 becomes 0, and 0 becomes 90.
            scrollZoomWindow1.Angle = (scrollZoomWindow1.Angle + 90) % 360;
        }

        private void cmdHFlip_Click_1(object sender, EventArgs e)
        {
            scrollZoomWindow1.HFlip = !scrollZoomWindow1.HFlip;
        }

        private void cmdVFlip_Click_1(object sender, EventArgs e)
        {
            scrollZoomWindow1.VFlip = !scrollZoomWindow1.VFlip;
        }

        private void cmdShowHistogram_Click(object sender, EventArgs e)
        {
            _util.ShowHistogramDialog();
        }

        public void ShowpropertyDialog()
        {
            _util.ShowpropertyDialog(_controller.Model.Device);
        }

        public void UpdatePropertyDialog()
        {
            _util.UpdatePropertyDialog();
        }

        public void UpdatePropertyDialog(PropertyID id)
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
        /// The getter reads only the snap command, on the UI thread through a synchronous Invoke.
        /// The setter also switches the save-to-sequence command and is skipped while the form has
        /// no live handle.
        /// </summary>
        public bool SnapButtonEnabled
        {
            get
            {
                bool val = false;
                Invoke((MethodInvoker)(() =>
                {
                    val = cmdSnapImage.Enabled;
                }));

                return val;
            }

            set
            {
                if (Created && !IsDisposed)
                {
                    Invoke((MethodInvoker)(() =>
                    {
                        cmdSnapImage.Enabled = value;
                        cmdSaveToSequence.Enabled = value;
                    }));
                }
            }
        }

        /// <summary>
        /// Same Invoke pattern as SnapButtonEnabled, for the device properties command alone.
        /// </summary>
        public bool DeviceSettingsButtonEnabled
        {
            get
            {
                bool val = false;
                Invoke((MethodInvoker)(() =>
                {
                    val = cmdDeviceProperties.Enabled;
                }));

                return val;
            }

            set
            {
                if (Created && !IsDisposed)
                {
                    Invoke((MethodInvoker)(() =>
                    {
                        cmdDeviceProperties.Enabled = value;
                    }));
                }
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
        /// The name is handed to util's StartSnap.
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

        private void cmdShowHistogram_Click_1(object sender, EventArgs e)
        {
            _util.ShowHistogramDialog();
        }

        private void cmdFilterDlgShow_Click(object sender, EventArgs e)
        {
            ShowFilterDialog(_filters?.FirstOrDefault());
        }

        private void chkFilterShowDebug_Click(object sender, EventArgs e)
        {
            // With CheckOnClick set, Checked already shows the new state when Click is raised. The
            // next frame then shows or hides the overlay and turns the profiler on or off.
            _denbugOverlayEnabled = chkFilterShowDebug.Checked;
        }

        /// <summary>
        /// Written by UpdateZoomSlider; the DisplayParamsChanged handler sets it to false.
        /// </summary>
        private volatile bool _updateZoomSlider = false;
        private void UpdateZoomSlider(bool val = true)
        {
            _updateZoomSlider = val;
        }

        private void buttonFile_Click(object sender, EventArgs e)
        {
            _controller.OnShowHelp();
        }

        private void ribbonControl1_ExpandedChanged(object sender, EventArgs e)
        {
        }

        private void toolDeviceSettings_Click(object sender, EventArgs e)
        {
            ShowpropertyDialog();
        }

        private void cmdSnapTool_Click(object sender, EventArgs e)
        {
            _controller.OnSnapImage();
        }

        /// <returns>DialogResult.Yes: restart, DialogResult.No, DialogResult.Cancel</returns>
        public DialogResult ShowLangRestartDialog()
        {
            return _util.ShowLangRestartDialog();
        }

        private void ctrlToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void UncheckLanguageItems()
        {
            // The try/catch keeps going if an entry in the language menu cannot be cast to
            // ToolStripMenuItem.
            try
            {
                foreach (ToolStripMenuItem x in cmdLanguage.DropDownItems)
                {
                    x.Checked = false;
                }
            }
            catch
            {
            }

        }
        private void germanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UncheckLanguageItems();
            // These items have CheckOnClick set, so the click toggles them first. Setting Checked
            // afterwards keeps a re-clicked language checked.
            cmdLangGerman.Checked = true;
            // The controller receives the matching CultureInfo; the same three names are checked
            // in the constructor.
            _controller.OnSetLanguage(new CultureInfo("de-DE"));
        }

        private void englischToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UncheckLanguageItems();
            cmdLangEnglisch.Checked = true;
            _controller.OnSetLanguage(new CultureInfo("en-US"));
        }

        private void japaneseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UncheckLanguageItems();
            cmdLangJapanese.Checked = true;
            _controller.OnSetLanguage(new CultureInfo("ja-JP"));
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit Dispose, not from a finaliser.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ribbonControl1 = new System.Windows.Forms.MenuStrip();
            this.ribbonTabDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdDeviceProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdSnapImage = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ribbonTabCapture = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdSaveToSequence = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdSequenceTimer = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdSequenceSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.ribbonTabView = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdZoomIn = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdZoomOut = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdFixZoom = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdRotateLeft = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdRotateRight = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdHFlip = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdVFlip = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdShowHistogram = new System.Windows.Forms.ToolStripMenuItem();
            this.ribbonTabFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdFilterDlgShow = new System.Windows.Forms.ToolStripMenuItem();
            this.chkFilterShowDebug = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdLanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdLangGerman = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdLangEnglisch = new System.Windows.Forms.ToolStripMenuItem();
            this.cmdLangJapanese = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblDevice = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblVideoformat = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblFramerate = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblPosition = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblColor = new System.Windows.Forms.ToolStripStatusLabel();
            this.scrollZoomPanel = new System.Windows.Forms.Panel();
            this.ribbonControl1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ribbonControl1
            // 
            this.ribbonControl1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ribbonTabDevice,
            this.ribbonTabCapture,
            this.ribbonTabView,
            this.ribbonTabFilter,
            this.helpToolStripMenuItem});
            this.ribbonControl1.Location = new System.Drawing.Point(0, 0);
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.Size = new System.Drawing.Size(621, 24);
            this.ribbonControl1.TabIndex = 0;
            this.ribbonControl1.Text = "menuStrip1";
            // 
            // ribbonTabDevice
            // 
            this.ribbonTabDevice.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdDevice,
            this.cmdDeviceProperties,
            this.cmdSnapImage,
            this.toolStripSeparator1});
            this.ribbonTabDevice.Name = "ribbonTabDevice";
            this.ribbonTabDevice.Size = new System.Drawing.Size(54, 20);
            this.ribbonTabDevice.Text = "Device";
            // 
            // cmdDevice
            // 
            this.cmdDevice.Image = global::RenbeTo.Net.Properties.Resources.device;
            this.cmdDevice.Name = "cmdDevice";
            this.cmdDevice.Size = new System.Drawing.Size(145, 22);
            this.cmdDevice.Text = "Devices";
            // 
            // cmdDeviceProperties
            // 
            this.cmdDeviceProperties.Image = global::RenbeTo.Net.Properties.Resources.Settings;
            this.cmdDeviceProperties.Name = "cmdDeviceProperties";
            this.cmdDeviceProperties.Size = new System.Drawing.Size(145, 22);
            this.cmdDeviceProperties.Text = "Properties";
            this.cmdDeviceProperties.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
            // 
            // cmdSnapImage
            // 
            this.cmdSnapImage.Image = global::RenbeTo.Net.Properties.Resources.snap;
            this.cmdSnapImage.Name = "cmdSnapImage";
            this.cmdSnapImage.Size = new System.Drawing.Size(145, 22);
            this.cmdSnapImage.Text = "Snap Image...";
            this.cmdSnapImage.Click += new System.EventHandler(this.snapImageToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(142, 6);
            // 
            // ribbonTabCapture
            // 
            this.ribbonTabCapture.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdSaveToSequence,
            this.cmdSequenceTimer,
            this.cmdSequenceSettings});
            this.ribbonTabCapture.Name = "ribbonTabCapture";
            this.ribbonTabCapture.Size = new System.Drawing.Size(61, 20);
            this.ribbonTabCapture.Text = "Capture";
            // 
            // cmdSaveToSequence
            // 
            this.cmdSaveToSequence.Image = global::RenbeTo.Net.Properties.Resources.snap;
            this.cmdSaveToSequence.Name = "cmdSaveToSequence";
            this.cmdSaveToSequence.Size = new System.Drawing.Size(170, 22);
            this.cmdSaveToSequence.Text = "Snap Image";
            this.cmdSaveToSequence.Click += new System.EventHandler(this.cmdSaveToSequence_Click_1);
            // 
            // cmdSequenceTimer
            // 
            this.cmdSequenceTimer.Image = global::RenbeTo.Net.Properties.Resources.timer_big;
            this.cmdSequenceTimer.Name = "cmdSequenceTimer";
            this.cmdSequenceTimer.Size = new System.Drawing.Size(170, 22);
            this.cmdSequenceTimer.Text = "Sequence Timer";
            this.cmdSequenceTimer.Click += new System.EventHandler(this.cmdSequenceTimer_Click_1);
            // 
            // cmdSequenceSettings
            // 
            this.cmdSequenceSettings.Image = global::RenbeTo.Net.Properties.Resources.save_to_sequence;
            this.cmdSequenceSettings.Name = "cmdSequenceSettings";
            this.cmdSequenceSettings.Size = new System.Drawing.Size(170, 22);
            this.cmdSequenceSettings.Text = "Sequence Settings";
            this.cmdSequenceSettings.Click += new System.EventHandler(this.cmdSequenceSettings_Click_1);
            // 
            // ribbonTabView
            // 
            this.ribbonTabView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdZoomIn,
            this.cmdZoomOut,
            this.cmdFixZoom,
            this.toolStripSeparator2,
            this.cmdRotateLeft,
            this.cmdRotateRight,
            this.toolStripSeparator3,
            this.cmdHFlip,
            this.cmdVFlip,
            this.cmdShowHistogram});
            this.ribbonTabView.Name = "ribbonTabView";
            this.ribbonTabView.Size = new System.Drawing.Size(44, 20);
            this.ribbonTabView.Text = "View";
            // 
            // cmdZoomIn
            // 
            this.cmdZoomIn.Image = global::RenbeTo.Net.Properties.Resources.ZoomIn2;
            this.cmdZoomIn.Name = "cmdZoomIn";
            this.cmdZoomIn.Size = new System.Drawing.Size(162, 22);
            this.cmdZoomIn.Text = "Zoom In";
            this.cmdZoomIn.Click += new System.EventHandler(this.cmdZoomIn_Click_1);
            // 
            // cmdZoomOut
            // 
            this.cmdZoomOut.Image = global::RenbeTo.Net.Properties.Resources.ZoomOut2;
            this.cmdZoomOut.Name = "cmdZoomOut";
            this.cmdZoomOut.Size = new System.Drawing.Size(162, 22);
            this.cmdZoomOut.Text = "Zoom Out";
            this.cmdZoomOut.Click += new System.EventHandler(this.cmdZoomOut_Click_1);
            // 
            // cmdFixZoom
            // 
            this.cmdFixZoom.Image = global::RenbeTo.Net.Properties.Resources.Zoom100_3;
            this.cmdFixZoom.Name = "cmdFixZoom";
            this.cmdFixZoom.Size = new System.Drawing.Size(162, 22);
            this.cmdFixZoom.Text = "100%";
            this.cmdFixZoom.Click += new System.EventHandler(this.cmdFixZoom_Click_1);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(159, 6);
            // 
            // cmdRotateLeft
            // 
            this.cmdRotateLeft.Image = global::RenbeTo.Net.Properties.Resources.rotate_ccw2;
            this.cmdRotateLeft.Name = "cmdRotateLeft";
            this.cmdRotateLeft.Size = new System.Drawing.Size(162, 22);
            this.cmdRotateLeft.Text = "Rotate left";
            this.cmdRotateLeft.Click += new System.EventHandler(this.cmdRotateLeft_Click_1);
            // 
            // cmdRotateRight
            // 
            this.cmdRotateRight.Image = global::RenbeTo.Net.Properties.Resources.rotate_cw2;
            this.cmdRotateRight.Name = "cmdRotateRight";
            this.cmdRotateRight.Size = new System.Drawing.Size(162, 22);
            this.cmdRotateRight.Text = "Rotate right";
            this.cmdRotateRight.Click += new System.EventHandler(this.cmdRotateRight_Click_1);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(159, 6);
            // 
            // cmdHFlip
            // 
            this.cmdHFlip.Image = global::RenbeTo.Net.Properties.Resources.hflip3;
            this.cmdHFlip.Name = "cmdHFlip";
            this.cmdHFlip.Size = new System.Drawing.Size(162, 22);
            this.cmdHFlip.Text = "Horizontal flip";
            this.cmdHFlip.Click += new System.EventHandler(this.cmdHFlip_Click_1);
            // 
            // cmdVFlip
            // 
            this.cmdVFlip.Image = global::RenbeTo.Net.Properties.Resources.vflip2;
            this.cmdVFlip.Name = "cmdVFlip";
            this.cmdVFlip.Size = new System.Drawing.Size(162, 22);
            this.cmdVFlip.Text = "Vertical flip";
            this.cmdVFlip.Click += new System.EventHandler(this.cmdVFlip_Click_1);
            // 
            // cmdShowHistogram
            // 
            this.cmdShowHistogram.Image = global::RenbeTo.Net.Properties.Resources.histogram;
            this.cmdShowHistogram.Name = "cmdShowHistogram";
            this.cmdShowHistogram.Size = new System.Drawing.Size(162, 22);
            this.cmdShowHistogram.Text = "Show Histogram";
            this.cmdShowHistogram.Click += new System.EventHandler(this.cmdShowHistogram_Click);
            // 
            // ribbonTabFilter
            // 
            this.ribbonTabFilter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdFilterDlgShow,
            this.chkFilterShowDebug,
            this.toolStripSeparator4});
            this.ribbonTabFilter.Name = "ribbonTabFilter";
            this.ribbonTabFilter.Size = new System.Drawing.Size(45, 20);
            this.ribbonTabFilter.Text = "Filter";
            // 
            // cmdFilterDlgShow
            // 
            this.cmdFilterDlgShow.Image = global::RenbeTo.Net.Properties.Resources.show_dialog;
            this.cmdFilterDlgShow.Name = "cmdFilterDlgShow";
            this.cmdFilterDlgShow.Size = new System.Drawing.Size(184, 22);
            this.cmdFilterDlgShow.Text = "Show Dialog...";
            this.cmdFilterDlgShow.Click += new System.EventHandler(this.cmdFilterDlgShow_Click_1);
            // 
            // chkFilterShowDebug
            // 
            this.chkFilterShowDebug.CheckOnClick = true;
            this.chkFilterShowDebug.Name = "chkFilterShowDebug";
            this.chkFilterShowDebug.Size = new System.Drawing.Size(184, 22);
            this.chkFilterShowDebug.Text = "Show Debug Overlay";
            this.chkFilterShowDebug.Click += new System.EventHandler(this.chkFilterShowDebug_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(181, 6);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewHelpToolStripMenuItem,
            this.cmdLanguage});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // viewHelpToolStripMenuItem
            // 
            this.viewHelpToolStripMenuItem.Name = "viewHelpToolStripMenuItem";
            this.viewHelpToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.viewHelpToolStripMenuItem.Text = "View Help";
            // 
            // cmdLanguage
            // 
            this.cmdLanguage.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdLangGerman,
            this.cmdLangEnglisch,
            this.cmdLangJapanese});
            this.cmdLanguage.Name = "cmdLanguage";
            this.cmdLanguage.Size = new System.Drawing.Size(127, 22);
            this.cmdLanguage.Text = "Language";
            // 
            // cmdLangGerman
            // 
            this.cmdLangGerman.CheckOnClick = true;
            this.cmdLangGerman.Name = "cmdLangGerman";
            this.cmdLangGerman.Size = new System.Drawing.Size(121, 22);
            this.cmdLangGerman.Text = "German";
            this.cmdLangGerman.Click += new System.EventHandler(this.germanToolStripMenuItem_Click);
            // 
            // cmdLangEnglisch
            // 
            this.cmdLangEnglisch.CheckOnClick = true;
            this.cmdLangEnglisch.Name = "cmdLangEnglisch";
            this.cmdLangEnglisch.Size = new System.Drawing.Size(121, 22);
            this.cmdLangEnglisch.Text = "Englisch";
            this.cmdLangEnglisch.Click += new System.EventHandler(this.englischToolStripMenuItem_Click);
            // 
            // cmdLangJapanese
            // 
            this.cmdLangJapanese.CheckOnClick = true;
            this.cmdLangJapanese.Name = "cmdLangJapanese";
            this.cmdLangJapanese.Size = new System.Drawing.Size(121, 22);
            this.cmdLangJapanese.Text = "Japanese";
            this.cmdLangJapanese.Click += new System.EventHandler(this.japaneseToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblDevice,
            this.lblVideoformat,
            this.lblFramerate,
            this.lblPosition,
            this.lblColor});
            this.statusStrip1.Location = new System.Drawing.Point(0, 448);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(621, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblDevice
            // 
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Size = new System.Drawing.Size(118, 17);
            this.lblDevice.Text = "toolStripStatusLabel1";
            // 
            // lblVideoformat
            // 
            this.lblVideoformat.Name = "lblVideoformat";
            this.lblVideoformat.Size = new System.Drawing.Size(118, 17);
            this.lblVideoformat.Text = "toolStripStatusLabel1";
            // 
            // lblFramerate
            // 
            this.lblFramerate.Name = "lblFramerate";
            this.lblFramerate.Size = new System.Drawing.Size(118, 17);
            this.lblFramerate.Text = "toolStripStatusLabel1";
            // 
            // lblPosition
            // 
            this.lblPosition.Name = "lblPosition";
            this.lblPosition.Size = new System.Drawing.Size(118, 17);
            this.lblPosition.Text = "toolStripStatusLabel1";
            // 
            // lblColor
            // 
            this.lblColor.Name = "lblColor";
            this.lblColor.Size = new System.Drawing.Size(118, 17);
            this.lblColor.Text = "toolStripStatusLabel1";
            // 
            // scrollZoomPanel
            // 
            this.scrollZoomPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.scrollZoomPanel.Location = new System.Drawing.Point(161, 27);
            this.scrollZoomPanel.Name = "scrollZoomPanel";
            this.scrollZoomPanel.Size = new System.Drawing.Size(460, 418);
            this.scrollZoomPanel.TabIndex = 2;
            // 
            // SimpleMainView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(621, 470);
            this.Controls.Add(this.scrollZoomPanel);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.ribbonControl1);
            this.MainMenuStrip = this.ribbonControl1;
            this.Name = "SimpleMainView";
            this.Text = "SimpleMainView";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainView_FormClosing);
            this.Load += new System.EventHandler(this.MainView_Load);
            this.ribbonControl1.ResumeLayout(false);
            this.ribbonControl1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// A MenuStrip; its top-level items act as the menus that GetRibbonTabPanel searches by
        /// Name.
        /// </summary>
        private System.Windows.Forms.MenuStrip ribbonControl1;
        private System.Windows.Forms.ToolStripMenuItem ribbonTabDevice;
        private System.Windows.Forms.ToolStripMenuItem ribbonTabCapture;
        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// Written by scrollZoomWindow1_Move on each mouse move.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel lblPosition;
        private System.Windows.Forms.ToolStripStatusLabel lblColor;
        private System.Windows.Forms.ToolStripMenuItem cmdSaveToSequence;
        private System.Windows.Forms.ToolStripMenuItem cmdSequenceTimer;
        private System.Windows.Forms.ToolStripMenuItem cmdSequenceSettings;
        private System.Windows.Forms.ToolStripMenuItem ribbonTabView;
        private System.Windows.Forms.ToolStripMenuItem cmdZoomIn;
        private System.Windows.Forms.ToolStripMenuItem cmdZoomOut;
        private System.Windows.Forms.ToolStripMenuItem cmdFixZoom;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem cmdRotateLeft;
        private System.Windows.Forms.ToolStripMenuItem cmdRotateRight;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem cmdHFlip;
        private System.Windows.Forms.ToolStripMenuItem cmdVFlip;
        private System.Windows.Forms.ToolStripMenuItem cmdShowHistogram;
        private System.Windows.Forms.ToolStripMenuItem cmdDeviceProperties;
        private System.Windows.Forms.ToolStripMenuItem cmdSnapImage;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripStatusLabel lblDevice;
        private System.Windows.Forms.ToolStripStatusLabel lblVideoformat;
        private System.Windows.Forms.ToolStripStatusLabel lblFramerate;
        /// <summary>
        /// Its drop-down is cleared and refilled by UpdateDeviceList.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem cmdDevice;
        /// <summary>
        /// SetInstalledFilters keeps only its first two items and rebuilds the rest.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem ribbonTabFilter;
        private System.Windows.Forms.ToolStripMenuItem cmdFilterDlgShow;
        private System.Windows.Forms.ToolStripMenuItem chkFilterShowDebug;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        /// <summary>
        /// Stays empty in the designer; InitScrollZoomWindow docks the live view into it at run
        /// time.
        /// </summary>
        private System.Windows.Forms.Panel scrollZoomPanel;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewHelpToolStripMenuItem;
        /// <summary>
        /// UncheckLanguageItems walks its drop-down before a language is checked.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem cmdLanguage;
        private System.Windows.Forms.ToolStripMenuItem cmdLangGerman;
        private System.Windows.Forms.ToolStripMenuItem cmdLangEnglisch;
        private System.Windows.Forms.ToolStripMenuItem cmdLangJapanese;
    }
}
