using System.Collections.Generic;
using System.Drawing;
using Rendering;

namespace PluginMeasurement
{
    /// <summary>
    /// The distance of the point C from the line through A and B. The tool gives A and B; C
    /// starts beside the middle of AB, a quarter of its length away, for the user to drag.
    /// </summary>
    public class LinePointDistanceObject : VerexListObject, IMeasurand
    {
        /// <summary>
        /// Creates the line AB and the point C (placed beside AB when not given).
        /// </summary>
        public LinePointDistanceObject(params PointF[] points)
            : base("Line-Point-Distance", WithPoint(points))
        {
        }

        private static PointF[] WithPoint(PointF[] points)
        {
            if (points.Length >= 3)
                return points;
            PointF a = points[0];
            PointF b = points[1];
            // Perpendicular to AB, a quarter of its length from its middle.
            return new PointF[] { a, b, new PointF((a.X + b.X) / 2 - (b.Y - a.Y) / 4, (a.Y + b.Y) / 2 + (b.X - a.X) / 4) };
        }

        /// <summary>
        /// First point of the line.
        /// </summary>
        public PointF A { get { return _vertices[0]; } }
        /// <summary>
        /// Second point of the line.
        /// </summary>
        public PointF B { get { return _vertices[1]; } }
        /// <summary>
        /// The point whose distance is measured.
        /// </summary>
        public PointF C { get { return _vertices[2]; } }

        /// <summary>
        /// Foot of the perpendicular from C on the line AB.
        /// </summary>
        public PointF Foot
        {
            get
            {
                float dx = B.X - A.X;
                float dy = B.Y - A.Y;
                float l2 = dx * dx + dy * dy;
                float t = l2 > 0 ? ((C.X - A.X) * dx + (C.Y - A.Y) * dy) / l2 : 0;
                return new PointF(A.X + t * dx, A.Y + t * dy);
            }
        }

        /// <summary>
        /// Distance of C from the line AB in units.
        /// </summary>
        public float Distance
        {
            get { return Measurement.Round(C.Distance(Foot) / Measurement.Dpi); }
        }

        public override List<PointF> GetLinePoints()
        {
            return new List<PointF>() { A, B };
        }

        public override void RenderOverlay(IRenderer renderer)
        {
            base.RenderOverlay(renderer);
            lock (lockObj)
            {
                PointF f = Foot;
                renderer.Color = CurrentLineColor;
                renderer.Alpha = 0.6f;
                // The line is drawn on to the foot when it lies outside AB.
                if (f.Distance(A) > A.Distance(B) || f.Distance(B) > A.Distance(B))
                {
                    PointF near = f.Distance(A) < f.Distance(B) ? A : B;
                    renderer.DrawLine(Measurement.RenderPointFromDataPoint(near), Measurement.RenderPointFromDataPoint(f));
                }
                renderer.DrawLine(Measurement.RenderPointFromDataPoint(C), Measurement.RenderPointFromDataPoint(f));
                renderer.Alpha = 1;
                PointF c = Measurement.RenderPointFromDataPoint(C);
                renderer.DrawOval(c.X - 4, c.Y - 4, 8, 8);
            }
        }

        public override string ToString()
        {
            return string.Format("D: {0} {1}", Distance, Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString());
        }
    }
}
