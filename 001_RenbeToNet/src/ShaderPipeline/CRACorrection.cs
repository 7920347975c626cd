/*
 * Keeps a half-resolution "white image" render texture and hands it to the debayer filter as its
 * ColorVingetteTexture. Update runs once per frame. While CRPCorrectionEnabled is set, it makes
 * sure that texture exists at half the source size, either by restoring the cached bitmap after a
 * graphics reinit or by loading a PNG stored for the active device and video format. If no PNG is
 * found, it turns the correction off. StartCalibration begins a three-frame sequence driven by
 * later Update calls: render the downscaled source into the texture, copy the resource, then read
 * it back, measure its brightness and save it as the new PNG.
 */
using System;
using System.Text;
using BRARERIX.Image;
using ImageSource;
using BRARERIX.Graphics;
using RenbeTo.Net.Properties;
using BRARERIX.Helper;

namespace RenbeTo.Net.ShaderPipeline
{
    class CRACorrection
    {
        /// <summary>
        /// Compiled on first use by GetShader and reused after that; only the mono calibration path
        /// needs it.
        /// </summary>
        BRARERIX.Graphics.Shader _debayerOnlyShader;

        /// <summary>
        /// Always half the source width and height; for a 1920x1080 source it is 960x540.
        /// </summary>
        BRARERIX.Graphics.Texture2D _whiteImageTexture;
        /// <summary>
        /// In the mono path this is a full-size texture this class owns, holding the debayered
        /// frame. In the color path it is the borrowed source texture itself, held only until
        /// UpdateTexture returns.
        /// </summary>
        BRARERIX.Graphics.Texture2D _tmpTexture;
        /// <summary>
        /// True only after the mono path has filled _tmpTexture; tells SaveTexture to dispose it
        /// once the readback is done.
        /// </summary>
        bool _freeTmpTarget;

        bool wasEnabled = false;


        /// <summary>
        /// Each value matches a value of _colorVingetteCalibStep, so the switch in Update casts the
        /// counter straight to this enum.
        /// </summary>
        enum Step
        {
            UpdateTexture = 0,
            StartTextureDownload,
            EndTextureDoanload
        }

        /// <summary>
        /// CPU copy of the current white image, set by loading or by calibration. Update uses it to
        /// refill the texture after a reinit leaves the texture at zero width.
        /// </summary>
        System.Drawing.Bitmap _lastWhiteImageData = null;
        /// <summary>
        /// 3 means no calibration is running. Values 0 to 2 select the step that the next Update
        /// call performs.
        /// </summary>
        int _colorVingetteCalibStep = 3;

        /// <summary>
        /// Arms calibration only; the work happens over the next three Update calls.
        /// </summary>
        public void StartCalibration()
        {
            _colorVingetteCalibStep = 0;
        }
        /// <summary>
        /// The calibration block below runs whether or not the correction is enabled. An early
        /// return after a failed load skips that frame's calibration step without advancing the
        /// counter.
        /// </summary>
        public void Update(Renderer renderer, BRARERIX.Graphics.Texture2D src, DebayerFilter pipelineDebayer)
        {
            if (pipelineDebayer.CRPCorrectionEnabled)
            {
                // Must match the scale used in UpdateTexture and SaveTexture, or the size check
                // below would keep reloading the image.
                float outScale = 0.5f;
                int width = (int)((float)src.Size.Width * outScale);
                int height = (int)((float)src.Size.Height * outScale);

                if (_whiteImageTexture != null)
                {
                    //Device has been reconnected and the graphic has been reinitialized
                    if (_whiteImageTexture.Size.Width == 0 && _lastWhiteImageData != null)
                    {
                        // GetTexture sees the zero width as a size mismatch, so it disposes the
                        // dead texture and creates a new one at the current half size.
                        _whiteImageTexture = GetTexture(renderer, src, ref _whiteImageTexture, width, height);
                        _whiteImageTexture.UpdateContent(_lastWhiteImageData);
                        pipelineDebayer.ColorVingetteTexture = _whiteImageTexture;
                    }
                }

                // Also fires when the source resolution changes. The stored PNG is then reloaded
                // and uploaded into a texture resized to the new half size.
                if ((_whiteImageTexture == null || (_whiteImageTexture.Size.Width != width || _whiteImageTexture.Size.Height != height)))
                {
                    if (this.LoadWhiteImage() == true)
                    {
                        _whiteImageTexture = GetTexture(renderer, src, ref _whiteImageTexture, width, height);
                        _whiteImageTexture.UpdateContent(_lastWhiteImageData);
                        pipelineDebayer.ColorVingetteTexture = _whiteImageTexture;
                    }
                    else
                    {
                        // With no stored image for this device and format, the correction is
                        // switched off and MainViewController is told, instead of shading with a
                        // missing texture.
                        pipelineDebayer.CRPCorrectionEnabled = false;
                        MainViewController.Instance.OnInvalidWhiteImage(false);
                        return;
                    }
                }
            }

            if (_colorVingetteCalibStep < 3)
            {
                bool isColor = pipelineDebayer.BayerFormat != BayerFormat.Mono;
                switch ((Step)_colorVingetteCalibStep)
                {
                    case Step.UpdateTexture:
                        UpdateTexture(renderer, src, pipelineDebayer, isColor);
                        break;
                    case Step.StartTextureDownload:
                        CopyResource();
                        break;
                    case Step.EndTextureDoanload:
                        this.SaveTexture(src, pipelineDebayer);
                        break;
                }
                // Advancing after each case spreads the sequence over frames: StartCalibration
                // sets 0, frame 1 renders, frame 2 copies, frame 3 saves, and the counter then
                // stops at 3.
                _colorVingetteCalibStep += 1;
            }

            wasEnabled = pipelineDebayer.CRPCorrectionEnabled;
            renderer.SetColor(System.Drawing.Color.White);
        }

        public void CopyResource()
        {
            _whiteImageTexture.CopyResource();
        }

        /// <summary>
        /// Recomputes the half size from src, so src must have the same size it had during
        /// UpdateTexture. Otherwise the descriptor would not match _whiteImageTexture for GetData.
        /// </summary>
        public void SaveTexture(BRARERIX.Graphics.Texture2D src, DebayerFilter pipelineDebayer)
        {
            float outScale = 0.5f;
            int width = (int)((float)src.Size.Width * outScale);
            int height = (int)((float)src.Size.Height * outScale);
            using (ImageDescriptor descriptor = ImageDescriptor.Create(new System.Drawing.Size(width, height), ImageType.RGB32))
            {
                using (ImageData data = descriptor.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, false))
                {
                    _whiteImageTexture.GetData(data.Scan0, data.Width, data.Height, data.Stride);

                    int brightness = RenbeTo.Net.ShaderPipeline.Dfk73.GetImageBrightness(data);
                    // Scales the integer brightness by 1/255; a result of 128 gives about 0.502.
                    pipelineDebayer.CRPCorrectionBrightness = ((float)brightness) / 255.0f;
                    System.Console.WriteLine("CRTCorrectionImageBrightness: " + brightness);
                }

                // The previous bitmap is disposed before being replaced, so only one CPU copy is
                // held at a time.
                if (_lastWhiteImageData != null)
                {
                    _lastWhiteImageData.Dispose();
                }
                _lastWhiteImageData = descriptor.CreateRGB32Bitmap(); ;
                // Saving is skipped when no valid device is active, in which case the new image
                // lives only in memory.
                this.SaveWhiteImage();
                descriptor.Dispose();
            }
            // Only the mono path owns _tmpTexture; the color path has already dropped the source
            // texture it borrowed.
            if (_freeTmpTarget == true)
            {
                _freeTmpTarget = false;
                _tmpTexture.Dispose();
                _tmpTexture = null;
            }
        }

        /// <summary>
        /// The folder and file name built here must stay identical to those in LoadWhiteImage, or a
        /// saved image will never be found again.
        /// </summary>
        private void SaveWhiteImage()
        {
            var activeDevice = MainViewController.Instance.Model.Device;
            if (activeDevice != null && activeDevice.DeviceValid)
            {
                var path = MainViewController.Instance.Model.ProgramPath;
                var name = activeDevice.ToString();
                var format = activeDevice.VideoFormat;

                string subFolder = System.IO.Path.Combine(path, "CRACorrection");
                if (System.IO.Directory.Exists(subFolder) == false)
                {
                    System.IO.Directory.CreateDirectory(subFolder);
                }

                // One file per device string and video format, so each format keeps its own white
                // image, for example "<device>__<format>.png".
                string fileName = System.IO.Path.Combine(subFolder, name + "__" + format + ".png");
                _lastWhiteImageData.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        /// <summary>
        /// Returns false when there is no valid device or the file is missing. On success the
        /// bitmap is left in _lastWhiteImageData for the caller to upload.
        /// </summary>
        private bool LoadWhiteImage()
        {
            var activeDevice = MainViewController.Instance.Model.Device;
            if (activeDevice != null && activeDevice.DeviceValid)
            {
                var path = MainViewController.Instance.Model.ProgramPath;
                var name = activeDevice.ToString();
                var format = activeDevice.VideoFormat;

                string subFolder = System.IO.Path.Combine(path, "CRACorrection");

                string fileName = System.IO.Path.Combine(subFolder, name + "__" + format + ".png");
                if (System.IO.File.Exists(fileName) == true)
                {
                    if (_lastWhiteImageData != null)
                    {
                        _lastWhiteImageData.Dispose();
                        _lastWhiteImageData = null;
                    }
                    _lastWhiteImageData = new System.Drawing.Bitmap(fileName);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws the current frame, scaled by 0.5, into _whiteImageTexture and installs that
        /// texture on the debayer filter right away, before the readback steps run.
        /// </summary>
        public void UpdateTexture(Renderer renderer, BRARERIX.Graphics.Texture2D src, DebayerFilter pipelineDebayer, bool isColor)
        {
            InStackProfiler.StartSection("UpdateColorVingetteImage");

            float outScale = 0.5f;

            int width = (int)((float)src.Size.Width * outScale);
            int height = (int)((float)src.Size.Height * outScale);

            // Mono sources are first passed through the debayer-only shader at full size, so that
            // the downscaled white image holds the same debayered content.
            if (isColor == false)
            {
                this.GetShader(renderer, global::RenbeTo.Net.Properties.Resources.only_debayer, ref _debayerOnlyShader);

                this.GetTexture(renderer, src, ref _tmpTexture, src.Size.Width, src.Size.Height);
                _debayerOnlyShader.setScalar("firstRed_0", pipelineDebayer.FirstRed[0]);
                _debayerOnlyShader.setScalar("firstRed_1", pipelineDebayer.FirstRed[1]);
                // The inverse dimensions come from the debayer filter, not from src.
                _debayerOnlyShader.setScalar("invTexWidth", 1.0f / (float)pipelineDebayer.Width);
                _debayerOnlyShader.setScalar("invTexHeight", 1.0f / (float)pipelineDebayer.Height);
                _debayerOnlyShader.setTexture("shaderTexture", src);
                _debayerOnlyShader.update();

                renderer.SetShader(_debayerOnlyShader);
                renderer.SetTarget(_tmpTexture);
                renderer.SetViewport(0, 0, src.Size.Width, src.Size.Height);
                renderer.DrawTexture(src, 0, 0);
                _freeTmpTarget = true;
            }
            else
            {
                // Color sources are drawn directly, so no intermediate texture is allocated or
                // freed.
                _tmpTexture = src;
                _freeTmpTarget = false;
            }


            // Reuses _whiteImageTexture when its size already matches, otherwise recreates it.
            this.GetTexture(renderer, src, ref _whiteImageTexture, width, height);
            renderer.SetShader(null);
            renderer.SetTarget(_whiteImageTexture);
            renderer.SetViewport(0, 0, _whiteImageTexture.Size.Width, _whiteImageTexture.Size.Height);
            // Filtered sampling makes the half-scale draw blend neighboring pixels instead of
            // dropping them.
            renderer.SetFilter(FilterMode.Good);

            renderer.DrawTexture(_tmpTexture, 0, 0, outScale, outScale, 0);
            // The color path only borrowed the source texture; dropping it keeps a later mono
            // calibration from drawing into it or disposing it.
            if (isColor)
            {
                _tmpTexture = null;
            }
            pipelineDebayer.ColorVingetteTexture = _whiteImageTexture;

            InStackProfiler.EndSection();
        }

        /// <summary>
        /// Compiles only when the cached reference is null; the bytes are decoded with the system
        /// default encoding.
        /// </summary>
        private BRARERIX.Graphics.Shader GetShader(Renderer renderer, byte[] data, ref BRARERIX.Graphics.Shader shader)
        {
            if (shader == null)
            {
                shader = renderer.CompileShader(System.Text.Encoding.Default.GetString(data));
            }
            return shader;
        }

        /// <summary>
        /// Keeps an existing texture when the size matches, otherwise disposes and replaces it. New
        /// textures are Rgba32f render targets, and the result is also written back through the ref
        /// argument.
        /// </summary>
        BRARERIX.Graphics.Texture2D GetTexture(Renderer renderer, BRARERIX.Graphics.Texture2D src, ref BRARERIX.Graphics.Texture2D outTexture, int width, int height)
        {
            if (outTexture != null)
            {
                if (outTexture.Size.Width != width || outTexture.Size.Height != height)
                {
                    outTexture.Dispose();
                    outTexture = null;
                }
            }
            if (outTexture == null)
            {
                outTexture = renderer.CreateTexture(width, height, PixelFormat.Rgba32f, TextureFlags.Render);
            }
            return outTexture;
        }
    }
}
