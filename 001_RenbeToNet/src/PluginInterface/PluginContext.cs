using System;
using System.Windows.Forms;
using RenbeTo.Net;

namespace PluginInterface
{
    /// <summary>
    /// What a plug-in gets from the host: the main view and the view's events, which the
    /// controller forwards here.
    /// </summary>
    public class PluginContext
    {
        /// <summary>
        /// Creates the context for the given view (the model is not kept: nothing reads it).
        /// </summary>
        public PluginContext(IMainView view, MainViewModel model)
        {
            View = view;
        }

        #region Properties
        /// <summary>
        /// The main view: menus, live view and coordinate mapping.
        /// </summary>
        public IMainView View { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Mouse moved over the live view (window coordinates).
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseMove;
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
        /// The live view draws its overlay; raised on the render thread.
        /// </summary>
        public event EventHandler<RenderOverlayEventArgs> RenderOverlay;
        #endregion

        #region Methods
        /// <summary>
        /// No plug-in listens for the live view's transform: nothing to raise.
        /// </summary>
        public void OnTransformChanged()
        {
        }

        /// <summary>
        /// Raises MouseMove.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e)
        {
            MouseMove?.Invoke(this, e);
        }

        /// <summary>
        /// No plug-in listens for clicks: nothing to raise.
        /// </summary>
        public void OnMouseClick(MouseEventArgs e)
        {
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
        /// No plug-in listens for released keys: nothing to raise.
        /// </summary>
        public void OnKeyUp(KeyEventArgs e)
        {
        }

        /// <summary>
        /// Raises RenderOverlay.
        /// </summary>
        public void OnRenderOverlay(RenderOverlayEventArgs e)
        {
            RenderOverlay?.Invoke(this, e);
        }

        /// <summary>
        /// No plug-in listens for the coming device change: nothing to raise.
        /// </summary>
        public void OnDeviceChange()
        {
        }

        /// <summary>
        /// No plug-in listens for the device change: nothing to raise.
        /// </summary>
        public void OnDeviceChanged()
        {
        }
        #endregion
    }
}
