/*
 * Provides a pipeline with no image filtering of its own. Enable attaches a plain scroll-zoom
 * renderer to the main view; the renderer is created once and kept in a static field shared by
 * every instance. Disable turns off the CPU filters and disposes that renderer. The parameter and
 * view methods do nothing, and pixel lookups always return black.
 */
using System.Drawing;

using System.Windows.Forms;

using ImageSource;
using BRARERIX.Image;
using ScrollZoomWindow;

namespace RenbeTo.Net
{
    public class DriverFilterPipeline : FilterPipeline
    {
        static DefaultScrollZoomWindowRenderer _renderer = null;

        public ScrollZoomWindowRenderer Renderer { get { return _renderer; } }

        public void Disable()
        {
            CPUFilterPipelineUtil.Disable();
            // Without a renderer (before Enable or after a Disable) there is nothing to release.
            if (_renderer != null)
            {
                _renderer.Dispose();
                _renderer = null;
            }
        }

        public void PrepareSensorFormat()
        {
        }

        public void Enable()
        {
            MainView mainView = (MainView)MainViewController.Instance.View;

            if (_renderer == null)
            {
                _renderer = new DefaultScrollZoomWindowRenderer();
            }

            mainView.ScrollZoomWindowRenderer = _renderer;
        }

        public void UpdateParams(PropertyUpdateEventArgs e)
        {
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
