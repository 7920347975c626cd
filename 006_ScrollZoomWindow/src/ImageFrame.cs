using System;
using System.Drawing;
using BRARERIX.Image;
using Rendering;

namespace ScrollZoomWindow
{
    /// <summary>
    /// A frame held as renderer textures: filled from an image, then drawn centred on a point.
    /// </summary>
    public interface ImageFrame : IDisposable
    {
        /// <summary>
        /// Copies an image (32 bits per pixel) into the textures.
        /// </summary>
        void UpdateContent(ImageDescriptor bmp);

        /// <summary>
        /// Draws the frame through an effect, its centre at (x, y), rotated by angle degrees and
        /// scaled by (sx, sy); a negative scale mirrors.
        /// </summary>
        void Render(IRenderer renderer, IEffect effect, float x, float y, float angle, float sx, float sy);

        /// <summary>
        /// Draws the frame, its centre at (x, y), rotated by angle degrees and scaled by
        /// (sx, sy); a negative scale mirrors.
        /// </summary>
        void Render(IRenderer renderer, float x, float y, float angle, float sx, float sy);

        /// <summary>
        /// Size of the frame in pixels.
        /// </summary>
        Size Size { get; }
    }
}
