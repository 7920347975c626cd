/*
 * Connects a Windows Forms main window (IMainView) to a MainViewModel and its open capture device.
 * User actions such as mouse, key, menu and dialog input are turned into model and device calls,
 * and model and device events are turned back into view updates, menu rebuilds and error messages.
 * The per-device work runs in a fixed order: UpdateDevice opens a device, attaches the device
 * event handlers and starts it, then UpdateUi rebuilds every menu from what the device offers. A
 * failed start falls into OnStartLiveFailed, which can retry through the device dialog. A
 * point-focus mode spans the focus button, the live-view mouse handlers and the application
 * message filter, and all of them share the _onFocusAtPoint flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.IO;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Drawing;
using Util;
using BRARERIX.Image;
using ImageSource;
using FilterLibNet;
using System.Globalization;

using Localization = RenbeTo.Net.Properties.Localization;
using DevComponents.DotNetBar;
using System.Threading;
using PropertyDialogDesign;
using System.Timers;
using PluginInterface;
using Shapes;

namespace RenbeTo.Net
{
    /// <summary>
    /// This class connects the GUI with the data-model.
    /// </summary>
    partial class MainViewController : IMainViewController, IMessageFilter
    {
        #region Constants
        /// <summary>
        /// String keys the view uses to find ribbon tabs and groups. Tab_Capture and Tab_Filter are
        /// switched on and off together with device validity. The device menus are added into
        /// Tab_Device under Group_Settings (format, rate, norm, input, video) or Group_Properties
        /// (property buttons, auto focus, multi-frame output).
        /// </summary>
        public static class MenuIDs
        {
            public static string Tab_Filter = "ribbonPanelFilter";
            public static string Tab_Capture = "ribbonPanelCapture";

            public static string Tab_Device = "ribbonTabDevice";

            public static string Group_Settings = "ribbonBarDeviceSettings2";
            public static string Group_Properties = "ribbonBarDeviceProperties";
            public static string Group_Filterproperties = "ribbonBarFilterItems";
        }
        public const bool NEW_PROPERTY_DIALOG = true;
        #endregion

        #region Properties

        /// <summary>
        /// Set in the constructor to the most recently built controller, which gives static code a
        /// way to reach it.
        /// </summary>
        public static MainViewController Instance { get; private set; }
        private System.Drawing.Point MousePoint { get; set; }
        public MainViewModel Model { get; private set; }
        public IMainView View { get; private set; }
        public bool PropertyMenuControlsEnabled { get; set; } = true;
        #endregion

        #region Attributes
        /// <summary>
        /// Wraps a VideoFormat so a list control displays it as width x height text, for example
        /// "1920x1080".
        /// </summary>
        private class VideoformatMenuItem
        {
            public VideoFormat Videoformat { get; set; }
            public override string ToString()
            {
                return Videoformat.Width.ToString() + "x" + Videoformat.Height.ToString();
            }
        }

        /// <summary>
        /// The colour that GetLastPixel returns when no valid device can be asked, so callers
        /// always get a defined colour; it stays red until the first successful pick.
        /// </summary>
        private Color _lastPixelColor = Color.Red;
        private Point _lastMousePoint = new Point(0, 0);


        /// <summary>
        /// Created by UpdateWdrMenu; it stays null until a device with an AutoWDR property is seen,
        /// which is why SetWDRButtonChecked tests it first.
        /// </summary>
        private PluginInterface.IMenuButton _wdrButton = null;

        /// <summary>
        /// These hold the most recently built format and rate list controls so
        /// UpdateSelectedVideoformat and UpdateSelectedFramerate can move the selection. The HDMI
        /// property handlers also test the format control before they re-apply the current size.
        /// </summary>
        private PluginInterface.IMenuListButton _cmdVideoformat = null;
        private PluginInterface.IMenuListButton _cmdFramerates = null;
        /// <summary>
        /// The pause click toggles this pair: pausing enables the step button and resuming disables
        /// it again.
        /// </summary>
        private PluginInterface.IMenuButton _cmdVideoPause = null;
        private PluginInterface.IMenuButton _cmdVideoStep = null;

        /// <summary>
        /// Set by AddAutoFocusButton. OnMouseClick and PreFilterMessage uncheck it whenever
        /// point-focus mode ends, so they rely on it being set whenever _onFocusAtPoint is true.
        /// </summary>
        private ButtonItem _focusButton;

        /// <summary>
        /// Priority list for GetAutoPixformat. The first entry found inside any device format
        /// string wins, so Y16 is preferred over Y800, and both over the compressed and colour
        /// formats that follow.
        /// </summary>
        private string[] _colorFormats = new string[] { "Y16", "Y800", "MJPG", "RGB64", "RGB32", "RGB24", "YUY2", "Y411" };


        /// <summary>
        /// Mirrors the device's Gray16Enable switch from Device_PropertyChanged. While it is false,
        /// GetAutoPixformat takes Y800 in place of Y16 when Y800 is offered.
        /// </summary>
        private bool _16bitIsEnabled = true;
        /// <summary>
        /// The last HDMI colour format the device reported, used as the pixel format for the DFx22
        /// device class; it holds RGB24 until the device reports one.
        /// </summary>
        private string _hdmiCompression = "RGB24";
        private PluginContext _pluginContext = null;

        /// <summary>
        /// Millisecond timestamp of the last forced collection in Device_ImageReady. Because it
        /// starts at zero, the first frame after start always triggers one.
        /// </summary>
        private long gcTimer = 0;

        /// <summary>
        /// True while point-focus mode waits for a click in the live view. The focus button sets
        /// it; OnMouseClick, PreFilterMessage and a second press of the button clear it.
        /// </summary>
        volatile bool _onFocusAtPoint = false;
        #endregion

        #region Constructor
        /// <summary>
        /// Model-level events are attached once here. Device-level events are attached per device
        /// in UpdateDevice, because the device object changes with each selection.
        /// </summary>
        public MainViewController(IMainView view, MainViewModel model)
        {
            Instance = this;

            this.View = view;
            this.Model = model;

            this.Model.DeviceListChanged += new EventHandler<DeviceListChangedEventArgs>(this.Model_DeviceListChanged);
            this.Model.DeviceChange += new EventHandler(this.Model_DeviceChange);
            this.Model.DeviceChanged += new EventHandler(this.Model_DeviceChanged);

            this.Model.ImageSequenceSnap += new EventHandler<ImageSequenceSnapEventArgs>(this.Model_ImageSequenceSnap);
            this.Model.Error += new EventHandler<ErrorEventArgs>(this.Model_Error);

            // Restored here, before the form is shown, so that the StartPosition and WindowState
            // values set by RestorePositionSize take effect.
            this.RestorePositionSize();
        }

        #endregion
        #region Live

        /// <summary>
        /// True only when a device object exists and it reports itself valid. Most handlers check
        /// this before they touch Model.Device.
        /// </summary>
        bool DeviceValid
        {
            get
            {
                return this.Model.Device != null && this.Model.Device.DeviceValid;
            }
        }
        /// <summary>
        /// Toggles pause only while live video runs; in any other state the call does nothing.
        /// </summary>
        public void OnLivePause()
        {
            if (DeviceValid && this.Model.Device.LiveVideoRunning)
            {
                this.Model.Device.Pause = !this.Model.Device.Pause;
            }
        }
        #endregion
        #region General
        /// <summary>
        /// Chooses one of three cases. A saved maximized state wins. Otherwise the saved bounds are
        /// used if they intersect the working area of any connected screen. Otherwise, for example
        /// when a monitor was removed, the window opens at the origin with its minimum size so it
        /// cannot appear off-screen.
        /// </summary>
        private void RestorePositionSize()
        {
            var form = (Form)this.View;
            if (Model.Maximized)
            {
                form.WindowState = FormWindowState.Maximized;
            }
            else if (Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(Model.FormPositionSize)))
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = Model.FormPositionSize.Location;
                form.Size = Model.FormPositionSize.Size;
                form.WindowState = FormWindowState.Normal;
            }
            else
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(0, 0);
                form.Size = form.MinimumSize;
                form.WindowState = FormWindowState.Normal;
            }
        }
        /// <summary>
        /// A language change needs a restart. Only on Yes is the culture stored, this form closed
        /// and a new process of the same executable started; on any other answer nothing changes.
        /// </summary>
        public void OnSetLanguage(CultureInfo cultureInfo)
        {
            if (this.View.ShowLangRestartDialog() == DialogResult.Yes)
            {
                this.Model.SetLanguage(cultureInfo);
                ((Form)this.View).Close();
                Process.Start(Application.ExecutablePath);
            }
        }

        /// <summary>
        /// Created lazily on first access, after which every plugin hook in this class shares the
        /// same instance.
        /// </summary>
        public PluginContext PluginContext
        {
            get
            {
                if (_pluginContext == null)
                {
                    _pluginContext = new PluginContext(this.View, this.Model);
                }
                return _pluginContext;
            }
        }
        /// <summary>
        /// A missing help file gets a specific message. Any other exception gets a generic message,
        /// and its full text goes to the console.
        /// </summary>
        public void OnShowHelp()
        {
            try
            {
                this.Model.ShowHelp();
            }
            catch (FileNotFoundException)
            {
                this.View.ShowErrorMessage(Localization.String_NoHelpFile,
                                            MainViewModel.ApplicationName,
                                            MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                this.View.ShowErrorMessage(Localization.String_UnknownError,
                                            MainViewModel.ApplicationName,
                                            MessageBoxButtons.OK);
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Order matters here: UI init, title, cursor hooks, message filter, plugins, then the
        /// stored transform. Only after these does it try to reopen the last device, validate it
        /// and fill the device list, so plugins are loaded before any device events reach
        /// PluginContext.
        /// </summary>
        public void OnFormLoad()
        {
            BRARERIX.Ui.WinnFormsUtil.Init((Control)this.View);

            ((Form)this.View).Text = MainViewModel.ApplicationName + " " + this.Model.Version;

            // The cross cursor is shown only while point-focus mode is armed; leaving the live
            // view always restores the default cursor.
            View.LiveView.MouseEnter += (s, e) =>
            {
                if (_onFocusAtPoint)
                {
                    ((Form)this.View).Cursor = Cursors.Cross;
                }
            };
            View.LiveView.MouseLeave += (s, e) =>
            {
                ((Form)this.View).Cursor = Cursors.Default;
            };
            // Registers this object as an application-wide message filter so PreFilterMessage sees
            // left clicks on any control, not only the live view.
            Application.AddMessageFilter(this);
            try
            {
                // The Initialized check makes plugin loading run at most once even if the form
                // load runs again.
                if (!PluginManager.Initialized)
                {
                    PluginManager.Init(Model.SelectedLanguage);
                    PluginManager.OnLoad(this.PluginContext);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Error in Plugin initialization.");
                Log.WriteException(ex);
            }
            // Applies the stored rotation and flips before any device opens, so the first frame is
            // already shown transformed.
            this.View.SetLiveViewTransform(
                (int)Model.ImageTransform.Angle,
                Model.ImageTransform.VFlip,
                Model.ImageTransform.HFlip);
            // Check, if the last used device is available.
            if (!string.IsNullOrEmpty(this.Model.DeviceName))
            {
                try
                {
                    // A failure to reopen the last device is swallowed; CheckDevice below decides
                    // what message or dialog to show.
                    this.UpdateDevice(this.Model.DeviceName);
                }
                catch
                {
                }
            }

            // Passing true lets CheckDevice open the device selection dialog when devices exist
            // but none is open.
            this.CheckDevice(true);

            this.UpdateDeviceList();
            ((Form)this.View).Refresh();
        }

        /// <summary>
        /// Runs only when no valid device is open. With an empty device list it shows "no device
        /// connected". Otherwise it shows "no device", optionally opens the selection dialog, and
        /// calls UpdateUi again because the user may have opened a device there.
        /// </summary>
        private void CheckDevice(bool showDialog)
        {
            if (this.Model.Device == null || !this.Model.Device.DeviceValid)
            {
                if (this.Model.DeviceList.Count == 0)
                {
                    this.UpdateUi();
                    this.View.OnLiveViewError(Localization.String_NoDeviceConnected);
                }
                else
                {
                    this.UpdateUi();
                    this.View.OnLiveViewError(Localization.String_NoDevice);
                    if (showDialog)
                    {
                        View.SelectDevice();
                    }
                    this.UpdateUi();
                }
            }
        }
        /// <summary>
        /// The bounds are stored only while not minimized, so a minimized window's placement never
        /// overwrites the last usable bounds; failures are ignored.
        /// </summary>
        public void OnLocationChanged()
        {
            try
            {
                var form = (Form)this.View;
                if (form.WindowState != FormWindowState.Minimized)
                {
                    Model.FormPositionSize = new Rectangle(form.Location.X, form.Location.Y, form.Size.Width, form.Size.Height);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same rule as OnLocationChanged: a resize while minimized is not stored, and errors are
        /// swallowed.
        /// </summary>
        public void OnSizeChanged()
        {
            try
            {
                var form = (Form)this.View;
                if (form.WindowState != FormWindowState.Minimized)
                {
                    Model.FormPositionSize = new Rectangle(form.Location.X, form.Location.Y, form.Size.Width, form.Size.Height);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Plugins are destroyed first, with failures ignored. The normal bounds and the maximized
        /// flag are then saved before Model.Close, so RestorePositionSize can use them next start.
        /// </summary>
        public void OnFormClose()
        {
            try
            {
                PluginManager.DestroyInstances();
            }
            catch
            {
            }
            var form = (Form)this.View;
            if (form.WindowState != FormWindowState.Minimized)
            {
                this.Model.FormPositionSize = new Rectangle(form.Location.X, form.Location.Y, form.Size.Width, form.Size.Height);
            }
            this.Model.Maximized = form.WindowState == FormWindowState.Maximized;
            this.Model.Close();
        }

        /// <summary>
        /// Stores the language name and passes it to the plugins; unlike the CultureInfo overload,
        /// this one asks for no restart.
        /// </summary>
        public void OnSetLanguage(string lang)
        {
            this.Model.SelectedLanguage = lang;
            PluginManager.SetLanguage(lang);
        }
        #endregion

        #region Snapping
        /// <summary>
        /// Snaps first, then asks for a file name. A name containing "dng" in its extension, in any
        /// case, is saved as raw data from the active buffer. Any other name saves the snapped
        /// bitmap after applying the view's rotation and flips, so the file matches what is shown.
        /// </summary>
        public void OnSnapImage()
        {
            // Snap
            using (Bitmap bitmap = this.Model.Device.SnapImage(true, true))
            {

                string name = string.Empty;
                if (this.View.ShowSaveImageDialog(ref name) == DialogResult.OK)
                {
                    if (Path.GetExtension(name).ToLower().Contains("dng"))
                    {
                        var buffer = this.Model.Device.ImageActiveBuffer;
                        this.Model.SaveRawImage(this.Model.Device.ImageActiveBuffer, name);
                    }
                    else
                    {
                        Bitmap b = Util.ImageUtil.TransformBitmap(bitmap, View.Transform.Angle, View.Transform.VFlip, View.Transform.HFlip);
                        this.Model.SaveImage(b, name, true);
                    }
                }
            }
        }
        /// <summary>
        /// Called from the UI and from the sequence hotkey in OnKeyDown; the model decides the file
        /// name and reports it through ImageSequenceSnap.
        /// </summary>
        public void SaveToSequence()
        {

            this.Model.SnapImageSequence();
        }

        public void ShowSequenceTimerDialog()
        {

            this.View.ShowSequenceTimerDialog(Model.ImageSequenceProces);
        }

        public void ShowSequenceSettingsDialog()
        {

            this.View.ShowImageImageSequenceSettings(this.Model.SequenceSettings);
        }
        #endregion

        #region Device management
        /// <summary>
        /// Event handler for a change of the currently selected device
        /// </summary>
        public void OnDeviceChange(string name)
        {

            // The profiler is reset even when the same device is picked again. Selecting the
            // currently open device by its unique name returns early and does not reopen it.
            this.View.ResetProfiler();
            if (this.Model.Device != null && this.Model.Device.UniqueName == name)
            {
                return;
            }
            try
            {
                this.UpdateDevice(name);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                // Runs after both success and failure, so a failed open still leads to the "no
                // device" message or the selection dialog.
                this.CheckDevice(true);
            }
        }
        #endregion


        #region Transforms
        /// <summary>
        /// Event handler for Live view transformations (rotate or flip)
        /// </summary>
        public void OnTransformChanged()
        {

            // Storing the transform in the model lets OnFormLoad re-apply it on the next start;
            // plugins are notified afterwards.
            this.Model.ImageTransform = this.View.Transform;
            this.PluginContext.OnTransformChanged();
        }
        #endregion
        #region Events
        /// <summary>
        /// Mouse and key input from the live view is forwarded to the plugins through the shared
        /// PluginContext.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e)
        {
            PluginContext.OnMouseMove(e);
        }
        public void OnMouseClick(MouseEventArgs e)
        {
            PluginContext.OnMouseClick(e);

            // In point-focus mode the next click ends the mode whatever the button, but only a
            // left click starts focusing at the clicked point. Plugins see the click before this
            // handling.
            if (_onFocusAtPoint)
            {
                _onFocusAtPoint = false;
                ((Form)this.View).Cursor = Cursors.Default;
                _focusButton.Checked = false;
                if (e.Button == MouseButtons.Left)
                {
                    StartAutoFocus(e.Location);
                }

            }
        }
        public void OnMouseDoubleClick(MouseEventArgs e)
        {
            PluginContext.OnMouseDoubleClick(e);
        }
        public void OnMouseDown(MouseEventArgs e)
        {
            PluginContext.OnMouseDown(e);
        }
        public void OnMouseUp(MouseEventArgs e)
        {
            PluginContext.OnMouseUp(e);
        }
        public void OnRenderOverlay(PluginInterface.RenderOverlayEventArgs e)
        {
            this.PluginContext.OnRenderOverlay(e);
        }
        public void OnKeyDown(KeyEventArgs e)
        {
            // The sequence hotkey snaps before the plugins receive the key, and the plugins still
            // get it afterwards.
            if (e.KeyCode == Model.SequenceSettings.HotKey)
            {
                this.SaveToSequence();
            }
            PluginContext.OnKeyDown(e);
        }
        public void OnKeyUp(KeyEventArgs e)
        {
            PluginContext.OnKeyUp(e);
        }
        #endregion

        #region Device event handling
        /// <summary>
        /// The snap button follows the live state: disabled on stop and enabled again on start.
        /// </summary>
        private void Device_LiveStop(object sender, EventArgs e)
        {
            View.SnapButtonEnabled = false;
        }

        private void Device_LiveStart(object sender, EventArgs e)
        {
            View.SnapButtonEnabled = true;
        }

        private void Device_PropertyChanged(object sender, PropertyUpdateEventArgs e)
        {
            // Refreshes the matching entry in the property dialog for every change except
            // format-shaping properties (binning, rate, format, norm) and the R, G, B and V
            // elements of AutoWDR, whose changes are not pushed to the dialog.
            if (!(e.PropertyID == PropertyID.BinningSkipping ||
                  e.PropertyID == PropertyID.Framerate ||
                  e.PropertyID == PropertyID.Videoformat ||
                  e.PropertyID == PropertyID.Videonorm ||
                  ( e.PropertyID == PropertyID.AutoWDR &&
                  ( e.ElementID == PropertyElementID.R ||
                    e.ElementID == PropertyElementID.G ||
                    e.ElementID == PropertyElementID.B ||
                    e.ElementID == PropertyElementID.V ))))
            {
                var i = Model.Device.FindInterface(e.PropertyID, e.ElementID, e.InterfaceID);
                if (i != null)
                {
                    View.UpdatePropertyDialog(i);
                }
            }

            // Besides the dialog refresh, selected properties drive the UI: smooth motion and
            // overlay state mirror their switches, and a rate or format change resets the live
            // view and profiler because frame size or timing changed.
            if (e.PropertyID == PropertyID.SmoothMotion)
            {
                var switchIF = Model.Device.FindInterface<SwitchInterface>(PropertyID.SmoothMotion, PropertyElementID.Value);
                if (switchIF != null)
                {
                    View.SmoothMotionEnabled = switchIF.Switch;
                }
            }
            else if (e.PropertyID == PropertyID.Framerate ||
                     e.PropertyID == PropertyID.Videoformat)
            {
                View.ResetLiveView();
                View.ResetProfiler();
            }
            else if (e.PropertyID == PropertyID.OverlayState)
            {
                var swtch = Model.Device.FindInterface<SwitchInterface>(PropertyID.OverlayState, PropertyElementID.Value);
                if (swtch != null)
                {
                    View.DebugOverlayEnabled = swtch.Switch;
                }
            }
            else if (e.PropertyID == PropertyID.ExternalInputHDMICompression)
            {
                // Storing the Gray16Enable switch and then re-applying the current size re-runs
                // the pixel format choice. For example, turning 16-bit off at 1280x960 changes
                // "Y16 (1280x960)" to "Y800 (1280x960)" when Y800 is offered.
                if (e.ElementID == PropertyElementID.Gray16Enable)
                {
                    var autoSwitch = Model.Device.FindInterface<SwitchInterface>(PropertyID.ExternalInputHDMICompression, PropertyElementID.Gray16Enable);
                    if (autoSwitch != null)
                    {
                        _16bitIsEnabled = autoSwitch.Switch;
                        if (this._cmdVideoformat != null && this._cmdVideoformat.SelectedItem != null)
                        {
                            SetVideoformatFromSize(new Size(Model.Device.VideoFormatCurrrent.Width, Model.Device.VideoFormatCurrrent.Height));
                        }
                    }
                }
            }
            else if (e.PropertyID == PropertyID.ExternalInputHDMIColorFormat)
            {
                // The new HDMI colour format is stored for GetAutoPixformat and the current size
                // is re-applied, so the open format follows the new compression.
                var autoSwitch = Model.Device.FindInterface<ListValueInterface>(PropertyID.ExternalInputHDMIColorFormat, PropertyElementID.Value);
                if (autoSwitch != null)
                {
                    this._hdmiCompression = autoSwitch.Value;

                    if (this._cmdVideoformat != null && this._cmdVideoformat.SelectedItem != null)
                    {
                        SetVideoformatFromSize(new Size(Model.Device.VideoFormatCurrrent.Width, Model.Device.VideoFormatCurrrent.Height));
                    }
                }
            }
        }


        private void Device_OnPropertyInvalid(object sender, PropertyUpdateEventArgs e)
        {
            // On Yes the device falls back to the first entry of VideoFormats and the format menu
            // is rebuilt; on No the invalid setting stays.
            if (this.View.ShowErrorMessage(Localization.String_PropertyNotSupported, Localization.String_Error, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                this.Model.Device.VideoFormat = this.Model.Device.VideoFormats.First();
                UpdateVideoformatMenu();
            }
        }

        /// <summary>
        /// Disables everything that needs a device and closes the dialogs before telling the user;
        /// the live view keeps a reconnect hint.
        /// </summary>
        private void Device_DeviceLost(object sender, DeviceLostEventArgs e)
        {
            this.UpdateUi();
            this.View.CloseSequenceTimerDialog();
            this.View.ClosePropertyDialog();
            this.View.SnapButtonEnabled = false;
            this.View.DeviceSettingsButtonEnabled = false;
            this.View.SetMenuEnabled(MenuIDs.Tab_Capture, false);
            this.View.SetMenuEnabled(MenuIDs.Tab_Filter, false);
            // Re-selects the stored language before the localized texts below are read.
            Util.LocalizationManager.SelectLanguage(this.Model.SelectedLanguage);
            var detailedDescription = string.Format(Localization.String_DeviceLost + " {0}", e.DeviceName);
            this.View.ShowErrorMessage(detailedDescription, MainViewModel.ApplicationName, MessageBoxButtons.OK);
            this.View.OnLiveViewError(detailedDescription + " " + Environment.NewLine + Localization.String_Reconnect);
        }
        /// <summary>
        /// Asks the device for the colour at (x, y) and caches both point and colour. Without a
        /// valid device it returns the last cached colour unchanged.
        /// </summary>
        public Color GetLastPixel(int x, int y)
        {
            if (DeviceValid)
            {
                _lastMousePoint.X = x;
                _lastMousePoint.Y = y;
                _lastPixelColor = this.Model.Device.PickColor(x, y);
            }
            return _lastPixelColor;
        }
        public void OnReleaseBuffer(FilterLibNet.Buffer buffer)
        {
            // Hands the buffer back to the device. With no device the call does nothing.
            Model.Device?.ReleaseBuffer(buffer);
        }

        /// <summary>
        /// Ignored when the device is invalid. Each frame updates the overlay's profiler text and
        /// passes the image to the view, and a failure there is logged rather than rethrown.
        /// </summary>
        private void Device_ImageReady(object sender, ImageReadyEventArgs e)
        {
            if (!this.DeviceValid)
            {
                return;
            }
            View.UpdateOverlayParams("FilterLib:\n" + this.Model.Device.PipelineProfilerString);

            try
            {
                // The second argument is 1000*1000 divided by the device rate; at 30 frames per
                // second it is 33333, the frame period in microseconds.
                this.View.UpdateImage(e, 1000 * 1000 / Model.Device.DeviceFramerate);
            }
            catch (Exception ex)
            {
                Log.WriteLine(Localization.String_FilterListError);
                Log.WriteException(ex);
            }

            // This is a very dirty way to ensure that the Framerate limiter plugin works somewhat properly.
            // Without this GC call, the framerate limiter does not work with higher framerates(>= 60fps).
            if ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - gcTimer > 3000)
            {
                gcTimer = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                GC.Collect();
            }
        }

        private void Device_NoImagesInLiveMode(object sender, EventArgs e)
        {
            // The device is stopped before the message is shown, so no further frames are waited
            // for while the dialog is open.
            this.Model.Device?.Stop();
            this.View.ShowErrorMessage(string.Format(Localization.String_NoImagesInLiveMode, this.Model.Device?.ToString()),
                                        MainViewModel.ApplicationName,
                                        MessageBoxButtons.OK);
            this.View.OnLiveViewError(Localization.String_LiveViewNoImages);
        }
        #endregion

        #region Model event handling
        void Model_ImageSequenceSnap(object sender, ImageSequenceSnapEventArgs e)
        {
            View.UpdateSnapFileName(e.Filename);
        }

        /// <summary>
        /// A change of the model's device list simply refreshes the list in the view from
        /// VideoCaptureDevice.UniqueDeviceList.
        /// </summary>
        private void Model_DeviceListChanged(object sender, DeviceListChangedEventArgs e)
        {
            this.UpdateDeviceList();
        }

        private void Model_DeviceChanged(object sender, EventArgs e)
        {
            this.PluginContext.OnDeviceChanged();
        }

        private void Model_DeviceChange(object sender, EventArgs e)
        {
            this.PluginContext.OnDeviceChange();
        }

        private void Model_Error(object sender, ErrorEventArgs e)
        {
            // Each known error ID maps to one message, and only the DNG case appends the exception
            // text. IDs not listed here show nothing.
            switch (e.ID)
            {
                case ErrorID.SnapError:
                    this.View.ShowErrorMessage(Localization.String_FailedToSnap,
                                                MainViewModel.ApplicationName,
                                                MessageBoxButtons.OK);
                    break;
                case ErrorID.IOError:
                    this.View.ShowErrorMessage(Localization.String_FailedToSaveImage,
                                                MainViewModel.ApplicationName,
                                                MessageBoxButtons.OK);
                    break;
                case ErrorID.UnknownImageFormat:
                    this.View.ShowErrorMessage(Localization.String_UnknownFileFormat,
                                                MainViewModel.ApplicationName,
                                                MessageBoxButtons.OK);
                    break;
                case ErrorID.DNGFormatError:
                    this.View.ShowErrorMessage(Localization.String_FailedToSaveImage + Environment.NewLine + e.Exception.Message.ToString(),
                                                MainViewModel.ApplicationName,
                                                MessageBoxButtons.OK);
                    break;
                case ErrorID.Unknown:
                    this.View.ShowErrorMessage(Localization.Strin_UnknownSaveError,
                                                MainViewModel.ApplicationName,
                                                MessageBoxButtons.OK);
                    break;
            }
        }
        #endregion
        #region Helpers

        /// <summary>
        /// Opens the named device and wires it into the UI. The preview is stopped first and always
        /// restarted at the end, even when the device is invalid or the start fails.
        /// </summary>
        private void UpdateDevice(string name)
        {
            // Reset preview device
            this.View.StopPreview();

            this.Model.SetDevice(name);

            if (this.DeviceValid)
            {
                try
                {
                    // Handlers are attached to the newly set device object before it starts, so
                    // its first events are already seen.
                    this.Model.Device.ImageReady += new EventHandler<ImageReadyEventArgs>(this.Device_ImageReady);
                    this.Model.Device.DeviceLost += new EventHandler<DeviceLostEventArgs>(this.Device_DeviceLost);
                    this.Model.Device.PropertyChanged += new EventHandler<PropertyUpdateEventArgs>(this.Device_PropertyChanged);
                    this.Model.Device.LiveStart += new EventHandler(this.Device_LiveStart);
                    this.Model.Device.LiveStop += new EventHandler(this.Device_LiveStop);
                    this.Model.Device.PropertyInvalid += new EventHandler<PropertyUpdateEventArgs>(this.Device_OnPropertyInvalid);
                    this.Model.Device.NoImagesInLiveMode += new EventHandler(this.Device_NoImagesInLiveMode);
                    this.Model.Device.PipelineChange += new EventHandler(this.Device_PipelineChange);
                    this.Model.Device.PipelineChnaged += new EventHandler(Device_PipelineChnaged);

                    // The WDR button is cleared before LoadDeviceState runs, so the stored state
                    // can set it again through UpdateWdrMenu.
                    SetWDRButtonChecked(false);
                    this.Model.LoadDeviceState();

                    this.View.ResetPropertyDialog();
                    this.UpdateUi();
                    // For a bitmap-file source, re-applying the current size lets
                    // SetVideoformatFromSize choose the pixel-format string for it.
                    if(this.Model.Device.Source is BitmapImageSource)
                    {
                        this.SetVideoformatFromSize(new Size(
                            this.Model.Device.VideoFormatCurrrent.Width,
                            this.Model.Device.VideoFormatCurrrent.Height));
                    }
                    // A device without a SmoothMotion property switches the view's smooth motion
                    // off. One that has it keeps the current value until Device_PropertyChanged
                    // reports the switch.
                    if (!this.Model.Device.Properties.Any(p => p.ID == PropertyID.SmoothMotion))
                    {
                        this.View.SmoothMotionEnabled = false;
                    }
                    this.Model.Device.Start();
                    this.Model.ResetImageSequence();

                    // Check, if the camera is in trigger mode. In that case, the preview and the actual capture 
                    // are independent.
                    SwitchInterface i = this.Model.Device.FindInterface<SwitchInterface>(PropertyID.TriggerMode, PropertyElementID.Value);
                    // In trigger mode a placeholder frame is shown until the first triggered image
                    // arrives. It is scaled to width 512: a 2048x1536 format gives scale 0.25 and
                    // a 512x384 placeholder.
                    if (i != null && i.Switch)
                    {
                        var scale = 512f / Model.Device.VideoFormatCurrrent.Width;
                        var w = Model.Device.VideoFormatCurrrent.Width * scale;
                        var h = Model.Device.VideoFormatCurrrent.Height * scale;
                        using (var bmp = this.CreateInfoBitmap((int)w, (int)h, Color.Black, "Camera is in trigger mode.\n No images recieved yet."))
                        using (var desc = new ImageDescriptor(bmp))
                        {
                            this.View.UpdateImage(new ImageReadyEventArgs(desc), 0);
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any failure while wiring or starting is logged, the sequence timer dialog is
                    // closed, and OnStartLiveFailed offers the device dialog.
                    Util.Log.WriteException(ex);
                    this.View.CloseSequenceTimerDialog();
                    this.OnStartLiveFailed();
                }
            }
            else
            {
                // With no valid device, any running image sequence is stopped and the property
                // dialog is closed.
                this.Model.StopImageSequence();
                this.View.ClosePropertyDialog();
            }
            this.View.StartPreview();
        }

        private void Device_PolarizationSpecificPipelineChange(object sender, EventArgs e)
        {
            this.UpdateUi();
        }

        /// <summary>
        /// Returns a new bitmap filled with the background colour and the text drawn in red,
        /// centred using its measured size; the caller owns and disposes the bitmap.
        /// </summary>
        private Bitmap CreateInfoBitmap(int w, int h, System.Drawing.Color background, string infoText)
        {
            var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            using (var g = System.Drawing.Graphics.FromImage(bmp))
            {
                var centerW = bmp.Width / 2;
                var centerH = bmp.Height / 2;
                var font = new Font("Arial", 12F, FontStyle.Regular);

                SizeF size = g.MeasureString(infoText, font);
                var pt = new Point((int)(centerW - size.Width / 2), (int)(centerH - size.Height / 2));

                g.Clear(background);
                g.DrawString(infoText, font, Brushes.Red, pt);
            }

            return bmp;
        }
        private void Device_PipelineChnaged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A pipeline change resets the live view; the PipelineChnaged handler above does nothing.
        /// </summary>
        private void Device_PipelineChange(object sender, EventArgs e)
        {
            this.View.ResetLiveView();
        }

        /// <summary>
        /// Disables device controls, clears the property buttons and reports the failure. For a
        /// device with an ICImageSource the user may then choose new settings in the device dialog;
        /// otherwise, or on cancel, the device is closed.
        /// </summary>
        private void OnStartLiveFailed()
        {

            this.View.ClosePropertyDialog();
            this.View.SnapButtonEnabled = false;
            this.View.DeviceSettingsButtonEnabled = false;
            this.View.SetMenuItemEnabled(PropertyID.Videoformat.ToString(), false);
            this.View.SetMenuItemEnabled(PropertyID.Framerate.ToString(), false);
            this.View.ClearMenu(MenuIDs.Tab_Device, MenuIDs.Group_Properties);
            string err = Localization.String_FailedToStartLive;
            this.View.ShowErrorMessage(err, MainViewModel.ApplicationName, MessageBoxButtons.OK);
            string fmt = string.Empty, input = string.Empty, norm = string.Empty, fps = string.Empty;
            if (Model.Device != null && Model.Device.Source is ICImageSource && this.View.ShowDeviceDialog(Model.Device, ref fmt, ref fps, ref norm, ref input) == DialogResult.OK)
            {
                try
                {
                    // The chosen "WxH" text becomes a size, an automatic pixel format is picked
                    // for it, and the settings are written as "PIXFMT (WxH)" before restarting
                    // live. For example, "640x480" with Y800 gives "Y800 (640x480)".
                    var size = SizeFromString(fmt);
                    var pixfmt = this.GetAutoPixformat(size);
                    this.Model.UpdateDeviceSettings(string.Format("{0} ({1}x{2})", pixfmt, size.Width, size.Height), input, norm, fps);
                    SetVideoformatFromSize(SizeFromString(fmt));
                    this.Model.StartLive();
                }
                catch (Exception ex)
                {
                    WriteDetailedExceptionLog("MainViewController:OnStartLiveFailed", ex);
                    // A failed retry calls this method again, so the error and the dialog repeat
                    // until live starts or the user cancels.
                    OnStartLiveFailed();
                }
            }
            else
            {
                this.Model.CloseDevice();
                this.View.OnLiveViewError(err);
            }
            // Runs on every path, so the menus always reflect the final device state.
            this.UpdateUi();
        }

        /// <summary>
        /// Splits "WxH" text at 'x' and parses both parts, so "1280x960" gives 1280 by 960. Text
        /// without 'x', or with parts that are not numbers, throws.
        /// </summary>
        private Size SizeFromString(string fmt)
        {
            var splitfmt = fmt.Split('x').Select(e => int.Parse(e)).ToArray();
            return new Size(splitfmt[0], splitfmt[1]);
        }

        /// <summary>
        /// Writes the exception text and its stack trace, then the caller-supplied name.
        /// </summary>
        void WriteDetailedExceptionLog(string name, Exception ex)
        {
            Log.WriteLine(string.Format(">Exceoption is {0}.", ex.ToString()));
            Log.WriteLine(ex.StackTrace.ToString());
            Log.DebugLog(name);
        }

        /// <summary>
        /// Rebuilds every device-dependent control from DeviceValid. The settings button needs at
        /// least one property, and the Filter tab shows only filters that FilterList reports as
        /// supported for the device's source.
        /// </summary>
        private void UpdateUi()
        {
            bool isValid = this.DeviceValid;
            bool propertiesAvailable = isValid ? Model.Device.Properties.Count() > 0 : false;
            this.View.SetMenuItemEnabled(PropertyID.Videoformat.ToString(), isValid);
            this.View.SetMenuItemEnabled(PropertyID.Framerate.ToString(), isValid);
            this.View.UpdateDevice(isValid ? this.Model.Device.UniqueName.ToString() : string.Empty);
            this.View.SnapButtonEnabled = isValid;
            this.View.DeviceSettingsButtonEnabled = propertiesAvailable;
            this.View.SetMenuEnabled(MenuIDs.Tab_Capture, isValid);
            this.View.SetMenuEnabled(MenuIDs.Tab_Filter, isValid);
            if (isValid)
            {
                // The Filter tab lists the filters that fit the open device's source.
                FilterList.SetNewImageSource(this.Model.Device.Source);
                this.View.SetInstalledFilters(FilterList.SupportedFilters);
            }
            // Menus are rebuilt after the enable states are set. Properties come last in a try
            // block so that a failure there still lets the device info line update.
            this.UpdateDeviceList();
            this.UpdateInputChannelMenu();
            this.UpdateVideonormMenu();
            this.UpdateVideoformatMenu();
            this.UpdateVideoMenu();
            // Order from dependency point of view.
            this.UpdateBinningSkippingMenu();

            this.UpdateFramerateMenu();
            try
            {
                this.UpdatePropertiesMenu();
            }
            catch
            {
                Log.WriteLine("Failed to update properties menu.");
            }

            this.UpdateDeviceInfo();
        }

        private void UpdateDeviceList()
        {
            this.View.UpdateDeviceList(VideoCaptureDevice.UniqueDeviceList);
        }

        /// <summary>
        /// Builds the three text fields of the status line and leaves them empty when no valid
        /// device is open.
        /// </summary>
        public void UpdateDeviceInfo()
        {
            var name = string.Empty;
            var videoformat = string.Empty;
            var fps = string.Empty;

            if (this.DeviceValid)
            {
                // A bitmap-file source has no rate, so only its name and size are shown.
                if(this.Model.Device.Source is BitmapImageSource)
                {
                    var src = this.Model.Device.Source as BitmapImageSource;
                    name = src.ToString();
                    videoformat = src.Size.Width.ToString() + "x" + src.Size.Height.ToString();
                }
                else
                {
                    // A serial number, when present, is added in parentheses. Missing format or
                    // rate shows "N/A", and the gray format names are shown as "16Bit" and "8Bit",
                    // so "Y16 (640x480)" reads "16Bit (640x480)".
                    name = this.Model.Device.ToString() + " " + (this.Model.Device.SerialNumber != null ? "(" + this.Model.Device.SerialNumber + ")" : string.Empty);
                    videoformat = this.Model.Device.VideoformatAvailable ? this.Model.Device.VideoFormat : "N/A";
                    videoformat = videoformat.Replace("Y16", "16Bit");
                    videoformat = videoformat.Replace("Y800", "8Bit");
                    fps = this.Model.Device.FramerateAvailable ? this.Model.Device.Framerate : "N/A";
                }
            }
            this.View.UpdateDeviceInfo(name, videoformat, fps);
        }


        /// <summary>
        /// The same pattern is used by the norm, format and rate menus: the list is shown only for
        /// a valid device that offers the setting and has an ICImageSource. Otherwise it is
        /// disabled and removed, and it is filled only when the view returns a control.
        /// </summary>
        private void UpdateInputChannelMenu()
        {
            string title = ((PropertyID.InputChannel).ToFriendlyString());
            if (this.DeviceValid && this.Model.Device.InputChannelAvailable)
            {
                if(!(this.Model.Device.Source is ICImageSource))
                {
                    View.SetMenuItemEnabled(title, false);
                    View.RemoveMenuItem(title);
                    return;
                }
                var ctrl = this.View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, title);
                if (ctrl != null)
                {
                    ctrl.Image = MainViewUtil.TryGetImage((Control)this.View, PropertyID.InputChannel.ToString());
                    ctrl.Items.AddRange(Model.Device.InputChannels.ToArray());
                    ctrl.SelectedItem = this.Model.Device.InputChannel;
                    // Live is stopped around the change so the driver can switch channels. If the
                    // switch or restart fails, OnStartLiveFailed takes over, and the status line
                    // is refreshed either way.
                    ctrl.SelectedIndexChanged += (s, e) =>
                    {
                        try
                        {
                            Model.StopLive();
                            Model.Device.InputChannel = ctrl.SelectedItem.ToString();
                            Model.StartLive();
                        }
                        catch
                        {
                            OnStartLiveFailed();
                        }
                        this.UpdateDeviceInfo();
                    };
                }
            }
            else
            {
                this.View.SetMenuItemEnabled(title, false);
                this.View.RemoveMenuItem(title);
            }
        }

        /// <summary>
        /// Adds a split button titled "test" to the settings group, reusing the video-norm image.
        /// </summary>
        private void UpdateFocusPickMenu()
        {
            var msplit = this.View.AddMenuButton(MenuIDs.Tab_Device, MenuIDs.Group_Settings, "test") as ButtonItem;
            msplit.SplitButton = true;
            msplit.Image = MainViewUtil.TryGetImage((Control)this.View, PropertyID.Videonorm.ToString());
        }
        private void UpdateVideonormMenu()
        {
            string title = ((PropertyID.Videonorm).ToFriendlyString());
            if (this.DeviceValid && this.Model.Device.VideoNormAvailable)
            {
                if (!(this.Model.Device.Source is ICImageSource))
                {
                    View.SetMenuItemEnabled(title, false);
                    View.RemoveMenuItem(title);
                    return;
                }
                var ctrl = this.View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, title);
                if (ctrl != null)
                {
                    ctrl.Image = MainViewUtil.TryGetImage((Control)this.View, PropertyID.Videonorm.ToString());
                    ctrl.Items.AddRange(Model.Device.VideoNorms.ToArray());
                    ctrl.SelectedItem = this.Model.Device.VideoNorm;
                    // A norm change can alter the available formats and rates, so both menus are
                    // rebuilt while live is stopped, before the restart.
                    ctrl.SelectedIndexChanged += (s, e) =>
                    {
                        try
                        {
                            Model.StopLive();
                            Model.Device.VideoNorm = ctrl.SelectedItem.ToString();
                            UpdateVideoformatMenu();
                            UpdateFramerateMenu();
                            Model.StartLive();
                        }
                        catch
                        {
                            OnStartLiveFailed();
                        }
                        this.UpdateDeviceInfo();
                    };
                }
            }
            else
            {
                this.View.SetMenuItemEnabled(title, false);
                this.View.RemoveMenuItem(title);
            }
        }

        // Workaround, because the driver has RGB24 as default.
        private string GetAutoPixformat(Size size)
        {
            // Chooses the pixel-format part of a format string for the given size. Some device
            // classes have a fixed choice; otherwise the first _colorFormats entry found in the
            // device formats is used.
            string pf = string.Empty;
            ICImageSource icSrc = null;
            if(this.Model.Device.Source is ICImageSource)
            {
                icSrc = this.Model.Device.Source as ICImageSource;
                if(icSrc != null)
                { 
                    // RGB24 is used for the ICy and DFK classes and YUY2 for the DFK3x31GR132
                    // class. The DFx22 class uses the last reported HDMI format, and any other
                    // class falls through to the search below.
                    switch(icSrc.DeviceClass)
                    {
                        case DeviceClass.ICy:
                        case DeviceClass.DFK:
                            pf = "RGB24";
                            break;
                        case DeviceClass.DFK3x31GR132:
                            pf= "YUY2";
                            break;
                        case DeviceClass.DFx22:
                            pf = this._hdmiCompression;
                            break;
                    }
                }
            }
            // By default, try to find the highest pixel format.
            if (pf == string.Empty)
            {
                // Matching is by substring, so a device format list "Y800 (640x480)" and "RGB24
                // (640x480)" yields Y800, the earlier of the two in _colorFormats.
                foreach (var pixFmt in this._colorFormats)
                {
                    if (this.Model.Device.VideoFormats.Any(fmt => fmt.Contains(pixFmt)))
                    {
                        // Select Y800 if Y16 is availabe, but 16 bit gray mode is not active.
                        if (pixFmt == "Y16" && !this._16bitIsEnabled)
                        {
                            // If Y800 is not offered, the code falls through and keeps Y16 even
                            // while 16-bit is off.
                            if (this.Model.Device.VideoFormats.Any(fmt => fmt.Contains("Y800")))
                            {
                                pf = "Y800";
                                break;
                            }
                        }
                        pf = pixFmt;
                        break;
                    }
                }
            }

            // For devices whose name contains the checked model text and that support binning, Y16
            // becomes Y800 at three exact sizes: the full size, the 2x binned size and the 4x
            // binned size.
            if (pf == "Y16")
            {
                // Workaround for binned modes of AFU420.
                if (this.Model.Device.Name.Contains("AFU420") && this.Model.Device.BinningAvailable)
                {
                    var currentBinning = this.Model.Device.Binning;
                    if (size.Width == 7716 && size.Height == 5360 ||
                        (currentBinning == "Binning 2x" && size.Width == 3852 && size.Height == 2680) ||
                        (currentBinning == "Binning 4x" && size.Width == 1920 && size.Height == 1340))
                    {
                        pf = "Y800";
                    }
                }
            }
            return pf;
        }
        /// <summary>
        /// Builds "PIXFMT (WxH)" for the size and applies it only if it differs from the current
        /// format, so repeated calls with the same size do not restart live. A change stops live,
        /// sets the format, rebuilds the rate menu and status line, then restarts.
        /// </summary>
        public void SetVideoformatFromSize(Size size)
        {
            var sizeFormat = string.Format("{0} ({1}x{2})", GetAutoPixformat(size), size.Width, size.Height);
            if(this.Model.Device.VideoformatAvailable && sizeFormat != this.Model.Device.VideoFormat)
            {
                this.Model.StopLive();
                this.Model.Device.VideoFormat = sizeFormat;
                this.UpdateFramerateMenu();
                this.UpdateDeviceInfo();
                this.Model.StartLive();
            }
        }
        /// <summary>
        /// Pause and step buttons exist only for video-file sources. Stepping is possible only
        /// while paused, and the pause button's image switches between play and pause.
        /// </summary>
        public void UpdateVideoMenu()
        {
            string titlePause = "VideoPause";
            string titleStepForward = "VideoForward";
            if (this.DeviceValid && (this.Model.Device.Source is VideoImageSource))
            {
                _cmdVideoPause = this.View.AddMenuButton(MenuIDs.Tab_Device, MenuIDs.Group_Settings, titlePause);
                _cmdVideoPause.Image = MainViewUtil.TryGetImage((Control)this.View, "VideoPause");
                _cmdVideoPause.Click += (s, e) =>
                {
                    if (this.DeviceValid && Model.Device.LiveVideoRunning)
                    {
                        var pause = !Model.Device.Pause;
                        Model.Device.Pause = pause;
                        if (pause)
                        {
                            _cmdVideoPause.Image = MainViewUtil.TryGetImage((Control)this.View, "VideoPlay");
                            _cmdVideoStep.Enabled = true;
                        }
                        else
                        {
                            _cmdVideoPause.Image = MainViewUtil.TryGetImage((Control)this.View, "VideoPause");
                            _cmdVideoStep.Enabled = false;
                        }
                    }
                };

                _cmdVideoStep = this.View.AddMenuButton(MenuIDs.Tab_Device, MenuIDs.Group_Settings, titleStepForward);
                _cmdVideoStep.Image = MainViewUtil.TryGetImage((Control)this.View, "VideoForward");
                _cmdVideoStep.Enabled = false;
                // Each step click advances the video source by one frame.
                _cmdVideoStep.Click += (S, e) => (Model.Device.Source as VideoImageSource).StepForward(1);
            }
            else
            {
                this.View.RemoveMenuItem(titlePause);
                this.View.RemoveMenuItem(titleStepForward);
            }
        }


        /// <summary>
        /// The list shows each distinct size once, even when several pixel formats share it. After
        /// selecting the current size, the format is re-applied at once, so an open format is
        /// switched to the automatic pixel format for that size.
        /// </summary>
        public void UpdateVideoformatMenu()
        {
            string title = ((PropertyID.Videoformat).ToFriendlyString());
            if (this.DeviceValid && this.Model.Device.VideoformatAvailable)
            {
                if (!(this.Model.Device.Source is ICImageSource))
                {
                    View.SetMenuItemEnabled(title, false);
                    View.RemoveMenuItem(title);
                    return;
                }
                var ctrl = this.View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, title);
                _cmdVideoformat = ctrl;
                if (ctrl != null)
                {
                    var originalVideoformats = Model.Device.VideoformatObjects.Select(f => f.Width.ToString() + "x" + f.Height.ToString());
                    var ctrlStringFormats = originalVideoformats.Distinct();
                    ctrl.Image = MainViewUtil.TryGetImage((Control)this.View, PropertyID.Videoformat.ToString());
                    ctrl.Items.AddRange(ctrlStringFormats.ToArray());
                    ctrl.SelectedItem = this.Model.Device.VideoFormatCurrrent.Width.ToString() + "x" + this.Model.Device.VideoFormatCurrrent.Height.ToString();
                    // This call can restart live when the automatic pixel format differs from the
                    // open one, for example "RGB24 (640x480)" becoming "Y800 (640x480)".
                    this.SetVideoformatFromSize(SizeFromString(ctrl.SelectedItem.ToString()));
                    ctrl.SelectedIndexChanged += (s, e) =>
                    {
                        try
                        {
                            this.SetVideoformatFromSize(SizeFromString(ctrl.SelectedItem.ToString()));
                        }
                        catch
                        {
                            OnStartLiveFailed();
                        }
                    };
                    this.UpdateDeviceInfo();
                }
            }
            else
            {
                this.View.SetMenuItemEnabled(title, false);
                this.View.RemoveMenuItem(title);
            }
        }

        /// <summary>
        /// Null when no valid device is open; otherwise whatever histogram image the device holds.
        /// </summary>
        public BRARERIX.Image.ImageDescriptor HistogramImage
        {
            get
            {
                if (DeviceValid)
                {
                    return this.Model.Device.HistogramImage;
                }
                return null;
            }
        }

        /// <summary>
        /// Turns a full format string into its "WxH" text through the device's
        /// ICVideoformatProperty and selects the matching list entry. If no entry matches, the
        /// selection becomes null.
        /// </summary>
        public void UpdateSelectedVideoformat(string format)
        {
            if (this._cmdVideoformat != null)
            {
                var property = Model.Device.Properties.FirstOrDefault(p => p.ID == PropertyID.Videoformat);
                if (property is ICVideoformatProperty)
                {
                    var fmt = (property as ICVideoformatProperty).FormatFromString(format);
                    var fmtStr = fmt.Width.ToString() + "x" + fmt.Height.ToString();

                    object o = _cmdVideoformat.Items.OfType<object>().FirstOrDefault(fmt2 => fmt2.ToString() == fmtStr);

                    this._cmdVideoformat.SelectedItem = o;
                }
            }
        }
        /// <summary>
        /// Selects the rate entry whose text equals the given text exactly, or null if none does;
        /// entries are the two-decimal texts built by UpdateFramerateMenu.
        /// </summary>
        public void UpdateSelectedFramerate(string fps)
        {
            if (this._cmdFramerates != null)
            {
                this._cmdFramerates.SelectedItem = this._cmdFramerates.Items.OfType<object>().FirstOrDefault(fmt => fmt.ToString() == fps.ToString());
            }
        }

        /// <summary>
        /// Unlike the other settings lists, a source without ICImageSource only has this menu
        /// removed, not disabled first.
        /// </summary>
        public void UpdateBinningSkippingMenu()
        {
            string title = (PropertyID.BinningSkipping).ToFriendlyString();
            if (this.DeviceValid && this.Model.Device.BinningAvailable)
            {
                if(!(this.Model.Device.Source is ICImageSource))
                {
                    this.View.RemoveMenuItem(title);
                    return;
                }
                var ctrl = this.View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, title);
                if (ctrl != null)
                {
                    ctrl.Image = MainViewUtil.TryGetImage((Control)this.View, PropertyID.BinningSkipping.ToString());
                    ctrl.Items.AddRange(this.Model.Device.BinningModes.ToArray());
                    ctrl.SelectedItem = this.Model.Device.Binning;
                    ctrl.SelectedIndexChanged += (s, e) =>
                    {
                        try
                        {
                            // Binning changes the available sizes and rates, so the format,
                            // binning and rate menus are rebuilt before live restarts. Assigning
                            // the rate to itself then writes the current rate to the device again.
                            this.Model.Device.Binning = ctrl.SelectedItem.ToString();
                            UpdateVideoformatMenu();
                            UpdateBinningSkippingMenu();
                            UpdateFramerateMenu();
                            this.Model.StartLive();
                            this.Model.Device.Framerate = this.Model.Device.Framerate;
                        }
                        catch(Exception ex)
                        {
                            Log.WriteException(ex);
                            OnStartLiveFailed();
                        }
                        this.UpdateDeviceInfo();
                    };
                }
            }
            else
            {
                this.View.RemoveMenuItem(title);
            }
        }

        /// <summary>
        /// The list holds each device rate rounded to two decimals and written with the current
        /// culture. A change maps the choice back to the nearest device string, so the device
        /// always receives one of its own values.
        /// </summary>
        public void UpdateFramerateMenu()
        {
            string title = (PropertyID.Framerate).ToFriendlyString();
            if (this.DeviceValid && this.Model.Device.FramerateAvailable)
            {
                if(!(this.Model.Device.Source is ICImageSource))
                {
                    View.SetMenuItemEnabled(title, false);
                    View.RemoveMenuItem(title);
                    return;
                }
                var ctrl = this.View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, title);
                this._cmdFramerates = ctrl;
                if (ctrl != null)
                {
                    ctrl.Image = MainViewUtil.TryGetImage((Control)this.View, PropertyID.Framerate.ToString());
                    // Two parsings are logged: the first parses the device strings as given, and
                    // the second turns commas into points before invariant parsing. Only the
                    // second fills the list.
                    var fppsValuesV318 = this.Model.Device.Framerates.Select(str => Math.Round(float.Parse(str, CultureInfo.InvariantCulture),2).ToString());
                    Log.WriteLine("fppsValuesV318: [{0}].", string.Join(",", fppsValuesV318));
                    var fppsValues = this.Model.Device.Framerates.Select(str => Math.Round(float.Parse(str.Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat), 2).ToString());
                    Log.WriteLine("fppsValuesFix: [{0}].", string.Join(",", fppsValues));
                    ctrl.Items.AddRange(fppsValues.ToArray());
                    // The current rate is put through the same rounding, so "30.000000" gives the
                    // entry "30".
                    ctrl.SelectedItem = Math.Round(float.Parse(this.Model.Device.Framerate.Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat), 2).ToString();
                    ctrl.SelectedIndexChanged += (s, e) =>
                    {
                        try
                        {
                            this.Model.StopLive();
                            string newFps = string.Empty;
                            // The entries were written with the current culture, so a comma is
                            // turned back into the point before invariant parsing.
                            var selectedFps = float.Parse(ctrl.SelectedItem.ToString().Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);
                            Log.WriteLine("Framerate::SelectedIndexChanged - selectedFps: {0}", selectedFps);

                            // Picks the device rate closest to the selection. On a tie the first
                            // one wins, because only a strictly smaller difference replaces it.
                            // For example, a selection of 29.97 matches the device string that
                            // rounds to 29.97.
                            var smallestDiff = 999999f;
                            foreach (var f in this.Model.Device.Framerates)
                            {
                                var rounded = (float) Math.Round(float.Parse(f.Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat), 2);
                                var diff = Math.Abs(rounded - selectedFps);
                                if (diff < smallestDiff)
                                {
                                    smallestDiff = diff;
                                    newFps = f;
                                }
                            }
                            Log.WriteLine("New fps: " + newFps.ToString());
                            this.Model.Device.Framerate = newFps;
                            this.Model.StartLive();
                        }
                        catch
                        {
                            OnStartLiveFailed();
                        }
                        this.UpdateDeviceInfo();
                    };
                }
            }
            else
            {
                View.SetMenuItemEnabled(title, false);
                View.RemoveMenuItem(title);
            }
        }

        /// <summary>
        /// Only the check mark changes here; the device and model are left untouched.
        /// </summary>
        public void SetWDRButtonChecked(bool value)
        {
            if (this._wdrButton != null)
            {
                this._wdrButton.Checked = value;
            }
        }

        /// <summary>
        /// Groups the device properties by category and takes the first category, in dictionary
        /// order, that holds any of the given IDs. That category fills a property-page button,
        /// skipping the ignored elements. It returns null when no category matches or the view has
        /// no button for the name.
        /// </summary>
        public MenuButton AddGeneicPropertyButton(string name, List<PropertyElementID> ignore, params PropertyID[] param)
        {
            var dict = this.Model.Device.Properties
                .Select(p => p.Category)
                .Distinct()
                .ToDictionary(k => k, k => this.Model.Device.Properties.Where(p => p.Category == k).ToList());

            var key = dict.Keys.FirstOrDefault(k => dict[k].Any(prop => param.ToList().Any(p => p == prop.ID)));
            if (key != null)
            {
                var button = this.View.GetMenuControl<MenuPropertyPageButton>(MenuIDs.Tab_Device, MenuIDs.Group_Properties, name);
                if (button != null)
                {
                    button.Image = MainViewUtil.TryGetImage((Control)this.View, name);
                    button.Update(View, dict[key], ignore);

                    // The button text is the localized category name followed by the expand tag.
                    button.Text = PropertyDialogController.GetLocalized(key) + " <expand/>";

                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// The button exists only for devices with an AutoWDR property. Clicks apply the new
        /// checked state, and a failure leaves the state as clicked. A stored enabled state is
        /// re-applied to the device when the button is built.
        /// </summary>
        public void UpdateWdrMenu()
        {
            var autoProp = this.Model.Device.Properties.FirstOrDefault(p => p.ID == PropertyID.AutoWDR);
            if (autoProp != null)
            {
                var title = Localization.ResourceManager.GetString("String_MultiFrameOutput");
                _wdrButton = this.View.AddMenuButton(MenuIDs.Tab_Device, MenuIDs.Group_Properties, title);
                _wdrButton.AutoCheckOnClick = true;
                _wdrButton.Image = MainViewUtil.TryGetImage((Control)this.View, "multiFrameOutput");
                _wdrButton.Click += (s, e) =>
                {
                    var btn = (PluginInterface.IMenuButton)s;
                    try
                    {
                        UpdateWDR(btn.Checked);
                    }
                    catch
                    {
                    }
                };
                if (this.Model.WdrEnabled)
                {
                    UpdateWDR(true);
                    SetWDRButtonChecked(true);
                }
            }
        }

        /// <summary>
        /// Keeps the model flag, the device setting and the button check mark in step, in that
        /// order.
        /// </summary>
        public void UpdateWDR(bool enabled)
        {
            this.Model.WdrEnabled = enabled;
            this.Model.Device.AutoWDR = enabled;
            SetWDRButtonChecked(enabled);
        }

        /// <summary>
        /// Presses the one-push auto-focus element if the device has it; otherwise nothing happens.
        /// </summary>
        private void StartAutoFocus()
        {
            this.Model.Device.FindInterface<ButtonInterface>(PropertyID.AutoFocus, PropertyElementID.OnePush)?.Push();
        }

        /// <summary>
        /// When the device offers an auto-focus ROI, it sets a 64x64 region around the clicked
        /// point, turns the ROI on and then switches it off again after a timer. One-push focus
        /// follows in every case, even if the ROI part failed.
        /// </summary>
        private void StartAutoFocus(Point p)
        {
            try
            {
                var roiSwitch = this.Model.Device.FindInterface<SwitchInterface>(PropertyID.AutoFocus, PropertyElementID.Enable);
                if (roiSwitch != null)
                {
                    var x = this.Model.Device.FindInterface<RangeInterface>(PropertyID.AutoFocus, PropertyElementID.Left);
                    var y1 = this.Model.Device.FindInterface<RangeInterface>(PropertyID.AutoFocus, PropertyElementID.Top);
                    var x2 = this.Model.Device.FindInterface<RangeInterface>(PropertyID.AutoFocus, PropertyElementID.Right);
                    var y2 = this.Model.Device.FindInterface<RangeInterface>(PropertyID.AutoFocus, PropertyElementID.Bottom);
                    if (x != null && y1 != null && x2 != null && y2 != null)
                    {
                        roiSwitch.Switch = true;
                        var pointInData = View.DataPointFromWindowPoint(new PointF(p.X, p.Y));
                        // Window coordinates are mapped to image data first. The region is clamped
                        // to the frame, so a click at data (20, 100) in a 640-wide frame gives
                        // left 0, top 68, right 52 and bottom 132.
                        x.Value = (int)Math.Max(0, pointInData.X - 32);
                        y1.Value = (int)Math.Max(0, pointInData.Y - 32);
                        x2.Value = (int)Math.Min(this.Model.Device.VideoFormatCurrrent.Width - 1, pointInData.X + 32);
                        y2.Value = (int)Math.Min(this.Model.Device.VideoFormatCurrrent.Height - 1, pointInData.Y + 32);

                        var fps = float.Parse(this.Model.Device.Framerate.Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat);

                        // The ROI stays on for about 30 frames, capped at 5 seconds, with the rate
                        // limited to between 1 and 30. At 15 fps that is 2000 ms, at 60 fps 1000
                        // ms, and at 2 fps 5000 ms.
                        int timerValue = Math.Min(5000, 30000 / (int)Math.Max(1, (Math.Min(30, fps))));

                        // The timer raises Elapsed on a thread-pool thread, so the ROI switch is
                        // turned off from there, and the timer stops itself on its first tick.
                        var timer = new System.Timers.Timer(timerValue);
                        timer.Elapsed += (s, e) =>
                        {
                            timer.Stop();
                            roiSwitch.Switch = false;
                        };
                        timer.Start();
                    }
                }
            }
            catch
            {
            }
            this.StartAutoFocus();
        }

        /// <summary>
        /// Watches application-wide messages 0x0201 to 0x0203, the left-button down, up and
        /// double-click messages. A left click on any control other than the live view while
        /// point-focus mode is armed cancels the mode.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg >= 0x0201 && m.Msg <= 0x0203 && _onFocusAtPoint)
            {
                var c = Control.FromHandle(m.HWnd);
                if (c != this.View.LiveView)
                {
                    _onFocusAtPoint = false;
                    _focusButton.Checked = false;
                    ((Form)this.View).Cursor = Cursors.Default;
                }
            }

            return false;                       // let the message go to the application
        }

        /// <summary>
        /// The button is added only when the device has a one-push auto-focus button element. Each
        /// press toggles point-focus mode, and the focus runs on the next live-view click through
        /// OnMouseClick.
        /// </summary>
        private void AddAutoFocusButton()
        {
            if (this.Model.Device.FindInterface(PropertyID.AutoFocus, PropertyElementID.OnePush, PropertyInterfaceID.Button)!= null)
            {
                var test = this.Model.Device.FindInterface<SwitchInterface>(PropertyID.AutoFocus, PropertyElementID.Enable);

                _focusButton = this.View.AddMenuButton(MenuIDs.Tab_Device, MenuIDs.Group_Properties, "Auto Focus") as ButtonItem;
                _focusButton.Image = MainViewUtil.TryGetImage((Control)this.View, "Focus");
                _focusButton.Click += (s, e) =>
                {
                    if (!_onFocusAtPoint)
                    {
                        _focusButton.Checked = true;
                        _onFocusAtPoint = true;
                    }
                    else
                    {
                        _focusButton.Checked = false;
                        _onFocusAtPoint = false;
                    }
                };
            }
        }

        /// <summary>
        /// Builds a menu view over the given properties and a property-dialog controller for it.
        /// The two are linked both ways before Reset, with descriptions turned off, and the view
        /// then fills the ribbon group.
        /// </summary>
        private void AddGenericPropertyMenu(string tab,
                                            string ribbonGroup,
                                            PropertyID[] propertyIDs,
                                            PropertyElementID[] elementIDs,
                                            Dictionary<PropertyID, string> customGroups)
        {
            var view = new GenericPropertyMenuView(
                this.Model.Device,
                this,
                tab, ribbonGroup,
                propertyIDs,
                elementIDs,
                customGroups);

            var c = new PropertyDialogDesign.PropertyDialogController(view, this.Model.Device);
            view.Controller = c;
            c.DescriptionEnabled = false;
            view.Reset();
        }
   #endregion
    }
}
