using System.Collections.Generic;
using System.Drawing;
using Rendering;

namespace PluginMeasurement
{
    /// <summary>
    /// Concentric circles around the centre P0, the outer one through P1, with inner rings at
    /// a quarter, half and three quarters of its radius. The label shows the outer radius and
    /// diameter.
    /// </summary>
    public class ConcentricCircleObeject : VerexListObject, IRadiusMeasurand, IDiameterMeasurand, ICircle, IMeasurand
    {
        /// <summary>
        /// Creates the circles around the centre P0, the outer one through P1.
        /// </summary>
        public ConcentricCircleObeject(params PointF[] points)
            : base("Concentric-Circle", points)
        {
        }

        /// <summary>
        /// Centre in data coordinates.
        /// </summary>
        public PointF Center { get { return _vertices[0]; } }

        /// <summary>
        /// Outer radius in data pixels.
        /// </summary>
        public float PixelRadius { get { return _vertices[0].Distance(_vertices[1]); } }

        /// <summary>
        /// Outer radius in units.
        /// </summary>
        public float Radius { get { return Measurement.Round(PixelRadius / Measurement.Dpi); } }

        /// <summary>
        /// Outer diameter in units.
        /// </summary>
        public float Diameter { get { return Measurement.Round(2 * PixelRadius / Measurement.Dpi); } }

        /// <summary>
        /// The line pick follows the outer circle.
        /// </summary>
        public override List<PointF> GetLinePoints()
        {
            var l = new List<PointF>();
            for (int i = 0; i <= 36; i++)
            {
                l.Add(new PointF(Center.X + Sin(i * 10) * PixelRadius, Center.Y - Cos(i * 10) * PixelRadius));
            }
            return l;
        }

        public override void RenderOverlay(IRenderer renderer)
        {
            renderer.LineWidth = LineWidth;
            renderer.Rotation = 0;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Color = CurrentLineColor;
            lock (lockObj)
            {
                float r = PixelRadius;
                for (int k = 1; k <= 4; k++)
                {
                    Circle3PointObject.RenderCircle(renderer, Center, r * k / 4.0f);
                }
                PointF c = Measurement.RenderPointFromDataPoint(Center);
                renderer.DrawLine(c.X - 6, c.Y, c.X + 6, c.Y);
                renderer.DrawLine(c.X, c.Y - 6, c.X, c.Y + 6);
                if (Measurement.PickedObject == this || Measurement.SelectedObjects.Contains(this))
                {
                    DrawEdges(renderer);
                }
            }
        }
    }
}
