using System.Drawing;
using System.Linq;
using BRARERIX.Helper;
using BRARERIX.Image;

namespace RenbeTo.Net
{
    public enum FilterPipelineMode { Driver, CPU, GPU }

    /// <summary>
    /// Filter pipeline facade of plugin
    /// </summary>
    /// <remarks>
    /// Call PrepareSensorFormat() before turning on filter pipeline. 
    /// Call Enable() anddd Disable() to turn off and on filter pipeline
    /// Call TransformPixelToRGB32 to retrieve color information for a certain pixel
    /// </remarks>
    internal interface FilterPipeline
    {
        /// <summary>
        /// Must be called before Enable.
        /// </summary>
        void PrepareSensorFormat();

        void Enable();

        void Disable();

        void UpdateParams(ImageSource.PropertyUpdateEventArgs e);

        /// <summary>
        /// Update view
        /// </summary>
        /// <param name="desc"></param>
        void UpdateView(ImageDescriptor desc);

        /// <summary>
        /// Convert pixel from Y800, Y16, UYVY, YGB1, BY64 to RGB32
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        Color TransformPixelToRGB32(BRARERIX.Image.ImageDescriptor desc, int x, int y);

        ScrollZoomWindow.ScrollZoomWindowRenderer Renderer { get; }
    }
}
