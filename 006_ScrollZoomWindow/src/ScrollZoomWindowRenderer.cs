/*
 * Draws incoming frames for the scroll-zoom window. Frames enter through UpdateImageInternal into
 * a tiled frame that Init creates. Render first draws that frame, rotated and flipped, into an
 * offscreen texture sized to the rotated image, then draws the texture scaled by the zoom factor
 * around the window center, shifted by the window's origin. One lock serializes Init, Render,
 * frame updates, the histogram image and Dispose. Snapshots and grabs are raised through volatile
 * flags and served by the next update or render.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using BRARERIX.Graphics;
using System.Threading.Tasks;
using BRARERIX.Image;
using System.Threading;
using Rendering;
using BRARERIX.Helper;


namespace ScrollZoomWindow
{
    public interface ScrollZoomWindowRenderer
    {
        void Dispose();
        void Init(IRenderer renderer, ScrollZoomWindow window);
        void Render(IRenderer renderer, ScrollZoomWindow ctx);

        void UpdateImageInternal(IRenderer renderer, ScrollZoomWindow ctx, ImageDescriptor bmp);
        void UpdateImageInternal(IRenderer renderer, ScrollZoomWindow ctx, object newImage);
        ImageDescriptor HistogramImage { get; }

        /// <summary>
        /// A task that ends with the next incoming frame as an RGB32 bitmap; null while a snap
        /// is already pending.
        /// </summary>
        Task<Bitmap> SnapImageAsync();

        /// <summary>
        /// Asks for the displayed image (rotated and flipped, not zoomed) to be grabbed on the
        /// next render pass, and returns the one grabbed before (null the first time).
        /// </summary>
        Bitmap GetTransformedImage();
    }

    public class DefaultScrollZoomWindowRenderer : ScrollZoomWindowRenderer, IDisposable
    {
        /// <summary>
        /// Blocks a snapshot task until UpdateImageInternal has converted a frame or Dispose
        /// releases it.
        /// </summary>
        private ManualResetEventSlim _waitHandle = new ManualResetEventSlim();
        private volatile bool _snapImage = false;
        private Bitmap _snapBitmap;
        ImageDescriptor _histImg = null;
        ImageFrame _currentFrame;

        private volatile bool _isInitialized = false;
        private object _renderlock = new object();
        private object _lock = new object();
        private Texture2D _displayImage = null;
        private Bitmap _outbmp = null;
        /// <summary>
        /// Rotated size of the current offscreen texture. It is -1 until the first Render, so the
        /// first pass always creates the texture.
        /// </summary>
        private int _width = -1;
        private int _height = -1;
        private int _w2 = -1;
        private int _h2 = -1;
        private volatile bool _grabFullImage = false;

        /// <summary>
        /// Replaces any earlier frame with one sized to the window's current ImageSize; the frame's
        /// tile layout stays fixed at that size.
        /// </summary>
        public void Init(IRenderer renderer, ScrollZoomWindow ctx)
        {
            lock (_renderlock)
            {
                if (disposedValue)
                    return;

                if (_currentFrame != null)
                {
                    _currentFrame.Dispose();
                    _currentFrame = null;
                }
                _currentFrame = new SplittedImageFrame(renderer, ctx.ImageSize.Width, ctx.ImageSize.Height);
                _isInitialized = true;
            }
        }

        public Bitmap GetTransformedImage()
        {
            _grabFullImage = true;

            return _outbmp;
        }

        public Task<Bitmap> SnapImageAsync()
        {
            if (_snapImage)
            {
                return null;
            }

            var ret = new Task<Bitmap>(() =>
            {
                // The handle is reset before the request is raised, so a frame converted in
                // between still wakes this wait.
                _waitHandle.Reset();
                _snapImage = true;
                _waitHandle.Wait();

                return _snapBitmap;
            });
            ret.Start();

            return ret;
        }

        public void Render(IRenderer renderer, ScrollZoomWindow ctx)
        {
            lock (_renderlock)
            {
                if (disposedValue)
                    return;

                if (!_isInitialized)
                    return;

                var renderCenter = new PointF(ctx.Size.Width / 2f, ctx.Size.Height / 2f);
                var scalex = ctx.HFlip ? (float)(-ctx.ZoomFactor) : (float)(ctx.ZoomFactor);
                var scaley = ctx.VFlip ? (float)(-ctx.ZoomFactor) : (float)(ctx.ZoomFactor);
                // The renderer passed in has to be a TisgxRenderer, or the cast throws; its
                // underlying device does the offscreen drawing.
                BRARERIX.Graphics.Renderer gxRenderer = ((TisgxRenderer)renderer).BrarerixGx;

                bool swap = (ctx.Angle == 90 || ctx.Angle == 270);
                // At 90 and 270 degrees the offscreen texture swaps width and height, so a 1920 ×
                // 1080 frame needs a 1080 × 1920 texture.
                int width = swap ? _currentFrame.Size.Height : _currentFrame.Size.Width;
                int height = swap ? _currentFrame.Size.Width : _currentFrame.Size.Height;
                if (_width != width || _height != height)
                {
                    _width = width;
                    _height = height;

                    _w2 = _currentFrame.Size.Width / 2;
                    _h2 = _currentFrame.Size.Height / 2;

                    if (_displayImage != null)
                    {
                        _displayImage.Dispose();
                    }
                    _displayImage = gxRenderer.CreateTexture(width, height, BRARERIX.Graphics.PixelFormat.Rgb32, BRARERIX.Graphics.TextureFlags.BufferWrite);
                    _displayImage.Handle = new PointF(_displayImage.Size.Width / 2, _displayImage.Size.Height / 2);
                }

                renderer.Blending = BlendMode.Opaque;
                renderer.Filter = FilterMode.NearestNeighbor;
                renderer.Alpha = 1;
                renderer.Color = Color.White;
                renderer.Scaling = new SizeF(1, 1);
                renderer.Rotation = 0;
                renderer.Origin = new PointF(0, 0);
                {
                    // While the offscreen texture is the target, the frame is drawn at its middle
                    // with the window's angle, and with x or y scaled by -1 for a flip. The result
                    // is the full image, rotated and flipped but not zoomed. Setting the target
                    // back to null afterwards returns drawing to the window.
                    gxRenderer.SetTarget(_displayImage);

                    gxRenderer.DrawRectangle(0, 0, 10, 10);
                    gxRenderer.SetShader(null);
                    gxRenderer.SetViewport(0, 0, _displayImage.Size.Width, _displayImage.Size.Height);

                    _currentFrame.Render(renderer, _displayImage.Size.Width / 2,
                  _displayImage.Size.Height / 2, ctx.Angle, ctx.HFlip ? -1 : 1, ctx.VFlip ? -1 : 1);

                    gxRenderer.SetTarget(null);
                }

                // A grab that GetTransformedImage asked for is served here, after the offscreen
                // pass, by copying that texture into _outbmp. The bitmap is reused while the size
                // stays the same.
                if (_grabFullImage)
                {
                    _grabFullImage = false;
                    InStackProfiler.StartSection("Grab FullImage Data");
                    _outbmp = CreateBitmap(_displayImage.Size.Width, _displayImage.Size.Height, ref _outbmp);
                    _displayImage.GetData(_outbmp);
                    _displayImage.CopyResource();
                    InStackProfiler.EndSection();
                }

                // Bilinear filtering smooths views below zoom 2. From zoom 2 up, nearest-neighbor
                // keeps each image pixel a sharp square.
                renderer.Filter = ctx.ZoomFactor < 2.0f ? FilterMode.Bilinear : FilterMode.NearestNeighbor;
                renderer.Alpha = 1;
                renderer.Color = Color.White;
                gxRenderer.PushMatrix();
                gxRenderer.Translate(ctx.Origin.X, ctx.Origin.Y);
                gxRenderer.SetViewport(0, 0, ctx.Size.Width, ctx.Size.Height);
                gxRenderer.DrawTexture(_displayImage, renderCenter.X, renderCenter.Y, ctx.ZoomFactor, ctx.ZoomFactor, 0);
                gxRenderer.PopMatrix();
            }
        }

        /// <summary>
        /// A pending snapshot is served before the lock is taken: the frame is converted into
        /// _snapBitmap, the flag is cleared and the waiting task is released with that bitmap.
        /// </summary>
        public void UpdateImageInternal(IRenderer renderer, ScrollZoomWindow ctx, ImageDescriptor newImage)
        {
            if (_snapImage)
            {
                _snapImage = false;
                _snapBitmap = newImage.CreateRGB32Bitmap(ref _snapBitmap, true);
                _waitHandle.Set();
            }

            lock (_renderlock)
            {
                if (disposedValue)
                    return;

                if (!_isInitialized)
                    return;

                // The frame is kept for HistogramImage, which samples it later under the same
                // lock.
                _lastImg = newImage;
                _currentFrame.UpdateContent(newImage);
            }
        }

        public void UpdateImageInternal(IRenderer renderer, ScrollZoomWindow ctx, object newImage)
        {
            
        }

        ImageDescriptor _lastImg = null;
        /// <summary>
        /// Builds a reduced Rgb32 image of width/16 × height/16 from the last frame by taking the
        /// top-left pixel of each 16 × 16 block, with no averaging; a 1920 × 1080 frame gives 120 ×
        /// 67. The image is kept and reused while that size stays the same. Before the first frame,
        /// the property returns whatever image is held, which is null at first.
        /// </summary>
        public unsafe ImageDescriptor HistogramImage
        {
            get
            {
                lock (_renderlock)
                {
                    InStackProfiler.StartSection("Grab Histogram Data");
                    if (_lastImg != null)
                    {
                        int width = _lastImg.Width / 16;
                        int height = _lastImg.Height / 16;

                        if (_histImg != null)
                        {
                            if (_histImg.Width != width || _histImg.Height != height)
                            {
                                _histImg.Dispose();
                                _histImg = null;
                            }
                        }

                        if (_histImg == null)
                        {
                            _histImg = ImageDescriptor.Create(width, height, ImageType.Rgb32, ref _histImg, true);
                        }

                        ImageDescriptor thumbnail = ImageDescriptor.Create(new Size(width, height), ImageType.Rgb32, ref _histImg, true);

                        using (var a = _lastImg.GetImageData(ImageLockMode.ReadWrite, ImageType.Rgb32))
                        using (var b = thumbnail.GetImageData(ImageLockMode.ReadWrite, ImageType.Rgb32))
                        {
                            int stridea = a.Stride;
                            int strideb = b.Stride;
                            byte* pa = (byte*)a.Ptr;
                            byte* pb = (byte*)b.Ptr;
                            for (int y = 0; y < height; y++)
                            {
                                // The source row pointer steps 16 rows per output row and, below,
                                // 16 pixels per output pixel. Both images are read as 4 bytes per
                                // pixel, the layout the Rgb32 lock requests.
                                RGBA* lpa = (RGBA*)(pa + y * stridea * 16);
                                RGBA* lpb = (RGBA*)(pb + y * strideb);
                                for (int x = 0; x < width; x++)
                                {
                                    RGBA* p = lpa + x * 16;
                                    lpb[x] = *(p);
                                }
                            }
                        }
                    }
                    InStackProfiler.EndSection();

                    return _histImg;
                }
            }
        }

        /// <summary>
        /// Four bytes in B, G, R, A order, so one step of an RGBA pointer is one 32-bit pixel.
        /// </summary>
        private struct RGBA
        {
            public byte B, G, R, A;
        }

        // bmp がnullまたは大きさが違ったら再生成する
        private Bitmap CreateBitmap(int width, int height, ref Bitmap _refBitmap)
        {
            if (_refBitmap != null)
            {
                if (_refBitmap.Width != width || _refBitmap.Height != height)
                {
                    _refBitmap.Dispose();
                    _refBitmap = null;
                }
            }

            if (_refBitmap == null)
            {
                _refBitmap = new Bitmap(width, height);
            }
            // _refBitmap is passed by reference, so when a new bitmap replaces a disposed one, the
            // caller's field is updated too.
            return _refBitmap;
        }

        #region IDisposable Support

        private bool disposedValue = false; // 重複する呼び出しを検出するには


        #endregion

        /// <summary>
        /// Runs under the render lock, so it cannot interleave with Render or Init. Setting the
        /// flag first makes every later call return early. A snap still waiting for a frame ends
        /// with null.
        /// </summary>
        public void Dispose()
        {
            lock (_renderlock)
            {
                if (!disposedValue)
                {
                    disposedValue = true;
                    _isInitialized = false;

                    if (_histImg != null)
                    {
                        _histImg.Dispose();
                        _histImg = null;
                    }
                    if (_currentFrame != null)
                    {
                        _currentFrame.Dispose();
                        _currentFrame = null;
                    }
                    if (_displayImage != null)
                    {
                        _displayImage.Dispose();
                        _displayImage = null;
                    }
                    if (_outbmp != null)
                    {
                        _outbmp.Dispose();
                        _outbmp = null;
                    }
                    if (_snapBitmap != null)
                    {
                        _snapBitmap.Dispose();
                        _snapBitmap = null;
                    }
                    _snapImage = false;
                    _waitHandle.Set();
                }
            }
        }
    }
}
