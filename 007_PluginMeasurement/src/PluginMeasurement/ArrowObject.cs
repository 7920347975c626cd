/*
 * Draws a straight line between two data-space vertices with a filled triangular head at the
 * second vertex, and relies on the base class for vertex picking and dragging. Both constructors
 * detach and hide the annotation, and restoring from a relative location hides it again, so the
 * arrow never shows a label. Drawing first converts both vertices to render coordinates.
 */
using System;
using System.Drawing;
using Rendering;

namespace PluginMeasurement {
    public class ArrowObject : VerexListObject {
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

        public ArrowObject(params PointF[] points)
            : base("Arrow", points) {
            // The arrow shows no measurement text, so its annotation is detached and hidden as
            // soon as it is built.
            Annotation.Parent = null;
            Annotation.Visible = false;
        }

        public ArrowObject()
            : base("Arrow", PointF.Empty, PointF.Empty) {
            Annotation.Parent = null;
            Annotation.Visible = false;
        }

        /// <summary>
        /// The annotation is hidden again after the base restore, so it stays hidden whatever state
        /// the base step left it in.
        /// </summary>
        public override void RestoreFromRelativeLocation(Size s) {
            base.RestoreFromRelativeLocation(s);
            Annotation.Visible = false;
        }

        public override void RenderOverlay(IRenderer renderer) {
            PointF a = Measurement.RenderPointFromDataPoint(A);
            PointF b = Measurement.RenderPointFromDataPoint(B);

            renderer.LineWidth = LineWidth;
            renderer.Rotation = 0;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Color = CurrentLineColor;

            renderer.DrawLine(a, b);

            float dx = a.X - b.X;
            // The angle is taken from the vector pointing from the tip b back toward a, so the
            // head's wings open back along the shaft.
            float angleOfArrow = getAngle(a.Y - b.Y, dx);
            PointF p1 = new PointF();
            // Each wing corner lies 32 render units from the tip, turned 30° to either side of the
            // shaft, which makes the head 60° wide; b and the two corners form the filled
            // triangle.
            p1.X = b.X + ((float)Math.Sin((angleOfArrow - 30f) * DEG_TO_RAD) * 32);
            p1.Y = b.Y - ((float)Math.Cos((angleOfArrow - 30f) * DEG_TO_RAD) * 32);
            PointF p2 = new PointF();
            p2.X = b.X + ((float)Math.Sin((angleOfArrow + 30f) * DEG_TO_RAD) * 32);
            p2.Y = b.Y - ((float)Math.Cos((angleOfArrow + 30f) * DEG_TO_RAD) * 32);

            renderer.DrawPolygon(b, p1, p2);
        }
    }
}
