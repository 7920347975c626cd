// Stand-in for small types of the outside BRARERIX graphics library (namespace
// BRARERIX.Graphics): the texture pixel formats and flags, the shader handle and the device
// capabilities that DefaultScrollZoomWindowRenderer and ScrollZoomWindow use.
namespace BRARERIX.Graphics
{
    /// <summary>
    /// Pixel layout of a texture.
    /// </summary>
    public enum PixelFormat
    {
        /// <summary>32 bits per pixel in B, G, R, X order.</summary>
        Rgb32,
    }

    /// <summary>
    /// How a texture is used.
    /// </summary>
    [System.Flags]
    public enum TextureFlags
    {
        /// <summary>The texture is written from memory or drawn into as a render target.</summary>
        BufferWrite = 1,
    }

    /// <summary>
    /// A compiled pixel shader. The stand-in cannot compile or run shaders, so no instance is
    /// ever made.
    /// </summary>
    public class Shader
    {
    }

    /// <summary>
    /// Limits of the drawing device.
    /// </summary>
    public class DeviceCaps
    {
        internal DeviceCaps(int maxTextureWidth, int maxTextureHeight)
        {
            MaxTextureWidth = maxTextureWidth;
            MaxTextureHeight = maxTextureHeight;
        }

        /// <summary>
        /// Widest texture the device supports.
        /// </summary>
        public int MaxTextureWidth { get; private set; }

        /// <summary>
        /// Highest texture the device supports.
        /// </summary>
        public int MaxTextureHeight { get; private set; }
    }
}
