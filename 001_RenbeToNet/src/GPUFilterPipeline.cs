/*
 * Runs image adjustment on the GPU through a ShaderPipelineRenderer kept in a static field, so all
 * instances share one renderer. Enable creates the renderer if needed, attaches it to the main
 * view and, for a valid device, copies every current VCDUtil setting into it. UpdateParams then
 * forwards single property changes, and Disable disposes the renderer so the next Enable builds a
 * fresh one. UpdateView recomputes tone-mapping coefficients from suitable frames before passing
 * each frame to the view, and pixel colours are read back from the renderer.
 */
using System;
using System.Drawing;

using BRARERIX.Image;
using BRARERIX.Helper;
using ImageSource;
using ScrollZoomWindow;

namespace RenbeTo.Net
{
    class GPUFilterPipeline : FilterPipeline
    {
        /// <summary>
        /// Null before the first Enable and after Disable. TransformPixelToRGB32,
        /// PrepareSensorFormat, UpdateParams and UpdateView all return early while it is null.
        /// </summary>
        static ShaderPipelineRenderer _renderer = null;
        public ScrollZoomWindowRenderer Renderer { get { return _renderer; } }

        private MainViewController _controller;
        private MainViewModel _model;
        public object _renderLock = new object();

        public GPUFilterPipeline()
        {
            _controller = MainViewController.Instance;
            _model = _controller.Model;
        }

        public Color TransformPixelToRGB32(ImageDescriptor desc, int x, int y)
        {
            if (_renderer == null)
            {
                // With no renderer there is no rendered frame to sample, so the answer is black,
                // the same value the driver pipeline always returns.
                return Color.Black;
            }

            return _renderer.GetPixColor(x, y);
        }

        public void Disable()
        {
            // Without a renderer (before Enable or after a Disable) there is nothing to release.
            if (_renderer != null)
            {
                _renderer.Dispose();
                _renderer = null;
            }
        }

        /// <summary>
        /// Copies the device's Bayer layout into the shader debayer; does nothing until Enable has
        /// created a renderer, as Enable copies the layout itself.
        /// </summary>
        public void PrepareSensorFormat()
        {
            if (_renderer != null &&
                _model.Device != null  &&
                _model.Device.DeviceValid)
            {
                var debayer = _renderer.GetFilter<RenbeTo.Net.ShaderPipeline.DebayerFilter>();
                // If the renderer has no debayer filter, the layout is left unset.
                if (debayer != null)
                {
                    debayer.BayerFormat = _controller.Model.Device.BayerFormat;
                }
            }
        }


        public void Enable()
        {
            MainView mainView = (MainView)MainViewController.Instance.View;

            // Create ScrollZoomWindowRenderer if not created yet
            if (_renderer == null)
            {
                // Created once and reused across Enable calls until Disable disposes it.
                _renderer = new ShaderPipelineRenderer();
            }

            mainView.ScrollZoomWindowRenderer = _renderer;

            // Without a valid device, the renderer is attached with whatever settings it already
            // holds.
            if (_model.Device != null &&
                _model.Device.DeviceValid)
            {
                
                PrepareSensorFormat();

                // These raw VCDUtil integers go to the renderer unscaled. The CPU path, by
                // contrast, divides contrast and brightness by 100 and converts hue to radians.
                _renderer.Sharpness = VCDUtil.SharpnessValue;
                _renderer.Denoise = VCDUtil.DenoiseValue;

                _renderer.Contrast = VCDUtil.ContrastValue;
                _renderer.Brightness = VCDUtil.BrightnessValue;
                _renderer.Hue = VCDUtil.HueValue;
                _renderer.Saturation = VCDUtil.SaturationValue;

                // The gamma slot carries the tone-mapping contrast while tone mapping is on.
                _renderer.Gamma = VCDUtil.TonemappingEnabled ? VCDUtil.TonemappingContrast : VCDUtil.GammaValue;
                _renderer.TonemappingEnabled = VCDUtil.TonemappingEnabled;
                // The raw intensity set here is replaced by exp(-intensity) whenever UpdateView
                // handles an RGB565 or RGBX8 frame with tone mapping on.
                _renderer.TonemapIntensity = VCDUtil.TonemappingIntensity ;

                // Vignetting, perspective and the CRP correction switch are filled by the same
                // helpers that UpdateParams uses for single changes.
                UpdateVingetting(_renderer);
                UpdatePerspective(_renderer);

                UpdateCRACorrectionSwitch(_renderer);


                var debayer = _renderer.GetFilter<RenbeTo.Net.ShaderPipeline.DebayerFilter>();

                // Looks up the CRP correction interface on the Original property. The as-cast
                // yields null when nothing is found or the result is not a switch, and then the
                // debayer keeps its current setting.
                var sw_iface = _model.Device.FindInterface(ImageSource.PropertyIDEx.Original, (ImageSource.PropertyElementID)  ImageSource.PropertyInterfaceIDEx.StackImage, ImageSource.PropertyInterfaceIDEx.CRPCorrection) as ImageSource.SwitchInterface;
                if (sw_iface != null)
                {
                    debayer.CRPCorrectionEnabled = sw_iface.Switch;
                    Console.WriteLine("UpdateParams::PropertyID.CRPCorrection + " + sw_iface.Switch.ToString());
                }
            }
        }

        /// <summary>
        /// Reads the same switch as Enable and copies its state into the given renderer's debayer
        /// filter. _model.Device is used without a null check here, so a device must be set.
        /// </summary>
        public void UpdateCRACorrectionSwitch(ShaderPipelineRenderer renderer)
        {
            var debayer = renderer.GetFilter<RenbeTo.Net.ShaderPipeline.DebayerFilter>();
            
            var sw_iface = _model.Device.FindInterface(ImageSource.PropertyIDEx.Original, (ImageSource.PropertyElementID)  ImageSource.PropertyInterfaceIDEx.StackImage, ImageSource.PropertyInterfaceIDEx.CRPCorrection) as ImageSource.SwitchInterface;
            if (sw_iface != null)
            {
                debayer.CRPCorrectionEnabled = sw_iface.Switch;
                Console.WriteLine("UpdateParams::PropertyID.CRPCorrection + " + sw_iface.Switch.ToString());
            }


        }


        public void UpdateParams(PropertyUpdateEventArgs e)
        {
            // Changes that arrive before Enable or after Disable are dropped; Enable reads every
            // value afresh when it next runs.
            if (_renderer == null)
            {
                return;
            }

            MainView mainView = (MainView)_controller.View;

            // The renderer comes from the view, not from the field. Nothing happens if the view
            // currently shows another renderer type, such as the driver pipeline's.
            if (mainView.ScrollZoomWindowRenderer is ShaderPipelineRenderer)
            {
                ShaderPipelineRenderer renderer = (ShaderPipelineRenderer)mainView.ScrollZoomWindowRenderer;

                // Update switches
                if (e.PropertyID == ImageSource.PropertyIDEx.Original &&
                    e.ElementID == ImageSource.PropertyElementID.StackImage)
                {
                    // The first two branches both require PropertyIDEx.Original and differ only in
                    // the element ID. A StackImage element reloads the CRP image, while the
                    // interface ID cast to an element ID refreshes the switch; the first matching
                    // branch wins.
                    UpdateCRPCorrectionImage(renderer);
                }
                else if (e.PropertyID == ImageSource.PropertyIDEx.Original && 
                    e.ElementID == (ImageSource.PropertyElementID)ImageSource.PropertyInterfaceIDEx.StackImage)
                {
                    UpdateCRACorrectionSwitch(renderer);
                }
                else if (e.PropertyID == ImageSource.PropertyID.Vingetting)
                {
                    UpdateVingetting(renderer);
                }
                else if (e.PropertyID == ImageSource.PropertyID.Perspective)
                {
                    UpdatePerspective(renderer);
                }

                else if (e.PropertyID == ImageSource.PropertyID.Sharpness ||
                    e.PropertyID == ImageSource.PropertyID.Denoise)
                {
                    // Both values are re-read from VCDUtil, whichever of the two changed.
                    int sharp = (int)VCDUtil.SharpnessValue;
                    int denoise = (int)VCDUtil.DenoiseValue;

                    renderer.Sharpness = sharp;
                    renderer.Denoise = denoise;
                }
                else if (e.PropertyID == ImageSource.PropertyID.Contrast ||
                         e.PropertyID == ImageSource.PropertyID.Brightness ||
                         e.PropertyID == ImageSource.PropertyID.Hue ||
                         e.PropertyID == ImageSource.PropertyID.Saturation)
                {
                    // All four colour values are sent together, whichever one changed.
                    int BRIGHTNESS = VCDUtil.BrightnessValue;
                    int CONTRAST = VCDUtil.ContrastValue;
                    int HUE = VCDUtil.HueValue;
                    int SATURATION = VCDUtil.SaturationValue;

                    renderer.Contrast = CONTRAST;
                    renderer.Brightness = BRIGHTNESS;
                    renderer.Hue = HUE;
                    renderer.Saturation = SATURATION;
                }
                else if (e.PropertyID == ImageSource.PropertyID.Gamma)
                {
                    // While tone mapping is on, the gamma slot holds the tone-mapping contrast, so
                    // gamma changes are ignored until tone mapping is off.
                    if (!VCDUtil.TonemappingEnabled)
                    {
                        int GAMMA = VCDUtil.GammaValue;
                        renderer.Gamma = GAMMA;
                    }
                }
                else if (e.PropertyID == ImageSource.PropertyID.TonemappingContrast)
                {
                    // Chooses the gamma slot's source from the current tone-mapping state, then
                    // syncs the renderer's enabled flag. For example, with tone mapping off the
                    // slot falls back to the gamma value.
                    if (VCDUtil.TonemappingEnabled)
                    {

                        int TONEMAP_CONTRAST = VCDUtil.TonemappingContrast;
                        renderer.Gamma = TONEMAP_CONTRAST;


                    }
                    else
                    {
                        int GAMMA = VCDUtil.GammaValue;
                        renderer.Gamma = GAMMA;

                    }

                    renderer.TonemappingEnabled = VCDUtil.TonemappingEnabled;
                }
                else if (e.PropertyID == ImageSource.PropertyID.Stacking)
                {
                    // The stacking factor goes to the renderer unscaled.
                    renderer.StackingFactor = VCDUtil.StackingValue;
                }
            }
        }

        private void UpdateCRPCorrectionImage(ShaderPipelineRenderer renderer)
        {
            renderer.UpdateCrpImage();
        }

        private void UpdateVingetting(ShaderPipelineRenderer renderer)
        {
            // Takes the same inputs as the CPU vignetting filter and copies them unscaled into the
            // shader filter. The filter is used without a null check, so the renderer must contain
            // one.
            var vingettingFilter = renderer.GetFilter<RenbeTo.Net.ShaderPipeline.Vingetting>();

            bool enabled = VCDUtil.VingettingEnabled;
            var inner = VCDUtil.VingettingInner;
            var outer = VCDUtil.VingettingOuter;
            var low = VCDUtil.VingettingLowerBound;
            var high = VCDUtil.VingettingHigherBound;
            vingettingFilter.Enabled = enabled;
            vingettingFilter.Inner = inner;
            vingettingFilter.Outer = outer;
            vingettingFilter.LowerBound = low;
            vingettingFilter.HigherBound = high;
            vingettingFilter.Power = VCDUtil.VingettingPower;
        }

        private void UpdatePerspective(ShaderPipelineRenderer renderer)
        {
            var pincushionFilter = renderer.GetFilter<RenbeTo.Net.ShaderPipeline.Pincushion>();
            var fisheyeFilter = renderer.GetFilter<RenbeTo.Net.ShaderPipeline.Fisheye>();
            bool EnablePerspective = VCDUtil.PerspectiveEnabled;
            float STRENGTH = VCDUtil.PerspectiveStrength;
            float H_OFFSET = VCDUtil.PerspectiveOffsetX;
            float V_OFFSET = VCDUtil.PerspectiveOffsetY;
            // The sign of the strength selects the filter, so at most one is on. For example, -64
            // enables pincushion with -64/128 = -0.5, while 64 enables fisheye with 64/32 = 2.0,
            // and 0 enables fisheye with strength 0.
            pincushionFilter.Enabled = (EnablePerspective && STRENGTH < 0);
            pincushionFilter.Strength = STRENGTH / 128; // The value range is -min ~ + max
            pincushionFilter.HOffset = H_OFFSET;
            pincushionFilter.VOffset = V_OFFSET;

            fisheyeFilter.Enabled = (EnablePerspective && STRENGTH >= 0);
            fisheyeFilter.Strength = STRENGTH / 32;
            fisheyeFilter.HOffset = H_OFFSET;
            fisheyeFilter.VOffset = V_OFFSET;      
        }

        /// <summary>
        /// Conversion target handed by ref to CreateCopy for RGB565 frames; the field is static, so
        /// all instances share it.
        /// </summary>
        private static ImageDescriptor _srcCache;

        public void UpdateView(ImageDescriptor desc)
        {
            if (_renderer == null)
            {
                return;
            }

            // Coefficients are recomputed from the frame only while tone mapping is on and the
            // frame is RGB565 or RGBX8. Otherwise the renderer keeps its last coefficients.
            if (VCDUtil.TonemappingEnabled)
            {
                if (desc.Type == ImageType.R5G6B5_565                 ||
                    desc.Type == ImageType.R8G8B8X8                     )
                {
                    ImageDescriptor tonemap_src = desc;

                    // Use the copied image to compute tonemap coefficients
                    if (desc.Type == ImageType.R5G6B5_565)
                    {
                        // RGB565 frames are copied to R8G8B8X8 for the coefficient calculation;
                        // the view still receives the original desc.
                        tonemap_src = ImageDescriptor.CreateCopy(ImageType.R8G8B8X8, desc, ref _srcCache, true);
                    }

                    InStackProfiler.StartSection("TonemapUtil.precalc_tonemap");

                    // Starting values passed by ref to the calculation, which returns the factor,
                    // scale offset and scale factor through them.
                    float tonemap_factor = 0.5f, tonemap_scaleoffset = 0.0f, tonemap_scalefactor = 0.0f;
                    float tonemap_intensity = (float)VCDUtil.TonemappingIntensity;

                    /* Update operation value set */
                    TonemapUtil.precalc_tonemap_dutils(tonemap_src, _model.Device.BayerFormat, tonemap_intensity
                        , ref tonemap_factor, ref tonemap_scaleoffset, ref tonemap_scalefactor);

                    /* Intensity is inverse witj Contrast correction of shader GRCB. */
                    _renderer.TonemapIntensity = (float) Math.Exp(-tonemap_intensity);
                    // For the intensity line above: intensity 0 gives 1.0 and intensity 1 gives
                    // about 0.368, so a higher intensity sends a smaller value.
                    _renderer.TonemapFactor = tonemap_factor;
                    _renderer.TonemapScaleOffset = tonemap_scaleoffset;
                    _renderer.TonemapScaleFactor = tonemap_scalefactor;

                    InStackProfiler.EndSection();
                }
            }

            // Reached for every frame while a renderer exists, whether or not tone mapping ran.
            _controller.View.UpdateImage(desc);
        }
    }
}
