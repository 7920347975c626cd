using System;
using System.Windows.Forms;
using RenbeTo.Net;

namespace PluginInterface
{
    /// <summary>
    /// What a plug-in gets from the host: the main view, the model, and the view's events,
    /// which the controller forwards here.
    /// </summary>
    public class PluginContext
    {
        /// <summary>
        /// Creates the context for the given view and model.
        /// </summary>
        public PluginContext(IMainView view, MainViewModel model)
        {
            View = view;
            Model = model;
        }

        #region Properties
        /// <summary>
        /// The main view: menus, live view and coordinate mapping.
        /// </summary>
        public IMainView View { get; private set; }

        /// <summary>
        /// The model: device and settings.
        /// </summary>
        public MainViewModel Model { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// The live view was zoomed, panned, rotated or flipped (see View.Transform).
        /// </summary>
        public event EventHandler TransformChanged;
        /// <summary>
        /// Mouse moved over the live view (window coordinates).
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseMove;
        /// <summary>
        /// Mouse clicked in the live view.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseClick;
        /// <summary>
        /// Mouse double-clicked in the live view.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseDoubleClick;
        /// <summary>
        /// Mouse button pressed in the live view.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseDown;
        /// <summary>
        /// Mouse button released in the live view.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseUp;
        /// <summary>
        /// Key pressed in the live view.
        /// </summary>
        public event EventHandler<KeyEventArgs> KeyDown;
        /// <summary>
        /// Key released in the live view.
        /// </summary>
        public event EventHandler<KeyEventArgs> KeyUp;
        /// <summary>
        /// The live view draws its overlay; raised on the render thread.
        /// </summary>
        public event EventHandler<RenderOverlayEventArgs> RenderOverlay;
        /// <summary>
        /// The device is about to change.
        /// </summary>
        public event EventHandler DeviceChange;
        /// <summary>
        /// The device has changed (Model.Device is the new one).
        /// </summary>
        public event EventHandler DeviceChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Raises TransformChanged.
        /// </summary>
        public void OnTransformChanged()
        {
            TransformChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises MouseMove.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e)
        {
            MouseMove?.Invoke(this, e);
        }

        /// <summary>
        /// Raises MouseClick.
        /// </summary>
        public void OnMouseClick(MouseEventArgs e)
        {
            MouseClick?.Invoke(this, e);
        }

        /// <summary>
        /// Raises MouseDoubleClick.
        /// </summary>
        public void OnMouseDoubleClick(MouseEventArgs e)
        {
            MouseDoubleClick?.Invoke(this, e);
        }

        /// <summary>
        /// Raises MouseDown.
        /// </summary>
        public void OnMouseDown(MouseEventArgs e)
        {
            MouseDown?.Invoke(this, e);
        }

        /// <summary>
        /// Raises MouseUp.
        /// </summary>
        public void OnMouseUp(MouseEventArgs e)
        {
            MouseUp?.Invoke(this, e);
        }

        /// <summary>
        /// Raises KeyDown.
        /// </summary>
        public void OnKeyDown(KeyEventArgs e)
        {
            KeyDown?.Invoke(this, e);
        }

        /// <summary>
        /// Raises KeyUp.
        /// </summary>
        public void OnKeyUp(KeyEventArgs e)
        {
            KeyUp?.Invoke(this, e);
        }

        /// <summary>
        /// Raises RenderOverlay.
        /// </summary>
        public void OnRenderOverlay(RenderOverlayEventArgs e)
        {
            RenderOverlay?.Invoke(this, e);
        }

        /// <summary>
        /// Raises DeviceChange.
        /// </summary>
        public void OnDeviceChange()
        {
            DeviceChange?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises DeviceChanged.
        /// </summary>
        public void OnDeviceChanged()
        {
            DeviceChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
