/*
 * Runs a source texture through a GPU filter pipeline, created on first use, and draws the result
 * zoomed and centered in a scroll-zoom window. The setters pass image adjustments to the pipeline
 * by parameter name. Init must run first: Render and UpdateImageInternal return early until it
 * sets the initialized flag. UpdateImageInternal loads a new frame and raises a flag so that the
 * next Render reruns the pipeline; any other Render only redraws the last result. Snapshot and
 * full-image requests from other threads arrive as flags, and Render serves them by copying GPU
 * data into reusable bitmaps, with texture work in Init, Render, UpdateImageInternal,
 * HistogramImage and Dispose serialized on one render lock.
 */
using System;
using System.Linq;
using System.Drawing;
using BRARERIX.Graphics;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using System.Threading.Tasks;

namespace RenbeTo.Net
{
    internal class ShaderPipelineRenderer : ScrollZoomWindow.ScrollZoomWindowRenderer, IDisposable
    {
        /// <summary>
        /// GetPixColor and Dispose read this field directly; every other member goes through
        /// Pipeline, which creates the instance on first access, so a setter called before Init
        /// already builds the pipeline.
        /// </summary>
        private ShaderPipeline.GPUFilterPipeline _pipeline;
        private Net.ShaderPipeline.GPUFilterPipeline Pipeline
        {
            get
            {
                if (_pipeline == null)
                    _pipeline = new ShaderPipeline.GPUFilterPipeline();
                return _pipeline;
            }
        }

        #region Image Properties Properties
        /// <summary>
        /// Write-only: each value goes straight to the pipeline under its parameter name and no
        /// copy is kept here, so this class cannot report the current value.
        /// </summary>
        public int Brightness
        {
            set
            {
                Pipeline.SetParameter("Brightness", value);
            }
        }
        public int Contrast
        {
            set
            {
                Pipeline.SetParameter("Contrast", value);
            }
        }
        public int Hue
        {
            set
            {
                Pipeline.SetParameter("Hue", value);
            }
        }
        public int Saturation
        {
            set
            {
                Pipeline.SetParameter("Saturation", value);
            }
        }
        public int Gamma
        {
            set
            {
                Pipeline.SetParameter("Gamma", value);
            }
        }
        /// <summary>
        /// The pipeline takes this flag as a number: true is sent as 1 and false as 0.
        /// </summary>
        public bool TonemappingEnabled
        {
            set
            {
                Pipeline.SetParameter("ToneMapping", value ? 1 : 0);
            }
        }
        public int Sharpness
        {
            set
            {
                Pipeline.SetParameter("Sharpness", value);
            }
        }
        public int Denoise
        {
            set
            {
                Pipeline.SetParameter("Denoise", value);
            }
        }

        /// <summary>
        /// The float tonemap values use the same name-keyed SetParameter call as the integer
        /// adjustments above.
        /// </summary>
        public float TonemapM
        {
            set
            {
                Pipeline.SetParameter("TonemapM", value);
            }
        }

        public float TonemapExposure
        {
            set
            {
                Pipeline.SetParameter("TonemapExposure", value);
            }
        }

        public float TonemapB
        {
            set
            {
                Pipeline.SetParameter("TonemapB", value);
            }
        }

        public float TonemapIntensity
        {
            set
            {
                Pipeline.SetParameter("TonemapIntensity", value);
            }
        }
        public float TonemapFactor
        {
            set
            {
                Pipeline.SetParameter("TonemapFactor", value);
            }
        }
        public float TonemapScaleOffset
        {
            set
            {
                Pipeline.SetParameter("TonemapScaleOffset", value);
            }
        }
        public float TonemapScaleFactor
        {
            set
            {
                Pipeline.SetParameter("TonemapScaleFactor", value);
            }
        }
        

        /// <summary>
        /// Unlike the named parameters, the stacking factor is assigned to a property of the
        /// pipeline itself.
        /// </summary>
        public int StackingFactor
        {
            set
            {
                Pipeline.StackingFactor = value;
            }
        }

        /// <summary>
        /// Matches the exact runtime type, so a subclass of T does not count; if several filters
        /// match, the first in Filters wins, and if none does, First throws
        /// InvalidOperationException.
        /// </summary>
        public T GetFilter<T>() where T : ShaderPipeline.GPUFilter
        {
            return (T)Pipeline.Filters.Where(f => f.GetType() == typeof(T)).First();
        }
        #endregion

        /// <param name="renderer">Render target</param>
        /// <param name="ctx">Window in which the picture is displayed</param>
        public void Init(Rendering.IRenderer renderer, ScrollZoomWindow.ScrollZoomWindow ctx)
        {
            // Holding the render lock keeps Render and uploads from touching the source texture
            // while it is replaced; after Dispose the call does nothing.
            lock (_renderlock)
            {
                if (_disposedValue)
                    return;

                if (_srcTexture != null)
                {
                    _srcTexture.Dispose();
                    _srcTexture = null;
                }

                
                // Starts as 32-bit float RGBA at the window's image size; UpdateImageInternal
                // later switches to 8-bit if the incoming image type requires it. The cast
                // requires renderer to be a TisgxRenderer, otherwise it throws
                // InvalidCastException.
                _srcTexture = ((ScrollZoomWindow.TisgxRenderer)renderer).BrarerixGx.CreateTexture(ctx.ImageSize.Width, ctx.ImageSize.Height, PixelFormat.R32G32B32A32_FLOAT, TextureFlags.Target | TextureFlags.Static);
                // Until this is set, Render and both UpdateImageInternal overloads return
                // immediately.
                _isInitialized = true;
            }
        }

        #region image stuff

        /// <summary>
        /// True means the next Render must rerun the pipeline on the source texture; it starts true
        /// so that the first Render after Init runs it once.
        /// </summary>
        private bool _newImage = true;
        private ShaderPipeline.MyTimer pipelineTimer = new ShaderPipeline.MyTimer();
        /// <summary>
        /// Guards only the disposal of the histogram and output bitmaps, nested inside the render
        /// lock in Dispose.
        /// </summary>
        private object _lock = new object();
        private object _renderlock = new object();
      
        /// <summary>
        /// _waitHandle is set by Render once it has served a snapshot request, whether or not the
        /// copy succeeded; _waitHandle2 starts signaled and lets only one snapshot run at a time.
        /// </summary>
        private System.Threading.ManualResetEventSlim _waitHandle = new System.Threading.ManualResetEventSlim();
        private System.Threading.ManualResetEventSlim _waitHandle2 = new System.Threading.ManualResetEventSlim(true);
        /// <summary>
        /// Creates an image from GPU target
        /// </summary>
        public Task<Bitmap> SnapImageAsync()
        {
            // Blocks the caller until any earlier snapshot task has finished, then claims the
            // slot; the task's finally block releases it.
            _waitHandle2.Wait();
            _waitHandle2.Reset();

            Task<Bitmap> t = new Task<Bitmap>(() =>
            {
                Bitmap img=null;

                try
                {
                   
                    // Reset comes before the flag is raised so that a signal left by an earlier
                    // snapshot cannot release this wait; the task then blocks until Render next
                    // runs and serves the request.
                    _waitHandle.Reset();
                    _snapImage = true;
                    _waitHandle.Wait();
                    // Copying gives the caller a Bitmap that later snapshots cannot overwrite. Any
                    // exception, including the one thrown when nothing has been drawn yet and
                    // _snapBitmap is null, leaves img null, so the task returns null.
                    img = new Bitmap(_snapBitmap);
                }
                catch
                {

                }
                finally
                {
                    _waitHandle2.Set();
                }
                return img;

            });

            // A task built with its constructor does not run until it is started.
            t.Start();

            return t;
        }
        #endregion

        private Bitmap _histImg;
        private Bitmap _snapBitmap;
        private Bitmap _outbmp;
        private Bitmap _outbmpToReturn;
        /// <summary>
        /// Volatile because the snapshot task sets it on another thread and Render reads it.
        /// </summary>
        private volatile bool _snapImage;

        /// <summary>
        /// Passed by ref to ImageDescriptor.Create on each histogram read; the descriptor it ends
        /// up holding is what HistogramImage returns.
        /// </summary>
        BRARERIX.Image.ImageDescriptor _localHistImage;

        public BRARERIX.Image.ImageDescriptor HistogramImage
        {
            get
            {
                lock (_renderlock)
                {
                    // The pipeline must produce the histogram image before its buffer is read; if
                    // there is no buffer, or it has been disposed, the property returns null.
                    Pipeline.GrabHistogramImage();
                    var histBuffer = Pipeline.GetHistBuffer();

                    if (histBuffer != null && !histBuffer.IsDisposed)
                    {
                        _localHistImage = BRARERIX.Image.ImageDescriptor.Create(histBuffer.Size, histBuffer.Type, ref _localHistImage, true);
                        _localHistImage._Fill(histBuffer);

                        return _localHistImage;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Render checks this only when it reruns the pipeline, so the full image is grabbed on the
        /// next new frame, not on the next redraw.
        /// </summary>
        private volatile bool _grabFullImage = false;
        public Bitmap GetTransformedImage()
        {
            // Returns the bitmap from an earlier request and clears the slot, so each bitmap is
            // handed out once; a first call usually returns null and only arms the request. The
            // returned object is _outbmp, which Render reuses for the next grab when the size
            // matches.
            _grabFullImage = true;
            if (_outbmpToReturn != null)
            {
                System.Drawing.Bitmap bmp = _outbmpToReturn;
                _outbmpToReturn = null;
                return bmp;
            }
            return null;
        }

        public Color GetPixColor(int x, int y)
        {
            return this._pipeline.UpdateColorPickCoords(x, y);
        }

        public void UpdateCrpImage()
        {
            Pipeline.UpdateCrpImage();
        }

        public void Render(Rendering.IRenderer renderer, ScrollZoomWindow.ScrollZoomWindow ctx)
        {
            BRARERIX.Helper.InStackProfiler.StartSection("ShaderPipelineRenderer::Render");
            lock (_renderlock)
            {
                if (_disposedValue)
                    return;

                if (!_isInitialized)
                    return;


                // Render, like Init, requires renderer to be a TisgxRenderer.
                var gfx = ((ScrollZoomWindow.TisgxRenderer)renderer).BrarerixGx;

                if (_newImage)
                {
                    // Clearing the flag first means the pipeline runs once per uploaded image;
                    // later calls only redraw _lastDisplayImage.
                    _newImage = false;
                    // The flip flags become scale signs, e.g. HFlip on and VFlip off pass -1 and
                    // 1, together with the window's rotation angle.
                    var res = Pipeline.Run(gfx, _srcTexture, ctx.HFlip ? -1 : 1, ctx.VFlip ? -1 : 1, ctx.Angle);
                    // Width and Height are divided as integers before conversion, e.g. 1920x1080
                    // gives (960, 540), and an odd width of 1921 also gives 960.
                    res.Handle = new System.Drawing.PointF(res.Size.Width / 2, (float)(res.Size.Height / 2));
                    _lastDisplayImage = res;
                    if (_grabFullImage)
                    {
                        _grabFullImage = false;
                        BRARERIX.Helper.InStackProfiler.StartSection("Grab FullImage Data");
                        // Copied and flushed before GetData reads it, as in the snap path below.
                        res.CopyResource();
                        gfx.Flush();
                        _outbmp = CreateBitmap(res.Size.Width, res.Size.Height, ref _outbmp);
                        res.GetData(_outbmp);
                        _outbmpToReturn = _outbmp;
                        BRARERIX.Helper.InStackProfiler.EndSection();
                    }
                }

                // Checked on every Render, whether or not the pipeline ran, and served from the
                // latest pipeline output. The finally block sets the wait handle even if the copy
                // throws or no image exists yet, so the waiting snapshot task is released.
                if (_snapImage)
                {
                    BRARERIX.Helper.InStackProfiler.StartSection("SnapImage");
                    try
                    {
                        if (_lastDisplayImage != null)
                        {
                            _lastDisplayImage.CopyResource();
                            gfx.Flush();
                            _snapBitmap = CreateBitmap(_lastDisplayImage.Size.Width, _lastDisplayImage.Size.Height, ref _snapBitmap);
                            _lastDisplayImage.GetData(_snapBitmap);
                        }
                    }
                    finally
                    {
                        _waitHandle.Set();
                        _snapImage = false;
                    }
                    BRARERIX.Helper.InStackProfiler.EndSection();

                }
                // 2d rendering
                gfx.Scale(1, 1);
                // Resets transform, blending, filter, color, target and shader before drawing to
                // the window, so that state left by the pipeline run does not carry over.
                gfx.Rotate(0);
                gfx.Translate(0, 0);
                gfx.SetBlend(BRARERIX.Graphics.BlendMode.Disable);
                gfx.SetFilter(FilterMode.None);
                gfx.SetColor(Color.White);
                gfx.SetTarget(null);
                gfx.SetShader((BRARERIX.Graphics.Shader)null);
                var center = new PointF(ctx.Size.Width / 2f, ctx.Size.Height / 2f);


                renderer.Blending = Rendering.BlendMode.Disable;
                // Linear filtering below 2x zoom and none at 2x or more, e.g. zoom 1.5 is smoothed
                // while zoom 4 shows individual pixels as blocks.
                renderer.Filter = ctx.ZoomFactor < 2 ? Rendering.FilterMode.Linear : Rendering.FilterMode.None;
                renderer.Alpha = 1f;
                renderer.Color = Color.White;

                // Push and pop keep the origin translation to this one draw; the image is drawn at
                // the window center, scaled by ZoomFactor on both axes.
                gfx.PushMatrix();
                gfx.Translate(ctx.Origin.X, ctx.Origin.Y);
                gfx.SetViewport(0, 0, ctx.Size.Width, ctx.Size.Height);
                gfx.DrawTexture(this._lastDisplayImage, center.X, center.Y, ctx.ZoomFactor, ctx.ZoomFactor, 0f);
                gfx.PopMatrix();
                gfx.SetShader((BRARERIX.Graphics.Shader)null);
                BRARERIX.Helper.InStackProfiler.EndSection();
            }
        }

        /// <summary>
        /// Always black, whatever the image or cursor position.
        /// </summary>
        public Color MousePixelColor { get { return Color.Black; } }

        /// <summary>
        /// Keeps the referenced bitmap if its size matches and otherwise disposes it and makes a
        /// new one, writing it back through ref to the caller's field. A new bitmap takes its size
        /// from _lastDisplayImage, and both callers pass that image's current size.
        /// </summary>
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
                _refBitmap = new Bitmap(_lastDisplayImage.Size.Width, _lastDisplayImage.Size.Height);
            return _refBitmap;
        }

        #region Overrides
        #region IDisposable Support
        /// <summary>
        /// Once true, Init, Render and both UpdateImageInternal overloads return early.
        /// </summary>
        private bool _disposedValue = false; // To detect redundant calls
        private bool _isInitialized;

        /// <summary>
        /// Copies a CPU image into the source texture and marks it for one pipeline run at the next
        /// Render; the texture is recreated at the window's image size only when the pixel format
        /// must change.
        /// </summary>
        public void UpdateImageInternal(Rendering.IRenderer renderer, ScrollZoomWindow.ScrollZoomWindow ctx, BRARERIX.Image.ImageDescriptor newImage)
        {
            lock (_renderlock)
            {
                if (_disposedValue)
                    return;

                if (!_isInitialized)
                    return;

                bool recreate = false;
                PixelFormat newFormat = PixelFormat.R32G32B32A32_FLOAT;

                // Float stays only for Double images and 8-bit only for B8G8R8X8, e.g. a float
                // texture receiving B8G8R8X8 becomes R8G8B8A8_UNORM, while an 8-bit texture
                // receiving Double becomes float.
                if (_srcTexture.Format == PixelFormat.R32G32B32A32_FLOAT && newImage.Type != BRARERIX.Image.ImageType.Double) 
                {
                    newFormat = PixelFormat.R8G8B8A8_UNORM;
                    recreate = true;
                }
                else if (_srcTexture.Format == PixelFormat.R8G8B8A8_UNORM && newImage.Type != BRARERIX.Image.ImageType.B8G8R8X8)
                {
                    newFormat = PixelFormat.R32G32B32A32_FLOAT;
                    recreate = true;
                }

                if (recreate)
                {
                    _srcTexture.Dispose();
                    _srcTexture = ((ScrollZoomWindow.TisgxRenderer)renderer).BrarerixGx.CreateTexture(ctx.ImageSize.Width, ctx.ImageSize.Height, newFormat, TextureFlags.Target | TextureFlags.Static);
                }

                // The data is locked read-only for the copy and released by the using block; the
                // stride is passed with it so that padded rows are read correctly.
                using (var data = newImage.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadOnly))
                {
                    _srcTexture.UpdateContent(data.Scan0, data.Width, data.Height, data.Stride);
                }

                _newImage = true;
            }
        }

        /// <summary>
        /// Uses the given texture itself as the pipeline input, without copying; passing null
        /// clears the new-image flag, so Render keeps showing the last result, and anything other
        /// than a Texture2D throws InvalidCastException.
        /// </summary>
        public void UpdateImageInternal(Rendering.IRenderer renderer, ScrollZoomWindow.ScrollZoomWindow ctx, object newImage)
        {
            lock (_renderlock)
            {
                if (_disposedValue)
                    return;

                if (!_isInitialized)
                    return;

                _srcTexture = (Texture2D)newImage;
                _newImage = null != _srcTexture;
            }
        }

        /// <summary>
        /// Runs once, under the render lock, so it cannot interleave with Render; it releases the
        /// pipeline, both textures, and the histogram and output bitmaps.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_renderlock)
            {
                if (!_disposedValue)
                {
                    // With the flags cleared first, any Render or upload that gets the lock
                    // afterwards returns early.
                    _isInitialized = false;
                    _disposedValue = true;

                    if (_pipeline != null)
                    {
                        _pipeline.Dispose();
                        _pipeline = null;
                    }

                    if (_srcTexture != null)
                    {
                        _srcTexture.Dispose();
                        _srcTexture = null;
                    }

                    if (_lastDisplayImage != null)
                    {
                        _lastDisplayImage.Dispose();
                        _lastDisplayImage = null;
                    }

                    lock (_lock)
                    {
                        if (_histImg != null)
                        {
                            _histImg.Dispose();
                            _histImg = null;
                        }
                        if (_outbmp != null)
                        {
                            _outbmp.Dispose();
                            _outbmp = null;
                        }
                    }
                }
            }
        }



        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

        #endregion

        /// <summary>
        /// _lastDisplayImage holds the latest pipeline output that every Render draws; _srcTexture
        /// is the pipeline input that UpdateImageInternal fills.
        /// </summary>
        private BRARERIX.Graphics.Texture2D _lastDisplayImage;
        private BRARERIX.Graphics.Texture2D _srcTexture;



    }
}
