using System;
using Rendering;

namespace PluginInterface
{
    /// <summary>
    /// Carries the live view's renderer to the plug-ins while the overlay is drawn (render thread).
    /// </summary>
    public class RenderOverlayEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for the given renderer.
        /// </summary>
        public RenderOverlayEventArgs(IRenderer renderer)
        {
            Renderer = renderer;
        }

        /// <summary>
        /// The renderer the overlay is drawn with; its coordinates are the live view's window
        /// coordinates.
        /// </summary>
        public IRenderer Renderer { get; private set; }
    }
}
