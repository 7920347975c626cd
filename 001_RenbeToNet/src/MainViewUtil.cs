using System;
using System.Drawing;
using System.Windows.Forms;
using ImageSource;
using Rendering;

namespace RenbeTo.Net
{
    /// <summary>
    /// The dialogs and helpers both main views share.
    /// </summary>
    public class MainViewUtil
    {
        /// <summary>
        /// Length of the snap animation in milliseconds.
        /// </summary>
        private const long SNAP_ANIMATION_MILLISECS = 1000;

        private IMainView _view;
        private IMainViewController _controller;
        private PropertyDialog _propertyDialog;
        private FilterDialog _filterDialog;
        private IImageTransform _filterDialogFilter;
        private Form _sequenceTimerDialog;
        private HistogramDialog _histogramDialog;
        private volatile string _snapFileName;
        private long _snapStart;
        private IFont _snapFont;

        /// <summary>
        /// Works for the given view and controller.
        /// </summary>
        public MainViewUtil(IMainView view, IMainViewController controller)
        {
            _view = view;
            _controller = controller;
        }

        #region Static helpers
        /// <summary>
        /// The program image of that name, null when there is none. The control is the one the
        /// image is meant for.
        /// </summary>
        public static Image TryGetImage(Control control, string key)
        {
            try
            {
                return Properties.Resources.ResourceManager.GetObject(key) as Image;
            }
            catch (Exception ex)
            {
                Util.Log.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Milliseconds of the system clock.
        /// </summary>
        public static long Millisecs
        {
            get { return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; }
        }
        #endregion

        #region Messages
        /// <summary>
        /// Shows a message box over the view, on the view's thread.
        /// </summary>
        public DialogResult ShowErrorMessage(string message, string caption, MessageBoxButtons buttons)
        {
            var form = (Form)_view;
            if (form.InvokeRequired)
            {
                return (DialogResult)form.Invoke((Func<DialogResult>)(() => ShowErrorMessage(message, caption, buttons)));
            }
            return MessageBox.Show(form, message, caption, buttons);
        }

        /// <summary>
        /// Asks whether to restart the program now for the new language.
        /// </summary>
        public DialogResult ShowLangRestartDialog()
        {
            return MessageBox.Show((Form)_view, Localization.String_RestartForLanguage, MainViewModel.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Asks for the file an image is saved to; the extension names the format.
        /// </summary>
        public DialogResult ShowSaveImageDialog(ref string filename)
        {
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp|TIFF (*.tif)|*.tif|DNG (*.dng)|*.dng";
                dlg.FileName = filename;
                var result = dlg.ShowDialog((Form)_view);
                filename = dlg.FileName;
                return result;
            }
        }
        #endregion

        #region Device
        /// <summary>
        /// Lets the user choose a device; the chosen one is opened through the controller.
        /// </summary>
        public void SelectDevice()
        {
            using (var dlg = new SelectDeviceDialog(VideoCaptureDevice.UniqueDeviceList))
            {
                if (dlg.ShowDialog((Form)_view) == DialogResult.OK)
                {
                    _controller.OnDeviceChange(dlg.SelectedDevice);
                }
            }
        }

        /// <summary>
        /// Asks for video format (a size "WxH"), frame rate, video norm and input channel of the
        /// device; the arguments are set only on OK.
        /// </summary>
        public DialogResult ShowDeviceDialog(VideoCaptureDevice device, ref string fmt, ref string fps, ref string videoNorm, ref string inputChannel)
        {
            using (var dlg = new DeviceDialog(device))
            {
                var result = dlg.ShowDialog((Form)_view);
                if (result == DialogResult.OK)
                {
                    fmt = dlg.VideoFormat;
                    fps = dlg.Framerate;
                    videoNorm = dlg.VideoNorm;
                    inputChannel = dlg.InputChannel;
                }
                return result;
            }
        }
        #endregion

        #region Property dialog
        /// <summary>
        /// Shows the property dialog of the device, beside the view; an open one is rebuilt and
        /// brought to the front.
        /// </summary>
        public void ShowpropertyDialog(VideoCaptureDevice device)
        {
            if (device == null)
            {
                return;
            }
            if (_propertyDialog == null || _propertyDialog.IsDisposed)
            {
                _propertyDialog = new PropertyDialog();
                _propertyDialog.Show((Form)_view);
            }
            else
            {
                _propertyDialog.Reset();
                _propertyDialog.Activate();
            }
        }

        /// <summary>
        /// Runs the action on the open property dialog, on the dialog's thread.
        /// </summary>
        private void WithPropertyDialog(Action<PropertyDialog> action)
        {
            var dlg = _propertyDialog;
            if (dlg == null || dlg.IsDisposed)
            {
                return;
            }
            if (dlg.InvokeRequired)
            {
                dlg.BeginInvoke(action, dlg);
            }
            else
            {
                action(dlg);
            }
        }

        /// <summary>
        /// Refreshes all controls of the open property dialog.
        /// </summary>
        public void UpdatePropertyDialog()
        {
            WithPropertyDialog(dlg => dlg.UpdateControls());
        }

        /// <summary>
        /// Refreshes the controls of one property in the open property dialog.
        /// </summary>
        public void UpdatePropertyDialog(PropertyID id)
        {
            WithPropertyDialog(dlg => dlg.UpdateProperty(id));
        }

        /// <summary>
        /// Refreshes the controls of the interface's property in the open property dialog.
        /// </summary>
        public void UpdatePropertyDialog(PropertyInterface itf)
        {
            WithPropertyDialog(dlg => dlg.UpdateProperty(itf.Element.Property.ID));
        }

        /// <summary>
        /// Rebuilds the open property dialog for the current device.
        /// </summary>
        public void ResetPropertyDialog()
        {
            WithPropertyDialog(dlg => dlg.Reset());
        }

        /// <summary>
        /// Closes the property dialog.
        /// </summary>
        public void ClosePropertyDialog()
        {
            WithPropertyDialog(dlg => dlg.Close());
            _propertyDialog = null;
        }
        #endregion

        #region Filter dialog
        /// <summary>
        /// Runs the action on the open filter dialog.
        /// </summary>
        private void WithFilterDialog(Action<FilterDialog> action)
        {
            if (_filterDialog != null && !_filterDialog.IsDisposed)
            {
                action(_filterDialog);
            }
        }

        /// <summary>
        /// Switches the filter shown in the open filter dialog on or off.
        /// </summary>
        public bool SelectedFilterEnabled
        {
            set { WithFilterDialog(dlg => dlg.SelectedFilterEnabled = value); }
        }

        /// <summary>
        /// Shows the filter in the open filter dialog.
        /// </summary>
        public void UpdateFilterDialog(IImageTransform filter)
        {
            WithFilterDialog(dlg =>
            {
                _filterDialogFilter = filter;
                dlg.Init(filter);
            });
        }

        /// <summary>
        /// Shows the filter dialog, beside the view, for one of the installed filters;
        /// filterEnabledChanged is called with the shown filter when the dialog switches it on
        /// or off.
        /// </summary>
        public void ShowFilterDialog(IImageTransform[] filters, IImageTransform filter, Action<IImageTransform> filterEnabledChanged)
        {
            if (filter == null)
            {
                return;
            }
            if (_filterDialog == null || _filterDialog.IsDisposed)
            {
                _filterDialog = new FilterDialog();
                _filterDialog.FilterEnabled += (s, e) => filterEnabledChanged(_filterDialogFilter);
                _filterDialog.Show((Form)_view);
            }
            UpdateFilterDialog(filter);
            _filterDialog.Activate();
        }

        /// <summary>
        /// Closes the filter dialog.
        /// </summary>
        public void CloseFilterDialog()
        {
            WithFilterDialog(dlg => dlg.Close());
            _filterDialog = null;
        }
        #endregion

        #region Image sequence, snap and histogram
        /// <summary>
        /// Shows the sequence timer dialog of the process.
        /// </summary>
        public void ShowSequenceTimerDialog(ImageSequenceProces process)
        {
            if (_sequenceTimerDialog == null || _sequenceTimerDialog.IsDisposed)
            {
                _sequenceTimerDialog = new SequenceTimerDialog(process);
                _sequenceTimerDialog.Show((Form)_view);
            }
            _sequenceTimerDialog.Activate();
        }

        /// <summary>
        /// Closes the sequence timer dialog.
        /// </summary>
        public void CloseSequenceTimerDialog()
        {
            if (_sequenceTimerDialog != null)
            {
                _sequenceTimerDialog.Close();
                _sequenceTimerDialog = null;
            }
        }

        /// <summary>
        /// Shows the image sequence settings dialog.
        /// </summary>
        public void ShowImageSequenceSettings(SequenceSettings settings)
        {
            using (var dlg = new SequenceSettingsDialog(settings))
            {
                dlg.ShowDialog((Form)_view);
            }
        }

        /// <summary>
        /// Shows the histogram dialog.
        /// </summary>
        public void ShowHistogramDialog()
        {
            if (_histogramDialog == null || _histogramDialog.IsDisposed)
            {
                _histogramDialog = new HistogramDialog(() => _controller.HistogramImage);
                _histogramDialog.Show((Form)_view);
            }
            _histogramDialog.Activate();
        }

        /// <summary>
        /// Starts the snap animation for the saved file.
        /// </summary>
        public void StartSnap(string filename)
        {
            _snapStart = Millisecs;
            _snapFileName = filename;
        }

        /// <summary>
        /// Draws the snap animation over the live view: a white flash that fades out and the
        /// saved file's name, for SNAP_ANIMATION_MILLISECS after StartSnap. Runs on the render
        /// thread.
        /// </summary>
        public void RenderAwesomeSnapAnimation(IRenderer renderer, ScrollZoomWindow.ScrollZoomWindow window)
        {
            string filename = _snapFileName;
            if (filename == null)
            {
                return;
            }
            long elapsed = Millisecs - _snapStart;
            if (elapsed > SNAP_ANIMATION_MILLISECS)
            {
                _snapFileName = null;
                return;
            }
            if (_snapFont == null)
            {
                _snapFont = renderer.LoadFont("Arial", 12.0f, FontStyle.Bold);
            }
            var color = renderer.Color;
            var alpha = renderer.Alpha;
            float fade = 1.0f - (float)elapsed / SNAP_ANIMATION_MILLISECS;

            renderer.Color = Color.White;
            renderer.Alpha = 0.6f * fade;
            renderer.DrawFilledRectangle(0, 0, window.Width, window.Height);
            renderer.Alpha = fade;
            renderer.Color = Color.Black;
            renderer.DrawText(filename, 10, window.Height - 30, _snapFont);

            renderer.Color = color;
            renderer.Alpha = alpha;
        }
        #endregion

        #region Zoom slider
        /// <summary>
        /// Zoom factor for a zoom slider value (percent): 100 gives 1.0.
        /// </summary>
        public float SliderToZoom(int value)
        {
            return value / 100.0f;
        }

        /// <summary>
        /// Zoom slider value (percent) for a zoom factor; the slider keeps it within its range.
        /// </summary>
        public int zoomToSlider(float zoom)
        {
            return (int)(zoom * 100);
        }
        #endregion
    }
}
