// Stand-in for the outside renderer library's texture, font and effect contracts (namespace
// Rendering). In this stand-in a texture is a System.Drawing bitmap (BRARERIX.Graphics.Texture2D)
// and a font a System.Drawing font; effects (shaders) are accepted but not run.
using System;
using System.Drawing;

namespace Rendering
{
    /// <summary>
    /// An image the renderer can draw.
    /// </summary>
    public interface ITexture
    {
        /// <summary>
        /// The point of the texture, in texture pixels, that is put at the draw position.
        /// </summary>
        PointF Handle { get; set; }

        /// <summary>
        /// Copies 32-bit BGRX pixels into the texture's top-left size.Width x size.Height area.
        /// </summary>
        /// <param name="data">First pixel of the first line</param>
        /// <param name="size">Area to copy</param>
        /// <param name="stride">Bytes from one line to the next</param>
        void UpdateContent(IntPtr data, Size size, int stride);

        /// <summary>
        /// Releases the texture.
        /// </summary>
        void Free();
    }

    /// <summary>
    /// A font loaded by the renderer (IRenderer.LoadFont).
    /// </summary>
    public interface IFont
    {
    }

    /// <summary>
    /// A pixel effect (shader) with named parameters.
    /// </summary>
    public interface IEffect
    {
        /// <summary>
        /// The effect's parameters by name.
        /// </summary>
        IEffectParameters Parameters { get; }
    }

    /// <summary>
    /// The named parameters of an effect.
    /// </summary>
    public interface IEffectParameters
    {
        /// <summary>
        /// The parameter with the given name.
        /// </summary>
        IEffectParameter this[string name] { get; }
    }

    /// <summary>
    /// One parameter of an effect.
    /// </summary>
    public interface IEffectParameter
    {
        /// <summary>
        /// Binds a texture to the parameter.
        /// </summary>
        void SetValue(ITexture texture);
    }
}
