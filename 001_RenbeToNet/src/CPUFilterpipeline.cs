using System.Drawing;

using ScrollZoomWindow;


namespace RenbeTo.Net
{
    using ImageSource;
    using BRARERIX.Image;

    /// <summary>
    /// Implements the CPU filter pipeline.
    /// Color conversion and filters are done with the CPU.
    /// </summary>
    public class CPUFilterpipeline : FilterPipeline
    {
        /// <summary>
        /// Shared across instances; Disable releases it and Enable creates a new one.
        /// </summary>
        static DefaultScrollZoomWindowRenderer _renderer = null;

        /// <summary>
        /// Returns the cpu renderer that holds the view.
        /// </summary>
        public static DefaultScrollZoomWindowRenderer InstanceRenderer
        {
            get
            {
                if (_renderer == null)
                    _renderer = new DefaultScrollZoomWindowRenderer();
                return _renderer;
            }
        }
        /// <summary>
        /// Gets the render that is assigned by this pipeline.
        /// </summary>
        public ScrollZoomWindowRenderer Renderer
        {
            get
            {
                return _renderer;
            }
        }
        /// <summary>
        /// Disables the filter.
        /// </summary>
        public void Disable()
        {
            CPUFilterPipelineUtil.Disable();
            // Enable must be called before Disable, or _renderer is null here.
            _renderer.Dispose();
            _renderer = null;
        }

        public void PrepareSensorFormat()
        {
            CPUFilterPipelineUtil.Prepare();
        }

        public void Enable()
        {
            MainView view = (MainView)MainViewController.Instance.View;
            if (_renderer == null)
                _renderer = new DefaultScrollZoomWindowRenderer();
            view.ScrollZoomWindowRenderer = _renderer;
            CPUFilterPipelineUtil.Enable();
        }

        public void UpdateParams(PropertyUpdateEventArgs e)
        {
            CPUFilterPipelineUtil.Update(e);
        }

        public void UpdateView(ImageDescriptor desc)
        {
        }

        public Color TransformPixelToRGB32(ImageDescriptor desc, int x, int y)
        {
            return Color.Black;
        }
    }
}
