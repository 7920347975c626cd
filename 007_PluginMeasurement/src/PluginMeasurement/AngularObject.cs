using System;
using System.Drawing;
using Rendering;

namespace PluginMeasurement
{
    /// <summary>
    /// An angle: two arms from the vertex P1 to P0 and to P2. The label shows the angle between
    /// the arms in degrees (0 to 180).
    /// </summary>
    public class AngularObject : VerexListObject, IAngleMeasurand, IMeasurand
    {
        /// <summary>
        /// Creates the angle from the arm end P0, the vertex P1 and the arm end P2.
        /// </summary>
        public AngularObject(params PointF[] points)
            : base("Angle", points)
        {
        }

        PointF P0 { get { return _vertices[0]; } }
        PointF P1 { get { return _vertices[1]; } }
        PointF P2 { get { return _vertices[2]; } }

        /// <summary>
        /// The angle between the arms in degrees.
        /// </summary>
        public float Angle
        {
            get
            {
                double a = Math.Atan2(P0.Y - P1.Y, P0.X - P1.X);
                double b = Math.Atan2(P2.Y - P1.Y, P2.X - P1.X);
                double d = Math.Abs(a - b) / DEG_TO_RAD;
                if (d > 180)
                    d = 360 - d;
                return Measurement.Round((float)d);
            }
        }

        public override void RenderOverlay(IRenderer renderer)
        {
            base.RenderOverlay(renderer);
            // An arc of 30 screen pixels between the arms marks the measured angle.
            PointF c = Measurement.RenderPointFromDataPoint(P1);
            PointF p0 = Measurement.RenderPointFromDataPoint(P0);
            PointF p2 = Measurement.RenderPointFromDataPoint(P2);
            float a0 = getAngle(c, p0);
            float a2 = getAngle(c, p2);
            float sweep = a2 - a0;
            if (sweep > 180) sweep -= 360;
            if (sweep < -180) sweep += 360;
            renderer.Color = CurrentLineColor;
            int steps = 16;
            PointF last = new PointF(c.X + Sin(a0) * 30, c.Y - Cos(a0) * 30);
            for (int i = 1; i <= steps; i++)
            {
                float a = a0 + sweep * i / steps;
                PointF q = new PointF(c.X + Sin(a) * 30, c.Y - Cos(a) * 30);
                renderer.DrawLine(last, q);
                last = q;
            }
        }
    }
}
