using System.Drawing;
using Rendering;

namespace PluginMeasurement
{
    /// <summary>
    /// A text note at one point: a marker there and the label beside it showing "Annotation".
    /// </summary>
    public class AnnotationObject : VerexListObject
    {
        /// <summary>
        /// Creates a note at the first point.
        /// </summary>
        public AnnotationObject(params PointF[] points)
            : base("Annotation", points)
        {
        }

        public override void RenderOverlay(IRenderer renderer)
        {
            base.RenderOverlay(renderer);
            PointF p = Measurement.RenderPointFromDataPoint(_vertices[0]);
            renderer.Color = CurrentLineColor;
            renderer.DrawLine(p.X - 5, p.Y - 5, p.X + 5, p.Y + 5);
            renderer.DrawLine(p.X - 5, p.Y + 5, p.X + 5, p.Y - 5);
        }

        public override string ToString()
        {
            return "Annotation";
        }
    }
}
