using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GraphicsGui;
using ImageSource;
using PluginInterface;

namespace RenbeTo.Net
{
    /// <summary>
    /// The main window as the controller, the utilities and the plug-ins see it. Both
    /// ZalnevikMainView and SimpleMainView implement it.
    /// </summary>
    public interface IMainView
    {
        #region Live view
        /// <summary>
        /// Shows the profiler overlay in the live view.
        /// </summary>
        bool DebugOverlayEnabled { set; }
        /// <summary>
        /// Zoom, angle, flips and origin of the live view.
        /// </summary>
        Transform Transform { get; set; }
        /// <summary>
        /// Sets the live view's angle and flips.
        /// </summary>
        void SetLiveViewTransform(int angle, bool vflip, bool hflip);
        /// <summary>
        /// Stops drawing frames.
        /// </summary>
        void StopPreview();
        /// <summary>
        /// Resumes drawing frames.
        /// </summary>
        void StartPreview();
        /// <summary>
        /// Shows an error text in place of the live image.
        /// </summary>
        void OnLiveViewError(string message);
        /// <summary>
        /// Clears the profiler timings.
        /// </summary>
        void ResetProfiler();
        /// <summary>
        /// Keeps the given text (the device pipeline's profile) for the overlay of the next frame.
        /// </summary>
        void UpdateOverlayParams(string text);
        /// <summary>
        /// Runs the enabled filters on the frame of a device's ImageReady event and draws the
        /// result; frameTimeMicroseconds is the expected time between frames.
        /// </summary>
        void UpdateImage(ImageReadyEventArgs e, int frameTimeMicroseconds);
        /// <summary>
        /// Drops the frame shown, so the next frame (of a new size or rate) starts the view anew.
        /// </summary>
        void ResetLiveView();
        /// <summary>
        /// Follows the device's SmoothMotion switch.
        /// </summary>
        bool SmoothMotionEnabled { set; }
        /// <summary>
        /// Maps an image data point to a live view window point.
        /// </summary>
        PointF WindowPointFromDataPoint(PointF p);
        /// <summary>
        /// Maps a live view window point to an image data point.
        /// </summary>
        PointF DataPointFromWindowPoint(PointF p);
        /// <summary>
        /// Adds an overlay layer to the live view.
        /// </summary>
        MyPanel AddLiveViewOverlayLayer(int layer);
        /// <summary>
        /// Size of the live view control.
        /// </summary>
        Size LiveViewSize { get; }
        /// <summary>
        /// The live view control.
        /// </summary>
        Control LiveView { get; }
        #endregion

        #region Device
        /// <summary>
        /// Asks for video format, frame rate, video norm and input channel of the device.
        /// </summary>
        DialogResult ShowDeviceDialog(VideoCaptureDevice device, ref string fmt, ref string fps, ref string videoNorm, ref string inputChannel);
        /// <summary>
        /// Shows the opened device; an empty name disables the device controls.
        /// </summary>
        void UpdateDevice(string name);
        /// <summary>
        /// Shows device name, video format and frame rate in the status bar.
        /// </summary>
        void UpdateDeviceInfo(string device, string videoformat, string framerate);
        /// <summary>
        /// Asks the user to choose a device.
        /// </summary>
        void SelectDevice();
        /// <summary>
        /// Fills the device menu.
        /// </summary>
        void UpdateDeviceList(IEnumerable<string> devices);
        /// <summary>
        /// Whether the snap button can be used.
        /// </summary>
        bool SnapButtonEnabled { set; }
        /// <summary>
        /// Whether the device settings button can be used.
        /// </summary>
        bool DeviceSettingsButtonEnabled { set; }
        #endregion

        #region Dialogs
        /// <summary>
        /// Shows a message box.
        /// </summary>
        DialogResult ShowErrorMessage(string message, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK);
        /// <summary>
        /// Asks for the file name of a snapped image.
        /// </summary>
        DialogResult ShowSaveImageDialog(ref string filename);
        /// <summary>
        /// Asks whether to restart the program for a new language.
        /// </summary>
        DialogResult ShowLangRestartDialog();
        /// <summary>
        /// Closes the sequence timer dialog.
        /// </summary>
        void CloseSequenceTimerDialog();
        /// <summary>
        /// Shows the sequence timer dialog for the process.
        /// </summary>
        void ShowSequenceTimerDialog(ImageSequenceProces process);
        /// <summary>
        /// Shows the image sequence settings dialog.
        /// </summary>
        void ShowImageImageSequenceSettings(SequenceSettings settings);
        /// <summary>
        /// Shows the snap of the named file.
        /// </summary>
        void UpdateSnapFileName(string name);
        /// <summary>
        /// Refreshes the controls of the interface's property.
        /// </summary>
        void UpdatePropertyDialog(PropertyInterface itf);
        /// <summary>
        /// Rebuilds the property dialog for the current device.
        /// </summary>
        void ResetPropertyDialog();
        /// <summary>
        /// Closes the property dialog.
        /// </summary>
        void ClosePropertyDialog();
        /// <summary>
        /// Lists the filters on the filter tab.
        /// </summary>
        void SetInstalledFilters(IEnumerable<IImageTransform> filters);
        #endregion

        #region Menus
        /// <summary>
        /// Removes the named menu item.
        /// </summary>
        void RemoveMenuItem(string itemName);
        /// <summary>
        /// Enables or disables the named menu item.
        /// </summary>
        void SetMenuItemEnabled(string itemName, bool enabled);
        /// <summary>
        /// Enables or disables the named menu (tab).
        /// </summary>
        void SetMenuEnabled(string itemName, bool enabled);
        /// <summary>
        /// Removes all items of a menu group.
        /// </summary>
        void ClearMenu(string tabName, string groupName);
        /// <summary>
        /// Finds or creates a menu item of type T in a menu group.
        /// </summary>
        T GetMenuControl<T>(string tabName, string groupName, string controlName) where T : DevComponents.DotNetBar.BaseItem;
        /// <summary>
        /// Finds or creates a panel in a menu group.
        /// </summary>
        Panel AddMenuPanel(string tabName, string groupName, string controlName);
        /// <summary>
        /// Finds or creates a list button in a menu group.
        /// </summary>
        IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName);
        /// <summary>
        /// Finds or creates a button in a menu group.
        /// </summary>
        IMenuButton AddMenuButton(string tabName, string groupName, string controlName);
        #endregion
    }

    /// <summary>
    /// The controller as the view utilities see it.
    /// </summary>
    public interface IMainViewController
    {
        /// <summary>
        /// Opens the named device (an entry of the device list).
        /// </summary>
        void OnDeviceChange(string name);

        /// <summary>
        /// The image the histogram is computed from; null without a device.
        /// </summary>
        BRARERIX.Image.ImageDescriptor HistogramImage { get; }
    }
}
