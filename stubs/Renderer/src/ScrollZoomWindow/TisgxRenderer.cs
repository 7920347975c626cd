// Stand-in for ScrollZoomWindow.TisgxRenderer, the binding of the outside renderer library that
// implements Rendering.IRenderer on top of the BRARERIX graphics device (BrarerixGx). This
// stand-in draws with System.Drawing through the stand-in BRARERIX.Graphics.Renderer: textures
// are bitmaps, shapes and text are GDI+ fills, effects (shaders) are accepted but not run.
namespace ScrollZoomWindow
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Windows.Forms;
    using BRARERIX.Graphics;
    using Rendering;
    using GdiGraphics = System.Drawing.Graphics;
    using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

    /// <summary>
    /// IRenderer over the BRARERIX graphics device. A point p of a drawn item lands on
    /// Origin + rotate * scale * (p - handle) + (x, y), then passes the device's matrix.
    /// </summary>
    public class TisgxRenderer : IRenderer
    {
        #region Fields

        private Control _window;
        private Bitmap _measureBitmap;
        private GdiGraphics _measureGraphics;

        #endregion

        /// <summary>
        /// Creates an unbound renderer; Init binds it to a window.
        /// </summary>
        public TisgxRenderer()
        {
            Scaling = new SizeF(1, 1);
            ClearColor = Color.Black;
        }

        /// <summary>
        /// The graphics device drawn through; null before Init.
        /// </summary>
        public BRARERIX.Graphics.Renderer BrarerixGx { get; private set; }

        #region Window

        /// <summary>
        /// Binds the renderer to the control whose window handle is given.
        /// </summary>
        public void Init(IntPtr windowHandle)
        {
            _window = Control.FromHandle(windowHandle);
            BrarerixGx = new BRARERIX.Graphics.Renderer(_window);
            _measureBitmap = new Bitmap(1, 1, GdiPixelFormat.Format32bppArgb);
            _measureGraphics = GdiGraphics.FromImage(_measureBitmap);
        }

        /// <summary>
        /// Recreates the back buffer at the new size.
        /// </summary>
        public void NotifyResize(Size size)
        {
            BrarerixGx.Resize(size);
        }

        /// <summary>
        /// Shows the back buffer: posts drawing it to the window.
        /// </summary>
        public void Flip(PaintEventArgs pe)
        {
            BrarerixGx.Present();
        }

        /// <summary>
        /// Recreates the back buffer at the window's size.
        /// </summary>
        public bool Reset()
        {
            if (_window == null || _window.IsDisposed)
            {
                return false;
            }
            BrarerixGx.Resize(_window.ClientSize);
            return true;
        }

        /// <summary>
        /// Fills the whole target with ClearColor.
        /// </summary>
        public void Cls()
        {
            BrarerixGx.Clear(ClearColor);
        }

        #endregion

        #region State

        /// <summary>
        /// The colour Cls fills with.
        /// </summary>
        public Color ClearColor { get; set; }

        /// <summary>
        /// Offset added to every draw position.
        /// </summary>
        public PointF Origin { get; set; }

        /// <summary>
        /// Texture sampling.
        /// </summary>
        public FilterMode Filter
        {
            get { return BrarerixGx.Filter; }
            set { BrarerixGx.Filter = value; }
        }

        /// <summary>
        /// Blending of drawn pixels.
        /// </summary>
        public BlendMode Blending
        {
            get { return BrarerixGx.Blend; }
            set { BrarerixGx.Blend = value; }
        }

        /// <summary>
        /// Drawing colour (RGB); textures are multiplied by it.
        /// </summary>
        public Color Color
        {
            get { return BrarerixGx.Color; }
            set { BrarerixGx.Color = value; }
        }

        /// <summary>
        /// Opacity, 0 to 1.
        /// </summary>
        public float Alpha
        {
            get { return BrarerixGx.Alpha; }
            set { BrarerixGx.Alpha = value; }
        }

        /// <summary>
        /// Scale of shapes and of textures drawn without their own scale.
        /// </summary>
        public SizeF Scaling { get; set; }

        /// <summary>
        /// Clockwise rotation in degrees of shapes and of textures drawn without their own angle.
        /// </summary>
        public float Rotation { get; set; }

        /// <summary>
        /// Width of lines in pixels.
        /// </summary>
        public float LineWidth
        {
            get { return BrarerixGx.LineWidth; }
            set { BrarerixGx.LineWidth = value; }
        }

        /// <summary>
        /// Pixel effect for the next draws. The stand-in keeps it but runs no shaders.
        /// </summary>
        public IEffect Effect { get; set; }

        #endregion

        #region Shapes

        /// <summary>
        /// Fills a rectangle whose top-left corner is at (x, y).
        /// </summary>
        public void DrawFilledRectangle(float x, float y, float width, float height)
        {
            using (var local = ShapeMatrix(x, y))
            using (var brush = new SolidBrush(BrarerixGx.ShapeColor()))
            {
                BrarerixGx.Prepare(local, true).FillRectangle(brush, 0, 0, width, height);
            }
        }

        /// <summary>
        /// Draws a line from (x1, y1) to (x2, y2).
        /// </summary>
        public void DrawLine(float x1, float y1, float x2, float y2)
        {
            using (var local = ShapeMatrix(x1, y1))
            using (var pen = new Pen(BrarerixGx.ShapeColor(), LineWidth))
            {
                var g = BrarerixGx.Prepare(local, true);
                // Lines lie on pixel centres, so a 1-pixel line at a whole coordinate covers one
                // pixel row or column.
                g.PixelOffsetMode = PixelOffsetMode.None;
                g.DrawLine(pen, 0, 0, x2 - x1, y2 - y1);
            }
        }

        /// <summary>
        /// Draws a line from p1 to p2.
        /// </summary>
        public void DrawLine(PointF p1, PointF p2)
        {
            DrawLine(p1.X, p1.Y, p2.X, p2.Y);
        }

        /// <summary>
        /// Fills the ellipse inside the rectangle whose top-left corner is at (x, y).
        /// </summary>
        public void DrawOval(float x, float y, float width, float height)
        {
            using (var local = ShapeMatrix(x, y))
            using (var brush = new SolidBrush(BrarerixGx.ShapeColor()))
            {
                BrarerixGx.Prepare(local, true).FillEllipse(brush, 0, 0, width, height);
            }
        }

        /// <summary>
        /// Fills a polygon.
        /// </summary>
        public void DrawPolygon(params PointF[] points)
        {
            using (var local = ShapeMatrix(0, 0))
            using (var brush = new SolidBrush(BrarerixGx.ShapeColor()))
            {
                BrarerixGx.Prepare(local, true).FillPolygon(brush, points);
            }
        }

        #endregion

        #region Textures

        /// <summary>
        /// Draws a texture stretched to width x height, with its handle at (x, y).
        /// </summary>
        public void DrawTexture(ITexture texture, float x, float y, float width, float height)
        {
            var t = (Texture2D)texture;
            float sx = width / t.Size.Width;
            float sy = height / t.Size.Height;
            using (var local = Texture2DMatrix(x, y, Rotation, Scaling.Width * sx, Scaling.Height * sy, t.Handle))
            {
                BrarerixGx.DrawTextureCore(t, local);
            }
        }

        /// <summary>
        /// Draws a texture with its own angle and scale, with its handle at (x, y).
        /// </summary>
        public void DrawTexture(ITexture texture, float x, float y, float angle, float scaleX, float scaleY)
        {
            BrarerixGx.DrawTexture((Texture2D)texture, Origin.X + x, Origin.Y + y, scaleX, scaleY, angle);
        }

        /// <summary>
        /// Creates a black texture.
        /// </summary>
        public ITexture CreateTexture(int width, int height, eTextureFlags flags)
        {
            return BrarerixGx.CreateTexture(width, height, BRARERIX.Graphics.PixelFormat.Rgb32, TextureFlags.BufferWrite);
        }

        /// <summary>
        /// Loads a texture from an image embedded in type's assembly, named relative to type's
        /// namespace (e.g. "img.circle.png" next to ScrollZoomWindow.LoadingInfo is the resource
        /// "ScrollZoomWindow.img.circle.png").
        /// </summary>
        public ITexture LoadTexture(Type type, string resource, bool midHandle)
        {
            using (var stream = type.Assembly.GetManifestResourceStream(type, resource))
            {
                using (var image = new Bitmap(stream))
                {
                    var texture = new Texture2D(image.Width, image.Height, true);
                    var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, GdiPixelFormat.Format32bppArgb);
                    try
                    {
                        texture.UpdateContent(data.Scan0, image.Size, data.Stride);
                    }
                    finally
                    {
                        image.UnlockBits(data);
                    }
                    if (midHandle)
                    {
                        texture.Handle = new PointF(image.Width / 2.0f, image.Height / 2.0f);
                    }
                    return texture;
                }
            }
        }

        #endregion

        #region Text

        /// <summary>
        /// Loads a font.
        /// </summary>
        public IFont LoadFont(string name, float size, FontStyle style)
        {
            return new GdiFont(new Font(name, size, style));
        }

        /// <summary>
        /// Size of a text (lines split at '\n') drawn with a font.
        /// </summary>
        public SizeF MeasureString(string text, IFont font)
        {
            lock (_measureGraphics)
            {
                return _measureGraphics.MeasureString(text ?? string.Empty, ((GdiFont)font).Font);
            }
        }

        /// <summary>
        /// Draws a text with its top-left corner at (x, y).
        /// </summary>
        public void DrawText(string text, float x, float y, IFont font)
        {
            using (var local = ShapeMatrix(x, y))
            using (var brush = new SolidBrush(BrarerixGx.ShapeColor()))
            {
                BrarerixGx.Prepare(local, true).DrawString(text ?? string.Empty, ((GdiFont)font).Font, brush, 0, 0);
            }
        }

        #endregion

        private Matrix ShapeMatrix(float x, float y)
        {
            return Texture2DMatrix(x, y, Rotation, Scaling.Width, Scaling.Height, PointF.Empty);
        }

        private Matrix Texture2DMatrix(float x, float y, float angle, float scaleX, float scaleY, PointF handle)
        {
            return BRARERIX.Graphics.Renderer.LocalMatrix(Origin.X + x, Origin.Y + y, angle, scaleX, scaleY, handle);
        }

        /// <summary>
        /// Releases the device and the buffers.
        /// </summary>
        public void Dispose()
        {
            if (BrarerixGx != null)
            {
                BrarerixGx.Dispose();
                BrarerixGx = null;
            }
            if (_measureGraphics != null)
            {
                _measureGraphics.Dispose();
                _measureGraphics = null;
                _measureBitmap.Dispose();
                _measureBitmap = null;
            }
            _window = null;
        }

        /// <summary>
        /// A System.Drawing font.
        /// </summary>
        private sealed class GdiFont : IFont
        {
            public GdiFont(Font font)
            {
                Font = font;
            }

            public Font Font { get; private set; }
        }
    }
}
