/*
 * Builds and runs a chain of GPU shader filters over a texture, ending in a rotated and mirrored
 * display texture. The enumerator finds every concrete filter class with exactly one
 * GPUFilterAttribute in the assembly and creates them in priority order. It inserts colour-space
 * converters wherever one filter's output format differs from the next one's input, so the chain
 * starts and ends in RGB. Each Run resizes its render targets if needed, feeds the raw frame to
 * the colour-vignette correction and optionally blends it with earlier frames. It then renders
 * every filter through two ping-pong targets, may copy a scaled result into a histogram ring
 * buffer, draws into the display texture and samples one pixel for the colour picker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using BRARERIX.Graphics;
using BRARERIX.Image;

namespace RenbeTo.Net.ShaderPipeline
{
    public class GPUFilterEnumerator : IDisposable
    {
        public List<GPUFilter> InstalledFilters = new List<GPUFilter>();

        public GPUFilterEnumerator()
        {
            var types = Assembly.GetExecutingAssembly().GetTypes();
            if (types == null) return;

            // Sorting by PriorityIndex ascending fixes the order in which filters run; a class
            // with zero or several GPUFilterAttribute entries is left out.
            var filterTypes = from type in types
                              where typeof(GPUFilter).IsAssignableFrom(type) 
                              && type.IsAbstract == false
                              && type.IsInterface == false
                              && type.GetCustomAttributes(typeof(GPUFilterAttribute), false).Count() == 1
                              orderby ((GPUFilterAttribute)type.GetCustomAttributes(typeof(GPUFilterAttribute), false)[0]).PriorityIndex 
                              ascending
                              select type;

            List<GPUFilter> _filters = new List<GPUFilter>();
            foreach (var ft in filterTypes)
            {
                try
                {
                    // Uses the parameterless constructor; a class whose construction throws is
                    // logged and skipped, and the chain is built from the rest.
                    var _filter = Activator.CreateInstance(ft) as GPUFilter;
                    _filters.Add(_filter);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to create instance for filter of class {0}.", ft.FullName);
                    Console.WriteLine(">Exceoption is {0}.", ex);
                }
            }

            var sortedFilters = new List<GPUFilter>();

            // Indexes the first and last created filter, so at least one must have been created.
            // Example: A (RGB in, YUV out), B (YUV in and out), C (RGB in and out) becomes A, B,
            // YUV2RGB, C; had A taken YUV input, RGB2YUV would lead the list.
            if (_filters[0].InputType == ColorFormat.YUV) sortedFilters.Add(RGB2YUV.Instance);
            // Each pass adds the previous filter, then a converter if its output differs from the
            // current filter's input; with one filter the loop is skipped and only the lines below
            // add it.
            for (int i = 1; i < _filters.Count; ++i)
            {
                sortedFilters.Add(_filters[i-1]);
                if ((_filters[i - 1].OutputType == ColorFormat.RGB && _filters[i].InputType == ColorFormat.YUV))
                    sortedFilters.Add(RGB2YUV.Instance);
                else if (_filters[i - 1].OutputType == ColorFormat.YUV && (_filters[i].InputType == ColorFormat.RGB))
                    sortedFilters.Add(YUV2RGB.Instance);
            }
            sortedFilters.Add(_filters[_filters.Count - 1]);
            if (_filters[_filters.Count - 1].OutputType == ColorFormat.YUV) sortedFilters.Add(YUV2RGB.Instance);

            InstalledFilters.AddRange(sortedFilters);
        }

        public void Dispose()
        {
            foreach (var f in InstalledFilters)
            {
                // The converters come from a static Instance and can appear several times in the
                // list, so they are left undisposed here.
                if ((f is RGB2YUV) || (f is YUV2RGB)) continue;
                f.Dispose();
            }
            InstalledFilters.Clear();
        }
    }

    public class GPUFilterPipeline : IDisposable
    {
        private GPUFilterEnumerator _filters = new GPUFilterEnumerator();
        /// <summary>
        /// Holds 256 × 256 R8G8B8X8 histogram images; Run fills a free buffer and pushes it, and
        /// GetHistBuffer returns the display buffer.
        /// </summary>
        private ScrollZoomWindow.RingBuffer _histBuffer = new ScrollZoomWindow.RingBuffer(new Size(HISTOGRAM_IMG_SIZE, HISTOGRAM_IMG_SIZE), ImageType.R8G8B8X8);
        private CRACorrection crpCorrectionUtil = new CRACorrection();

        const int HISTOGRAM_IMG_SIZE = 256;

        /// <summary>
        /// _target0 and _target1 are source-sized targets that Transform alternates between.
        /// </summary>
        Texture2D _target0;
        Texture2D _target1;
        /// <summary>
        /// Sized to the source, with width and height swapped at 90 and 270 degrees; Run returns
        /// it.
        /// </summary>
        Texture2D _displayImage;
        Texture2D _histImg;
        /// <summary>
        /// One-pixel target the colour picker renders into; its content is read back on the
        /// following Run.
        /// </summary>
        Texture2D _colorPickTex;
        /// <summary>
        /// One-shot request set by GrabHistogramImage and cleared by the next Run that serves it.
        /// </summary>
        volatile bool _grabHistImage;
        volatile int _lastColor;
        /// <summary>
        /// Picker coordinates in display-image pixels, used by the next Run.
        /// </summary>
        volatile int mx = 512;
        volatile int my = 512;

        /// <summary>
        /// Start at -1 so the first Initialize always allocates the targets.
        /// </summary>
        int _width = -1;
        int _height = -1;
        /// <summary>
        /// Half the source size, used to move the source centre onto the display centre.
        /// </summary>
        int _w2 = -1;
        int _h2 = -1;

        float _histImgScaleX = 1.0f;
        float _histImgScaleY = 1.0f;

        Shader _stackingShader;
        /// <summary>
        /// Two accumulation targets; stackingIndex names the one holding the latest stacked frame.
        /// </summary>
        Texture2D[] _buffers = new Texture2D[2];
        volatile float _factor = 0;
        int stackingIndex = 0;

        public T GetFilter<T>() where T : GPUFilter
        {
            // Matches the exact runtime type, so a subclass of T is not found; First throws when
            // no filter matches.
            return (T)_filters.InstalledFilters.Where(f => f.GetType() == typeof(T)).First();
        }

        public ImageDescriptor GetHistBuffer()
        {
            return _histBuffer.GetDisplayBuffer();
        }

        public void GrabHistogramImage()
        {
            _grabHistImage = true;
        }

        /// <summary>
        /// Stores the new position for the next Run and returns the colour read at the start of the
        /// last Run's picker step. That pixel was rendered by the Run before, so the result lags
        /// the coordinates.
        /// </summary>
        public Color UpdateColorPickCoords(int x, int y)
        {
            mx = x;
            my = y;
            return Color.FromArgb(_lastColor);
        }

        /// <summary>
        /// Maps the input through a square root: 16 gives 1, 4 gives 0.5, and 0 gives 0, which
        /// turns stacking off.
        /// </summary>
        public int StackingFactor { set { _factor = (float)Math.Pow(value / 16.0f, 0.5); } }

        /// <summary>
        /// Blends the current frame with the accumulated buffer, using a shader compiled on first
        /// use from the embedded stacking resource. The shader reads src and the buffer at
        /// stackingIndex and renders into the other buffer. The index then flips, so the returned
        /// texture becomes the accumulator for the next frame. It stays untouched until the call
        /// after next, since the next call writes into the other buffer.
        /// </summary>
        private Texture2D DoStacking(Renderer renderer, Texture2D src)
        {
            if (_factor == 0) return src;

            if (_stackingShader == null)
            {
                _stackingShader = renderer.CompileShader(Encoding.Default.GetString(Properties.Resources.stacking));
            }

            // Both buffers are always created and freed together, so checking the first one's size
            // is enough; a size change discards the accumulated history.
            if (_buffers[0] != null)
                if (_buffers[0].Size.Width != src.Size.Width || _buffers[0].Size.Height != src.Size.Height)
                {
                    _buffers[0].Dispose();
                    _buffers[0] = null;
                    _buffers[1].Dispose();
                    _buffers[1] = null;
                }
            if (_buffers[0] == null)
            {
                _buffers[0] = renderer.CreateTexture(src.Size.Width, src.Size.Height, PixelFormat.R8G8B8X8, TextureFlags.RenderTarget);
                _buffers[1] = renderer.CreateTexture(src.Size.Width, src.Size.Height, PixelFormat.R8G8B8X8, TextureFlags.RenderTarget);
            }

            _stackingShader.setTexture("shaderTexture", src);
            _stackingShader.setTexture("bufferTexture", _buffers[stackingIndex]);
            _stackingShader.setScalar("factor", _factor);
            _stackingShader.update();

            renderer.SetShader(_stackingShader);
            renderer.SetTarget(_buffers[1- stackingIndex]);
            renderer.SetViewport(0, 0, src.Size.Width, src.Size.Height);
            renderer.DrawTexture(src, 0, 0);
            stackingIndex = 1 - stackingIndex;
            return _buffers[stackingIndex];
        }

        public void UpdateCrpImage()
        {
            crpCorrectionUtil.StartCalibration();
        }

        /// <summary>
        /// Requires a ShaderPipeline.DebayerFilter in the chain, since GetFilter throws otherwise;
        /// the correction sees the frame before stacking and filtering.
        /// </summary>
        private void UpdateColorVingetteImage(Renderer renderer, Texture2D src)
        {
            var bayerFilter = this.GetFilter<ShaderPipeline.DebayerFilter>();
            crpCorrectionUtil.Update(renderer, src, bayerFilter);
        }

        /// <summary>
        /// Gets all filters.
        /// </summary>
        public List<GPUFilter> Filters { get { return _filters.InstalledFilters; } }

        /// <summary>
        /// Runs the image processing pipeline.
        /// </summary>
        /// <param name="renderer">IC Imaging SKD Renderer object.</param>
        /// <param name="src">Image that should be processed.</param>
        /// <param name="sx">The horizontal scaling factor used for mirroring the image verticial about Y axis.</param>
        /// <param name="sy">The vertical scaling factor used for mirroring the image horizontal about X axis.</param>
        /// <param name="angle">The angle by which the image should rotated.</param>
        public unsafe Texture2D Run(Renderer renderer, Texture2D src, float sx, float sy, float angle)
        {
            // Must come first: it reallocates every target when the display size changes and
            // pushes the new sizes into the filter parameters.
            Initialize(renderer, src, angle);

            // Pushed with an identity transform for the filter passes and popped at the end of
            // Run.
            renderer.PushMatrix();
            renderer.Scale(1.0f, 1.0f);
            renderer.Rotate(0.0f);
            renderer.Translate(0.0f, 0.0f);
            renderer.SetBlend(BlendMode.None);
            renderer.SetFilter(FilterMode.Nearest);
            renderer.SetColor(Color.White);

            UpdateColorVingetteImage(renderer, src);
            // When stacking is active, the filters see the blended frame rather than src.
            src = DoStacking(renderer, src);

            // Nearest sampling applied to the vignette and stacking passes; the filter chain and
            // later draws sample linearly.
            renderer.SetFilter(FilterMode.Linear);
            var processedImg = Transform(renderer, src);

            // Capture histogam source image
            if (_grabHistImage)
            {
                _grabHistImage = false;

                BRARERIX.Helper.InStackProfiler.StartSection("Grab Histogram Data");

                renderer.SetShader(null);
                renderer.SetTarget(_histImg);
                renderer.SetViewport(0, 0, _histImg.Size.Width, _histImg.Size.Height);
                // The scale factors shrink the processed image to fill the 256 × 256 target, e.g.
                // 0.25 and 1/3 for a 1024 × 768 source.
                renderer.DrawTexture(processedImg, 0.0f, 0.0f, _histImgScaleX, _histImgScaleY, 0.0f);

                // The read-back pixels go into a free ring-buffer image, which is then pushed so
                // GetHistBuffer can hand it out.
                ImageDescriptor img = _histBuffer.GetFreeBuffer();
                using (var d = img.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, false))
                    _histImg.GetData(d.Scan0, d.Width, d.Height, d.Stride);
                _histBuffer.PushBuffer(img);
                _histImg.CopyResource();

                BRARERIX.Helper.InStackProfiler.EndSection();
            }

            // Copy image to output target
            renderer.SetTarget(_displayImage);
            renderer.DrawRectangle(0, 0, 10, 10);
            renderer.SetShader(null);
            renderer.SetViewport(0, 0, _width, _height);
            renderer.PushMatrix();
            // The transforms apply right to left. The source is first moved so its centre sits at
            // the origin, then mirrored by sx and sy, rotated by angle and moved to the display
            // centre. For a 640 × 480 source at 90 degrees the display is 480 × 640, so the shifts
            // are (-320, -240) and then (240, 320).
            renderer.Translate(_width / 2, _height / 2);
            renderer.Rotate(angle);
            renderer.Scale(sx, sy);
            renderer.Translate(-_w2, -_h2);
            renderer.DrawTexture(processedImg, 0, 0, 1.0f, 1.0f, 0.0f);
            renderer.PopMatrix();

            // Render color values to target
            int lastColor = 0;
            // Reads the pixel rendered by the previous Run before this Run overwrites it.
            _colorPickTex.GetData((IntPtr)(&lastColor), 1, 1, 4);
            _lastColor = lastColor;
            renderer.SetTarget(_colorPickTex);
            renderer.SetViewport(0, 0, 1, 1);
            renderer.PushMatrix();
            renderer.Scale(1.0f, 1.0f);
            // Undoes the centred handle the view renderer gives the display image, whose size is
            // _width by _height (swapped against the source at 90 and 270 degrees).
            renderer.Translate(_width / 2, _height / 2);
            renderer.SetColor(255, 255, 255);
            renderer.DrawRectangle(10000, 10000, 1, 1);
            // Shifts the display image so the pixel at (mx, my) lands on the target's single
            // pixel.
            renderer.DrawTexture(_displayImage, -mx, -my);
            renderer.DrawRectangle(10000, 10000, 1, 1);
            renderer.PopMatrix();
            renderer.SetTarget(null);
            _colorPickTex.CopyResource();

            // Restore previous render target
            renderer.SetTarget(null);
            renderer.SetShader(null);
            renderer.PopMatrix();

            // The returned texture belongs to the pipeline and is redrawn on every Run.
            return _displayImage;
        }

        /// <summary>
        /// Runs all installed filters on the image.
        /// </summary>
        /// <returns>The transformed image.</returns>
        private Texture2D Transform(Renderer renderer, Texture2D src)
        {
            // The first filter always draws src into _target0, and its result is kept whatever it
            // returns. Each later filter draws target into buffer. Only when its Run returns true
            // are the roles swapped and its output type recorded; a false return leaves target as
            // the input for the next filter.
            Texture2D target = _target0;
            Texture2D buffer = _target1;

            Texture2D last = target;
            _filters.InstalledFilters[0].Run(renderer, src, target);
            var lastOutputType = _filters.InstalledFilters[0].OutputType;
            for (int i = 1; i < _filters.InstalledFilters.Count; ++i)
            {
                if (_filters.InstalledFilters[i].Run(renderer, target, buffer))
                {
                    lastOutputType = _filters.InstalledFilters[i].OutputType;
                    SwapTargets(ref target, ref buffer, ref last);
                }
            }

            // Convert to RGB if result is YUV.
            if (lastOutputType == ColorFormat.YUV)
            {
                // lastOutputType belongs to the last filter that returned true, so the result can
                // still be YUV when later filters, including a trailing converter, returned false;
                // this pass converts it.
                YUV2RGB.Instance.Run(renderer, target, buffer);
                SwapTargets(ref target, ref buffer, ref last);
            }

            // last is the texture written most recently, either _target0 or _target1.
            return last;
        }

        private void Initialize(Renderer renderer, Texture2D src, float angle)
        {
            // Only exact 90 and 270 swap the dimensions; any other angle keeps the source size.
            bool rotated = angle == 90.0f || angle == 270.0f;
            int nw = rotated ? src.Size.Height : src.Size.Width;
            int nh = rotated ? src.Size.Width : src.Size.Height;

            // Targets are rebuilt only when the display size changes, which includes the first
            // call.
            if (_width != nw || _height != nh)
            {
                _width = nw;
                _height = nh;
                _w2 = src.Size.Width / 2;
                _h2 = src.Size.Height / 2;

                UpdateShaderTextureSizeParams(src.Size.Width, src.Size.Height);

                if (_colorPickTex != null) _colorPickTex.Dispose();
                _colorPickTex = renderer.CreateTexture(1, 1, PixelFormat.R8G8B8, TextureFlags.RenderTarget);

                if (_target0 != null) _target0.Dispose();
                _target0 = renderer.CreateTexture(src.Size.Width, src.Size.Height, PixelFormat.R8G8B8, TextureFlags.RenderTarget);

                if (_target1 != null) _target1.Dispose();
                _target1 = renderer.CreateTexture(src.Size.Width, src.Size.Height, PixelFormat.R8G8B8, TextureFlags.RenderTarget);

                if (_displayImage != null) _displayImage.Dispose();
                _displayImage = renderer.CreateTexture(nw, nh, PixelFormat.R8G8B8, TextureFlags.RenderTarget);

                if (_histImg != null) _histImg.Dispose();
                _histImgScaleX = HISTOGRAM_IMG_SIZE / ((float)src.Size.Width);
                _histImgScaleY = HISTOGRAM_IMG_SIZE / ((float)src.Size.Height);
                _histImg = renderer.CreateTexture(HISTOGRAM_IMG_SIZE, HISTOGRAM_IMG_SIZE, PixelFormat.R8G8B8, TextureFlags.RenderTarget);
            }
        }

        /// <summary>
        /// Filters exposing Width and Height get the next power of two at or above the source size,
        /// while ImageWidth and ImageHeight get the exact size; e.g. 640 × 480 gives 1024 × 512.
        /// </summary>
        private void UpdateShaderTextureSizeParams(int width, int height)
        {
            int w2size = Pow2Size(width);
            int h2size = Pow2Size(height);

            foreach (var filter in _filters.InstalledFilters)
            {
                if (filter.HasParamater("Width"))
                    filter.SetParameter("Width", w2size);
                if (filter.HasParamater("Height"))
                    filter.SetParameter("Height", h2size);
                if (filter.HasParamater("ImageWidth"))
                    filter.SetParameter("ImageWidth", width);
                if (filter.HasParamater("ImageHeight"))
                    filter.SetParameter("ImageHeight", height);
            }
        }

        private void SwapTargets(ref Texture2D src, ref Texture2D dst, ref Texture2D last)
        {
            // last now points at the target the filter just wrote.
            last = dst;
            // Save the last rendering target which should be swaped
            // next time around for beeing the source texture.
            Texture2D temp = src;
            src = dst;
            dst = temp;
        }

        /// <summary>
        /// Sets the value only on the first installed filter that declares the name; later filters
        /// with the same name keep theirs, and unknown names are only logged.
        /// </summary>
        public void SetParameter(string name, int value)
        {
            var filter = _filters.InstalledFilters.FirstOrDefault(f => f.HasParamater(name));
            if (filter != null) filter.SetParameter(name, value);
            else
            {
                Console.WriteLine("Unknown GPUFilterParmater: " + name);
            }
        }

        public void SetParameter(string name, float value)
        {
            var filter = _filters.InstalledFilters.FirstOrDefault(f => f.HasParamater(name));
            if (filter != null) filter.SetParameter(name, value);
            else
            {
                Console.WriteLine("Unknown GPUFilterParmater: " + name);
            }
        }

        /// <summary>
        /// Doubles from 1 until reaching n, so 640 gives 1024, 512 stays 512, and any n of 1 or
        /// less gives 1.
        /// </summary>
        private int Pow2Size(int n)
        {
            int size = 1;
            while (size < n) size *= 2;
            return size;
        }

        /// <summary>
        /// Releases the filters through the enumerator, which leaves the shared converters alone.
        /// It then releases every texture, the histogram buffer and the stacking shader, nulling
        /// each field after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_filters != null)
            {
                _filters.Dispose();
                _filters = null;
            }

            if (_target0 != null)
            {
                _target0.Dispose();
                _target0 = null;
            }

            if (_target1 != null)
            {
                _target1.Dispose();
                _target1 = null;
            }

            if (_displayImage != null)
            {
                _displayImage.Dispose();
                _displayImage = null;
            }

            if (_histImg != null)
            {
                _histImg.Dispose();
                _histImg = null;
            }

            if (_filters != null)
            {
                _filters.Dispose();
                _filters = null;
            }

            if (_histBuffer != null)
            {
                _histBuffer.Dispose();
                _histBuffer = null;
            }

            if (_colorPickTex != null)
            {
                _colorPickTex.Dispose();
                _colorPickTex = null;
            }

            for (int i = 0; i < _buffers.Length; ++i)
            {
                if (_buffers[i] != null)
                {
                    _buffers[i].Dispose();
                    _buffers[i] = null;
                }
            }

            if (_stackingShader != null)
            {
                _stackingShader.Dispose();
                _stackingShader = null;
            }
        }
    }
}
