// Stand-in for the outside BRARERIX graphics library's device renderer (BRARERIX.Graphics.Renderer,
// a GPU renderer). This stand-in draws with System.Drawing and its own pixel loops: it keeps a
// back buffer the size of the window, draws into it (or into a texture set as render target)
// through a matrix stack, and shows it on Present by copying it to a front bitmap that is drawn
// into the window on the UI thread. The render thread never waits for the UI thread: the
// drawing is posted with BeginInvoke.
namespace BRARERIX.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Windows.Forms;
    using Rendering;
    using GdiGraphics = System.Drawing.Graphics;

    /// <summary>
    /// Draws into a window's back buffer or into a render-target texture. Positions pass through
    /// the current matrix (PushMatrix, Translate, PopMatrix) and are clipped to the viewport.
    /// </summary>
    public class Renderer : IDisposable
    {
        #region Fields

        private const int MaxTextureSide = 16384;

        private Control _window;
        private Texture2D _backBuffer;
        private GdiGraphics _backGraphics;
        private Texture2D _frontBuffer;
        private readonly object _frontLock = new object();
        private volatile bool _presentPending;

        private Texture2D _target;
        private GdiGraphics _targetGraphics;
        private Rectangle _viewport;

        private Matrix _matrix = new Matrix();
        private readonly Stack<Matrix> _matrixStack = new Stack<Matrix>();

        #endregion

        /// <summary>
        /// Binds the renderer to a window; the back buffer gets the window's client size.
        /// </summary>
        internal Renderer(Control window)
        {
            _window = window;
            DeviceCaps = new DeviceCaps(MaxTextureSide, MaxTextureSide);
            Color = Color.White;
            Alpha = 1.0f;
            Blend = BlendMode.Alpha;
            Filter = FilterMode.Bilinear;
            LineWidth = 1.0f;
            Resize(window.ClientSize);
            _window.Paint += Window_Paint;
        }

        #region Drawing state (set through TisgxRenderer)

        internal Color Color { get; set; }

        internal float Alpha { get; set; }

        internal BlendMode Blend { get; set; }

        internal FilterMode Filter { get; set; }

        internal float LineWidth { get; set; }

        #endregion

        /// <summary>
        /// Limits of the device.
        /// </summary>
        public DeviceCaps DeviceCaps { get; private set; }

        /// <summary>
        /// Name of the drawing back end.
        /// </summary>
        public string GetDriverName()
        {
            return "System.Drawing " + typeof(GdiGraphics).Assembly.GetName().Version;
        }

        /// <summary>
        /// Creates a black texture.
        /// </summary>
        public Texture2D CreateTexture(int width, int height, PixelFormat format, TextureFlags flags)
        {
            return new Texture2D(width, height, false);
        }

        /// <summary>
        /// Makes a texture the target of the following draws; null draws into the back buffer.
        /// The viewport is reset to the whole target.
        /// </summary>
        public void SetTarget(Texture2D target)
        {
            if (_targetGraphics != null)
            {
                _targetGraphics.Dispose();
                _targetGraphics = null;
            }
            _target = target;
            if (_target != null)
            {
                _targetGraphics = GdiGraphics.FromImage(_target.Bitmap);
                _viewport = new Rectangle(Point.Empty, _target.Size);
            }
            else
            {
                _viewport = new Rectangle(Point.Empty, _backBuffer.Size);
            }
        }

        /// <summary>
        /// Sets the pixel shader for the following draws. The stand-in runs no shaders.
        /// </summary>
        public void SetShader(Shader shader)
        {
        }

        /// <summary>
        /// Clips the following draws to a rectangle of the target, in target pixels.
        /// </summary>
        public void SetViewport(int x, int y, int width, int height)
        {
            _viewport = new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Fills a rectangle in the current colour.
        /// </summary>
        public void DrawRectangle(float x, float y, float width, float height)
        {
            using (var local = new Matrix())
            using (var brush = new SolidBrush(ShapeColor()))
            {
                Prepare(local, true).FillRectangle(brush, x, y, width, height);
            }
        }

        /// <summary>
        /// Saves the current matrix.
        /// </summary>
        public void PushMatrix()
        {
            _matrixStack.Push(_matrix.Clone());
        }

        /// <summary>
        /// Restores the matrix saved by the last PushMatrix.
        /// </summary>
        public void PopMatrix()
        {
            _matrix.Dispose();
            _matrix = _matrixStack.Pop();
        }

        /// <summary>
        /// Moves everything drawn after it by (x, y).
        /// </summary>
        public void Translate(float x, float y)
        {
            _matrix.Translate(x, y);
        }

        /// <summary>
        /// Draws a texture with its handle at (x, y), scaled by (scaleX, scaleY) and rotated by
        /// angle degrees clockwise around the handle.
        /// </summary>
        public void DrawTexture(Texture2D texture, float x, float y, float scaleX, float scaleY, float angle)
        {
            using (var local = LocalMatrix(x, y, angle, scaleX, scaleY, texture.Handle))
            {
                DrawTextureCore(texture, local);
            }
        }

        #region Internal drawing (used by TisgxRenderer)

        /// <summary>
        /// The matrix that maps a point p of a drawn item to
        /// position + rotate(angle) * scale(sx, sy) * (p - handle).
        /// </summary>
        internal static Matrix LocalMatrix(float x, float y, float angle, float scaleX, float scaleY, PointF handle)
        {
            var m = new Matrix();
            // Each call is applied to points before the ones made earlier.
            m.Translate(x, y);
            m.Rotate(angle);
            m.Scale(scaleX, scaleY);
            m.Translate(-handle.X, -handle.Y);
            return m;
        }

        /// <summary>
        /// Recreates the back buffer at a new size and resets the viewport to it.
        /// </summary>
        internal void Resize(Size size)
        {
            size = new Size(Math.Max(1, size.Width), Math.Max(1, size.Height));
            if (_backGraphics != null)
            {
                _backGraphics.Dispose();
            }
            if (_backBuffer != null)
            {
                _backBuffer.Dispose();
            }
            _backBuffer = new Texture2D(size.Width, size.Height, false);
            _backGraphics = GdiGraphics.FromImage(_backBuffer.Bitmap);
            if (_target == null)
            {
                _viewport = new Rectangle(Point.Empty, size);
            }
        }

        /// <summary>
        /// Fills the whole current target with a colour.
        /// </summary>
        internal void Clear(Color color)
        {
            var g = CurrentGraphics;
            g.ResetTransform();
            g.ResetClip();
            g.Clear(Color.FromArgb(255, color));
        }

        /// <summary>
        /// Copies the back buffer to the front buffer and posts drawing it into the window to the
        /// UI thread, without waiting for it. The window's Paint draws it too (exposes).
        /// </summary>
        internal void Present()
        {
            lock (_frontLock)
            {
                if (_frontBuffer == null || _frontBuffer.Size != _backBuffer.Size)
                {
                    if (_frontBuffer != null)
                    {
                        _frontBuffer.Dispose();
                    }
                    _frontBuffer = new Texture2D(_backBuffer.Size.Width, _backBuffer.Size.Height, false);
                }
                unsafe
                {
                    Buffer.MemoryCopy((void*)_backBuffer.Scan0, (void*)_frontBuffer.Scan0, (long)_backBuffer.Stride * _backBuffer.Size.Height, (long)_backBuffer.Stride * _backBuffer.Size.Height);
                }
            }

            var window = _window;
            if (_presentPending || window == null || window.IsDisposed || !window.IsHandleCreated)
            {
                return;
            }
            _presentPending = true;
            try
            {
                window.BeginInvoke(new MethodInvoker(() =>
                {
                    _presentPending = false;
                    if (!window.IsDisposed && window.IsHandleCreated)
                    {
                        using (var g = window.CreateGraphics())
                        {
                            DrawFront(g);
                        }
                    }
                }));
            }
            catch (InvalidOperationException)
            {
                // The window's handle is gone (it is closing): there is nothing to show.
                _presentPending = false;
            }
        }

        /// <summary>
        /// The current colour with the current alpha (opaque when blending is Opaque).
        /// </summary>
        internal Color ShapeColor()
        {
            int a = Blend == BlendMode.Opaque ? 255 : (int)Math.Round(Math.Max(0.0f, Math.Min(1.0f, Alpha)) * 255);
            return Color.FromArgb(a, Color.R, Color.G, Color.B);
        }

        /// <summary>
        /// Draws a texture, mapped by local then the current matrix, multiplied by the current
        /// colour and alpha.
        /// </summary>
        internal void DrawTextureCore(Texture2D texture, Matrix local)
        {
            var size = texture.Size;
            if (Filter == FilterMode.NearestNeighbor)
            {
                // libgdiplus (Mono) samples bilinearly whatever InterpolationMode says, so the
                // nearest texel is picked here.
                using (var m = _matrix.Clone())
                {
                    m.Multiply(local, MatrixOrder.Prepend);
                    DrawNearest(texture, m);
                }
                return;
            }
            var g = Prepare(local, false);
            g.InterpolationMode = InterpolationMode.Bilinear;
            var c = ShapeColor();
            if (c.ToArgb() == Color.White.ToArgb())
            {
                g.DrawImage(texture.Bitmap, new Rectangle(Point.Empty, size), 0, 0, size.Width, size.Height, GraphicsUnit.Pixel);
                return;
            }
            using (var attributes = new ImageAttributes())
            {
                var matrix = new ColorMatrix();
                matrix.Matrix00 = c.R / 255.0f;
                matrix.Matrix11 = c.G / 255.0f;
                matrix.Matrix22 = c.B / 255.0f;
                matrix.Matrix33 = c.A / 255.0f;
                attributes.SetColorMatrix(matrix);
                g.DrawImage(texture.Bitmap, new Rectangle(Point.Empty, size), 0, 0, size.Width, size.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        #endregion

        /// <summary>
        /// Draws a texture mapped by m into the current target, each target pixel inside the
        /// viewport taking the texel under its centre, multiplied by the current colour and laid
        /// over the target by the texel's alpha times the current alpha.
        /// </summary>
        private unsafe void DrawNearest(Texture2D texture, Matrix m)
        {
            var size = texture.Size;
            var target = _target ?? _backBuffer;
            var corners = new[] { new PointF(0, 0), new PointF(size.Width, 0), new PointF(0, size.Height), new PointF(size.Width, size.Height) };
            m.TransformPoints(corners);
            var bounds = Rectangle.FromLTRB(
                (int)Math.Floor(corners.Min(p => p.X)), (int)Math.Floor(corners.Min(p => p.Y)),
                (int)Math.Ceiling(corners.Max(p => p.X)), (int)Math.Ceiling(corners.Max(p => p.Y)));
            var area = Rectangle.Intersect(Rectangle.Intersect(_viewport, new Rectangle(Point.Empty, target.Size)), bounds);
            if (area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            float[] e;
            using (var inverse = m.Clone())
            {
                if (!inverse.IsInvertible)
                {
                    return;
                }
                inverse.Invert();
                e = inverse.Elements;
            }
            float dux = e[0], dvx = e[1], duy = e[2], dvy = e[3], u0 = e[4], v0 = e[5];

            var c = ShapeColor();
            int cr = c.R, cg = c.G, cb = c.B, ca = c.A;
            bool plain = !texture.HasAlpha && c.ToArgb() == Color.White.ToArgb();
            byte* src = (byte*)texture.Scan0;
            int srcStride = texture.Stride;
            int w = size.Width, h = size.Height;

            if (plain && dux == 1 && dvx == 0 && duy == 0 && dvy == 1)
            {
                // Unscaled and unturned: whole line pieces are copied.
                for (int y = area.Top; y < area.Bottom; y++)
                {
                    int ty = (int)Math.Floor(y + 0.5f + v0);
                    int x0 = Math.Max(area.Left, (int)Math.Ceiling(-0.5f - u0));
                    int x1 = Math.Min(area.Right, (int)Math.Ceiling(w - 0.5f - u0));
                    if (ty < 0 || ty >= h || x1 <= x0)
                    {
                        continue;
                    }
                    int tx = (int)Math.Floor(x0 + 0.5f + u0);
                    Buffer.MemoryCopy(src + ty * srcStride + tx * 4, (byte*)target.Scan0 + y * target.Stride + x0 * 4, (x1 - x0) * 4, (x1 - x0) * 4);
                }
                return;
            }

            for (int y = area.Top; y < area.Bottom; y++)
            {
                float px = area.Left + 0.5f;
                float py = y + 0.5f;
                // Texel coordinates of the line's first pixel centre; each pixel to the right
                // adds (dux, dvx).
                float u = px * dux + py * duy + u0;
                float v = px * dvx + py * dvy + v0;
                uint* d = (uint*)((byte*)target.Scan0 + y * target.Stride);
                for (int x = area.Left; x < area.Right; x++, u += dux, v += dvx)
                {
                    if (u < 0 || v < 0 || u >= w || v >= h)
                    {
                        continue;
                    }
                    uint t = *(uint*)(src + (int)v * srcStride + (int)u * 4);
                    if (plain)
                    {
                        d[x] = t | 0xFF000000u;
                        continue;
                    }
                    int a = (texture.HasAlpha ? (int)(t >> 24) : 255) * ca / 255;
                    if (a == 0)
                    {
                        continue;
                    }
                    int r = (int)((t >> 16) & 0xFF) * cr / 255;
                    int g = (int)((t >> 8) & 0xFF) * cg / 255;
                    int b = (int)(t & 0xFF) * cb / 255;
                    if (a < 255)
                    {
                        uint o = d[x];
                        r = (r * a + (int)((o >> 16) & 0xFF) * (255 - a)) / 255;
                        g = (g * a + (int)((o >> 8) & 0xFF) * (255 - a)) / 255;
                        b = (b * a + (int)(o & 0xFF) * (255 - a)) / 255;
                    }
                    d[x] = 0xFF000000u | ((uint)r << 16) | ((uint)g << 8) | (uint)b;
                }
            }
        }

        private GdiGraphics CurrentGraphics
        {
            get { return _target != null ? _targetGraphics : _backGraphics; }
        }

        /// <summary>
        /// Clips the current target to the viewport and sets its transform to the current matrix
        /// applied after local. Shapes are drawn smoothed; pixel centres sit at +0.5, so a
        /// rectangle or texture at whole coordinates covers whole pixels.
        /// </summary>
        internal GdiGraphics Prepare(Matrix local, bool smooth)
        {
            var g = CurrentGraphics;
            g.ResetTransform();
            g.SetClip(_viewport);
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.SmoothingMode = smooth ? SmoothingMode.AntiAlias : SmoothingMode.None;
            g.CompositingMode = CompositingMode.SourceOver;
            using (var m = _matrix.Clone())
            {
                m.Multiply(local, MatrixOrder.Prepend);
                g.Transform = m;
            }
            return g;
        }

        private void Window_Paint(object sender, PaintEventArgs e)
        {
            DrawFront(e.Graphics);
        }

        private void DrawFront(GdiGraphics g)
        {
            lock (_frontLock)
            {
                if (_frontBuffer != null)
                {
                    g.DrawImageUnscaled(_frontBuffer.Bitmap, 0, 0);
                }
            }
        }

        /// <summary>
        /// Unbinds the window and releases the buffers.
        /// </summary>
        public void Dispose()
        {
            if (_window != null)
            {
                _window.Paint -= Window_Paint;
                _window = null;
            }
            SetTarget(null);
            if (_backGraphics != null)
            {
                _backGraphics.Dispose();
                _backGraphics = null;
            }
            if (_backBuffer != null)
            {
                _backBuffer.Dispose();
                _backBuffer = null;
            }
            lock (_frontLock)
            {
                if (_frontBuffer != null)
                {
                    _frontBuffer.Dispose();
                    _frontBuffer = null;
                }
            }
        }
    }
}
