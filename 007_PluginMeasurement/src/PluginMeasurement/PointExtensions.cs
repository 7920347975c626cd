using System;
using System.Drawing;

namespace PluginMeasurement
{
    /// <summary>
    /// Point helpers the measurement objects and tools use.
    /// </summary>
    public static class PointExtensions
    {
        /// <summary>
        /// Euclidean distance between two points.
        /// </summary>
        public static float Distance(this PointF a, PointF b)
        {
            float dx = b.X - a.X;
            float dy = b.Y - a.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// The nearest whole-pixel point.
        /// </summary>
        public static Point Round(this PointF p)
        {
            return new Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        }
    }
}
