using System.Drawing;

namespace RenbeTo.Net
{
    /// <summary>
    /// Zoom, rotation, flips and drawing origin of the live view. Kept in the settings between
    /// runs, so it has only plain public properties.
    /// </summary>
    public class Transform
    {
        /// <summary>
        /// Zoom factor, 1.0 = 100 %.
        /// </summary>
        public float Zoomfactor { get; set; } = 1.0f;
        /// <summary>
        /// Rotation in degrees: 0, 90, 180 or 270.
        /// </summary>
        public int Angle { get; set; }
        /// <summary>
        /// Mirrored left to right.
        /// </summary>
        public bool HFlip { get; set; }
        /// <summary>
        /// Mirrored top to bottom.
        /// </summary>
        public bool VFlip { get; set; }
        /// <summary>
        /// Window point where the image's origin is drawn.
        /// </summary>
        public PointF Origin { get; set; }
    }
}
