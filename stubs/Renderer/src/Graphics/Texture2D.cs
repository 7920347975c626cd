// Stand-in for the outside BRARERIX graphics library's texture (BRARERIX.Graphics.Texture2D),
// which is also what the Rendering renderer hands out as ITexture. Here a texture is a block of
// memory with a System.Drawing bitmap over it, so GDI+ and the stand-in's own pixel loops draw
// from and into the same pixels.
namespace BRARERIX.Graphics
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using Rendering;
    using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

    /// <summary>
    /// A texture: 32-bit pixels (B, G, R and X or, for loaded images, alpha) the renderer draws,
    /// or draws into when it is the render target.
    /// </summary>
    public class Texture2D : ITexture, IDisposable
    {
        private IntPtr _scan0;
        private Bitmap _bitmap;

        /// <summary>
        /// Creates a black texture; with hasAlpha its fourth byte is alpha (not premultiplied),
        /// otherwise it is ignored.
        /// </summary>
        internal Texture2D(int width, int height, bool hasAlpha)
        {
            Size = new Size(width, height);
            Stride = width * 4;
            HasAlpha = hasAlpha;
            long bytes = (long)Stride * height;
            _scan0 = Marshal.AllocHGlobal(new IntPtr(bytes));
            unsafe
            {
                uint* p = (uint*)_scan0;
                for (long i = 0; i < bytes / 4; i++)
                {
                    p[i] = 0;
                }
            }
            _bitmap = new Bitmap(width, height, Stride, hasAlpha ? GdiPixelFormat.Format32bppArgb : GdiPixelFormat.Format32bppRgb, _scan0);
        }

        /// <summary>
        /// The bitmap over the texels; null once disposed.
        /// </summary>
        internal Bitmap Bitmap
        {
            get { return _bitmap; }
        }

        /// <summary>
        /// First texel.
        /// </summary>
        internal IntPtr Scan0
        {
            get { return _scan0; }
        }

        /// <summary>
        /// Bytes per line.
        /// </summary>
        internal int Stride { get; private set; }

        /// <summary>
        /// Whether the fourth byte is alpha.
        /// </summary>
        internal bool HasAlpha { get; private set; }

        /// <summary>
        /// Width and height in texels.
        /// </summary>
        public Size Size { get; private set; }

        /// <summary>
        /// The texel put at the draw position.
        /// </summary>
        public PointF Handle { get; set; }

        /// <summary>
        /// Copies the texture into bmp (alpha set to opaque), as far as both reach.
        /// </summary>
        public unsafe void GetData(Bitmap bmp)
        {
            int width = Math.Min(bmp.Width, Size.Width);
            int height = Math.Min(bmp.Height, Size.Height);
            // Locked from (0, 0): libgdiplus misplaces the lines of a lock at an offset.
            var dst = bmp.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, GdiPixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    uint* s = (uint*)((byte*)_scan0 + y * Stride);
                    uint* d = (uint*)((byte*)dst.Scan0 + y * dst.Stride);
                    for (int x = 0; x < width; x++)
                    {
                        d[x] = s[x] | 0xFF000000u;
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(dst);
            }
        }

        /// <summary>
        /// Makes the texels drawn into a render target readable by GetData. The stand-in's
        /// textures live in memory, so there is no separate copy to make.
        /// </summary>
        public void CopyResource()
        {
        }

        /// <summary>
        /// Copies 32-bit BGRX pixels into the top-left size.Width x size.Height texels. Without
        /// alpha the X byte is set to opaque, since GDI+ reads it as alpha when drawing.
        /// </summary>
        public unsafe void UpdateContent(IntPtr data, Size size, int stride)
        {
            int width = Math.Min(size.Width, Size.Width);
            int height = Math.Min(size.Height, Size.Height);
            for (int y = 0; y < height; y++)
            {
                uint* line = (uint*)((byte*)_scan0 + y * Stride);
                Buffer.MemoryCopy((byte*)data + (long)y * stride, line, width * 4, width * 4);
                for (int x = 0; !HasAlpha && x < width; x++)
                {
                    line[x] |= 0xFF000000u;
                }
            }
        }

        /// <summary>
        /// Releases the texture.
        /// </summary>
        public void Free()
        {
            Dispose();
        }

        /// <summary>
        /// Frees the texels of a texture that was not disposed (a device's textures go with it).
        /// </summary>
        ~Texture2D()
        {
            if (_scan0 != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_scan0);
                _scan0 = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Releases the bitmap and the texels. Safe to call twice.
        /// </summary>
        public void Dispose()
        {
            if (_bitmap != null)
            {
                _bitmap.Dispose();
                _bitmap = null;
                Marshal.FreeHGlobal(_scan0);
                _scan0 = IntPtr.Zero;
                GC.SuppressFinalize(this);
            }
        }
    }
}
