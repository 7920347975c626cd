using System.Drawing;

namespace ScrollZoomWindow
{
    /// <summary>
    /// Conversions and arithmetic on points, sizes and rectangles used by the zoom controller.
    /// </summary>
    public static class PointExtensions
    {
        /// <summary>
        /// The point as a PointF.
        /// </summary>
        public static PointF ToPointF(this Point p)
        {
            return new PointF(p.X, p.Y);
        }

        /// <summary>
        /// The point as a size (X as width, Y as height).
        /// </summary>
        public static Size ToSize(this Point p)
        {
            return new Size(p.X, p.Y);
        }

        /// <summary>
        /// The point as a size (X as width, Y as height).
        /// </summary>
        public static SizeF ToSizeF(this PointF p)
        {
            return new SizeF(p.X, p.Y);
        }

        /// <summary>
        /// Both coordinates divided by d.
        /// </summary>
        public static PointF Divide(this PointF p, float d)
        {
            return new PointF(p.X / d, p.Y / d);
        }

        /// <summary>
        /// Both coordinates multiplied by f.
        /// </summary>
        public static PointF Multiply(this PointF p, float f)
        {
            return new PointF(p.X * f, p.Y * f);
        }

        /// <summary>
        /// Both coordinates rounded to the nearest whole number.
        /// </summary>
        public static Point Round(this PointF p)
        {
            return Point.Round(p);
        }

        /// <summary>
        /// The centre of the rectangle, rounded down.
        /// </summary>
        public static Point CenterPoint(this Rectangle r)
        {
            return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        /// <summary>
        /// Width and height exchanged.
        /// </summary>
        public static Size Swap(this Size s)
        {
            return new Size(s.Height, s.Width);
        }
    }
}
