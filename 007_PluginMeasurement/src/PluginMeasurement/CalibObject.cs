/*
 * Marks a two-point calibration segment from A to B and reports its length in raw data units. It
 * draws square handles and highlights the one that is picked. Its annotation is detached and
 * hidden at construction. ToString returns empty text, so it carries no label of its own.
 */
using System.Drawing;
using Rendering;

namespace PluginMeasurement {
    public class CalibObject : VerexListObject {
        public PointF A {
            get {
                return _vertices[0];
            }
            set {
                _vertices[0] = value;
            }
        }

        public PointF B {
            get {
                return _vertices[1];
            }
            set {
                _vertices[1] = value;
            }
        }

        public CalibObject(params PointF[] points)
            : base("Calib", points) {
            Annotation.Parent = null;
            Annotation.Visible = false;
        }

        public CalibObject()
            : base("Calib", PointF.Empty, PointF.Empty) {
            Annotation.Parent = null;
            Annotation.Visible = false;
        }

        /// <summary>
        /// This is the distance Distance gives from A to B, left in data units. Unlike the circle's
        /// values, it is not divided by Measurement.Dpi or rounded, which suits a reference length
        /// taken in raw units.
        /// </summary>
        public float Length {
            get {
                return A.Distance(B);
            }
        }

        /// <summary>
        /// Empty text keeps the calibration marker unlabelled wherever its string form is shown.
        /// </summary>
        public override string ToString() {
            return string.Empty;
        }

        /// <summary>
        /// A black 10x10 square is drawn first, then an 8x8 square of the given color centered on
        /// the same point. This leaves a 1-unit black border around a colored handle.
        /// </summary>
        public override void RenderEdge(IRenderer renderer, Color color, PointF p) {
            renderer.Color = System.Drawing.Color.Black;
            renderer.DrawFilledRectangle(
                p.X - 5,
                p.Y - 5,
                10,
                10);
            renderer.Color = color;
            renderer.DrawFilledRectangle(
                p.X - 4,
                p.Y - 4,
                8,
                8);
        }

        /// <summary>
        /// Only _pickedIndex 0 or 1 highlights a handle with EdgeOverColor. Any other value, such
        /// as -1 when nothing is picked, draws both handles in EdgeColor.
        /// </summary>
        public override void DrawEdges(IRenderer renderer) {
            if (_pickedIndex == 0) {
                RenderEdge(renderer, EdgeOverColor, Measurement.RenderPointFromDataPoint(A));
                RenderEdge(renderer, EdgeColor, Measurement.RenderPointFromDataPoint(B));
            } else if (_pickedIndex == 1) {
                RenderEdge(renderer, EdgeColor, Measurement.RenderPointFromDataPoint(A));
                RenderEdge(renderer, EdgeOverColor, Measurement.RenderPointFromDataPoint(B));
            } else {
                RenderEdge(renderer, EdgeColor, Measurement.RenderPointFromDataPoint(A));
                RenderEdge(renderer, EdgeColor, Measurement.RenderPointFromDataPoint(B));
            }
        }
    }
}
