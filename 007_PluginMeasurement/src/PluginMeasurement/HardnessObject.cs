/*
 * Models a rectangle for hardness readings, stored as eight data-space vertices. The first four
 * are the corners A, B, C, D in order, and indices 4 to 7 hold the midpoints of sides A-B, B-C,
 * C-D and D-A. Update reshapes the rectangle from whichever handle _pickedIndex names and then
 * recomputes the four midpoints so they stay on their sides. X and Y report the lengths of sides
 * A-B and B-C in calibrated units. RenderOverlay draws the outline, long guide lines along sides
 * A-B and D-C, the eight handles and the X and Y labels.
 */
using Rendering;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PluginMeasurement
{
    public class HardnessObject : VerexListObject, IHardnessMeasurandX, IMeasurand, IHardnessMeasurandY
    {
        /// <summary>
        /// Only indices 0 to 3 are corners; the midpoints are reached through _vertices directly.
        /// </summary>
        public PointF A { get { return _vertices[0]; } set { _vertices[0] = value; } }//Top-Left
        public PointF B { get { return _vertices[1]; } set { _vertices[1] = value; } }//Top-Right
        public PointF C { get { return _vertices[2]; } set { _vertices[2] = value; } }//Bottom-Right
        public PointF D { get { return _vertices[3]; } set { _vertices[3] = value; } }//Bottom-Left


        /// <summary>
        /// Builds a 64 by 64 square centred on a, whose last four points are the midpoints of the
        /// top, right, bottom and left sides, matching index i+4 for side i to i+1; for a at
        /// (100,100), A is (68,68) and the top midpoint is (100,68).
        /// </summary>
        public HardnessObject(PointF a) : base("Hardness", new PointF[8] { new PointF(a.X - 32, a.Y - 32), new PointF(a.X + 32, a.Y - 32),
        new PointF(a.X + 32, a.Y + 32), new PointF(a.X - 32, a.Y + 32), new PointF(a.X, a.Y - 32), new PointF(a.X + 32, a.Y),
        new PointF(a.X, a.Y + 32),new PointF(a.X - 32, a.Y)  }) { AutoClose = true; }

        /// <summary>
        /// The form BaseTool.CreateObject calls: the square is centred on the first point.
        /// </summary>
        public HardnessObject(params PointF[] points) : this(points[0]) { }

        /// <summary>
        /// All eight points start at PointF.Empty.
        /// </summary>
        public HardnessObject() : base("Hardness", new PointF[8] { PointF.Empty, PointF.Empty, PointF.Empty, PointF.Empty, PointF.Empty, PointF.Empty, PointF.Empty, PointF.Empty }) { AutoClose = true; }


        public override void Update(PointF p, System.Drawing.Point pickOffset)
        {
            // Indices 0 to 3 are corners; any index below 4 comes here, and one outside 0 to 3
            // changes no corner.
            if (_pickedIndex < 4)
            {
                if (_pickedIndex == 0)//A
                {
                    // Dragging A keeps B fixed along with both side lengths: A is placed at its
                    // old distance from B along the bearing toward the mouse, and C and D are
                    // rebuilt at right angles to it, so the rectangle turns about B.
                    var a = FixLocation(p);
                    var bcL = getDistance(B, A);//Make B where it currently is, not where the mouse went
                    var bcH = getDistance(B, C);
                    var angle = getAngle(B, a);
                    var sin90 = Sin(angle - 90);
                    var cos90 = -Cos(angle - 90);
                    A = new PointF(B.X + (Sin(angle) * bcL), B.Y - (Cos(angle) * bcL));
                    C = new PointF(B.X + (sin90 * bcH), B.Y + (cos90 * bcH));
                    D = new PointF(A.X + (sin90 * bcH), A.Y + (cos90 * bcH));

                }
                else if (_pickedIndex == 1)//B
                {
                    // Same scheme with the roles mirrored: A stays fixed, B follows the mouse
                    // bearing at its old distance, and the +90 rotation puts C and D on the
                    // correct side.
                    var b = FixLocation(p);
                    var shL = getDistance(A, B);
                    var shH = getDistance(B, C);
                    var angle = getAngle(A, b);
                    var sin90 = Sin(angle + 90);
                    var cos90 = -Cos(angle + 90);
                    B = new PointF(A.X + (Sin(angle) * shL), A.Y - (Cos(angle) * shL));
                    C = new PointF(B.X + (sin90 * shH), B.Y + (cos90 * shH));
                    D = new PointF(A.X + (sin90 * shH), A.Y + (cos90 * shH));
                }
                else if (_pickedIndex == 2)//C
                {
                    // Dragging C pivots about D, rebuilding A and B perpendicular to side D-C at
                    // the old D-A length.
                    var c = FixLocation(p);
                    var bcL = getDistance(C, D);
                    var shL = getDistance(D, A);
                    var angle = getAngle(D, c);
                    var sin90 = Sin(angle - 90);
                    var cos90 = -Cos(angle - 90);
                    C = new PointF(D.X + (Sin(angle) * bcL), D.Y - (Cos(angle) * bcL));
                    A = new PointF(D.X + (sin90 * shL), D.Y + (cos90 * shL));
                    B = new PointF(C.X + (sin90 * shL), C.Y + (cos90 * shL));
                }
                else if (_pickedIndex == 3)//D
                {
                    // Dragging D pivots about C in the same way, rebuilding A and B from D and C.
                    var d = FixLocation(p);
                    var bcL = getDistance(D, C);
                    var shL = getDistance(D, A);
                    var angle = getAngle(C, d);
                    var sin90 = Sin(angle + 90);
                    var cos90 = -Cos(angle + 90);
                    D = new PointF(C.X + (Sin(angle) * bcL), C.Y - (Cos(angle) * bcL));
                    A = new PointF(D.X + (sin90 * shL), D.Y + (cos90 * shL));
                    B = new PointF(C.X + (sin90 * shL), C.Y + (cos90 * shL));
                }

            }
            else
            {
                // Indices 4 to 7 are side midpoints, and i names the side from vertex i to i+1;
                // the next two indices wrap past 3, so i = 3 gives iplus 0 and iplus2 1.
                var i = _pickedIndex - 4;

                var iplus = i + 1 > 3 ? i + 1 - 4 : i + 1;
                var iplus2 = i + 2 > 3 ? i + 2 - 4 : i + 2;

                var srcPoint = _vertices[i];
                var srcLine0 = _vertices[iplus];
                var srcLine1 = _vertices[iplus2];

                var intersectPoint = FixLocation(p);

                // Direction of the adjacent side i+1 to i+2, which for a rectangle is
                // perpendicular to the dragged side.
                var angle = getAngle(srcLine0, srcLine1);

                var sin90 = Sin(angle);
                var cos90 = -Cos(angle);
                // A 20000-unit line through the mouse point, parallel to that adjacent side, long
                // enough to cross the dragged side's line.
                PointF point1 = new PointF() { X = intersectPoint.X + Sin(angle) * 10000, Y = intersectPoint.Y - Cos(angle) * 10000 };
                PointF point2 = new PointF() { X = intersectPoint.X + Sin(angle) * -10000, Y = intersectPoint.Y - Cos(angle) * -10000 };
                PointF outPoint = new PointF();

                // The intersection is the point on the dragged side's line that faces the mouse,
                // so shifting both of its vertices by the vector from there to the mouse moves the
                // side along its normal and leaves the other two corners in place; if no
                // intersection is reported, the vertices stay unchanged.
                if (BaseMeasurementObject.linesIntersect(srcPoint, srcLine0, point1, point2, ref outPoint))
                {
                    angle = getAngle(outPoint, intersectPoint);
                    sin90 = Sin(angle);
                    cos90 = -Cos(angle);

                    var dist = getDistance(intersectPoint, outPoint);
                    _vertices[i] = new PointF(_vertices[i].X + sin90 * dist, _vertices[i].Y + cos90 * dist);
                    _vertices[iplus] = new PointF(_vertices[iplus].X + sin90 * dist, _vertices[iplus].Y + cos90 * dist);

                }
            }

            // (i + 5) % 4 equals (i + 1) % 4, so each midpoint is placed half way along its side;
            // for example, vertex 7 lands between D and A.
            for (var i = 0; i < 4; i++)
            {
                var dist = getDistance(_vertices[i], _vertices[(i + 5) % 4]) / 2.0f;
                var angle = getAngle(_vertices[i], _vertices[(i + 5) % 4]);
                _vertices[i + 4] = new PointF(_vertices[i].X + Sin(angle) * dist, _vertices[i].Y - Cos(angle) * dist);
            }
            // The annotation offset is re-derived and listeners are told the values changed.
            FixAnnotationLocation();
            OnPropertyChanged("ValueChanged");
        }

        public float X
        {
            // Side A-B in calibrated units (Y uses side B-C); a 64 px side at Dpi 32 gives 2
            // before rounding.
            get { return Measurement.Round(A.Distance(B) / Measurement.Dpi); }
        }
        public float Y
        {
            get { return Measurement.Round(B.Distance(C) / Measurement.Dpi); }
        }
        public override string ToString()
        {
            // Formats two lines, X then Y, each followed by the configured unit; if building that
            // text throws, a zero reading with the unit is returned instead.
            try
            {
                var unit = Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString();
                return String.Format("X: {0} {2}\nY: {1} {2}", X, Y, unit);
            }
            catch
            {
                return "0 " + Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString();
            }
        }

        public void RenderEdge2(IRenderer renderer, PointF p)
        {
            // Midpoint handles are plain 10 by 10 squares centred on p, drawn differently from the
            // corner handles.
            renderer.DrawFilledRectangle(p.X - 5, p.Y - 5, 10, 10);
        }
        /// <summary>
        /// Font loaded on the first render and reused on every later call.
        /// </summary>
        Rendering.IFont f;
        public override void RenderOverlay(IRenderer renderer)
        {
            renderer.LineWidth = LineWidth;
            renderer.Rotation = 0;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Color = CurrentLineColor;
            if (f == null)
                f = renderer.LoadFont("Arial", 12, FontStyle.Bold);
            // The outline joins the corners only, closing D back to A; the midpoints are not part
            // of the line.
            int max = 4;
            for (int i = 0; i < max - 1; i++)
            {
                var p0 = Measurement.RenderPointFromDataPoint(_vertices[i]);
                var p1 = Measurement.RenderPointFromDataPoint(_vertices[i + 1]);
                renderer.DrawLine(p0, p1);
            }
            var b0 = Measurement.RenderPointFromDataPoint(_vertices[max - 1]);
            var b1 = Measurement.RenderPointFromDataPoint(_vertices[0]);
            renderer.DrawLine(b0, b1);

            var A = Measurement.RenderPointFromDataPoint(this.A);
            var B = Measurement.RenderPointFromDataPoint(this.B);
            // Extends side A-B by 10000 render units past each end as a guide line; side D-C gets
            // the same treatment below.
            var dangle = getAngle(A, B);
            var dsin90 = Sin(dangle);
            var dcos90 = -Cos(dangle);
            PointF point1 = new PointF() { X = A.X + Sin(dangle) * 10000, Y = A.Y - Cos(dangle) * 10000 };
            PointF point2 = new PointF() { X = B.X + Sin(dangle) * -10000, Y = B.Y - Cos(dangle) * -10000 };
            renderer.DrawLine(point1, point2);

            A = Measurement.RenderPointFromDataPoint(this.D);
            B = Measurement.RenderPointFromDataPoint(this.C);
            dangle = getAngle(A, B);
            dsin90 = Sin(dangle);
            dcos90 = -Cos(dangle);
            point1.X = A.X + Sin(dangle) * 10000;
            point1.Y = A.Y - Cos(dangle) * 10000;
            point2.X = B.X + Sin(dangle) * -10000;
            point2.Y = B.Y - Cos(dangle) * -10000;
            renderer.DrawLine(point1, point2);
            renderer.DrawLine(point1, point2);
            DrawEdges(renderer);

            // Labels sit a third of the way along sides A-B (X) and B-C (Y), pushed 7 units to one
            // side of the edge and rounded to whole pixels; each is drawn on a white box with a
            // one-pixel black border, and the loop stops after Y.
            for (int i = 0; i < max - 1; i++)
            {
                var p0 = Measurement.RenderPointFromDataPoint(_vertices[i]);
                var p1 = Measurement.RenderPointFromDataPoint(_vertices[i + 1]);
                var midx = p0.X + (p1.X - p0.X) / 3;
                var midy = p0.Y + (p1.Y - p0.Y) / 3;
                var angle = getAngle(_vertices[i], _vertices[(i + 1)]);
                var sin90 = Sin(angle - 90);
                var cos90 = -Cos(angle - 90);
                midx += sin90 * 7;
                midy += cos90 * 7;
                midx = (float)Math.Round(midx);
                midy = (float)Math.Round(midy);
                if (i == 0)
                {
                    renderer.Color = Color.Black;
                    renderer.DrawFilledRectangle(midx - 2, midy - 2, 17, 19);
                    renderer.Color = Color.White;
                    renderer.DrawFilledRectangle(midx - 1, midy - 1, 15, 17);
                    renderer.Color = Color.Black;
                    renderer.DrawText("X", midx, midy - 1, f);
                }
                else if (i == 1)
                {
                    renderer.Color = Color.Black;
                    renderer.DrawFilledRectangle(midx - 2, midy - 2, 17, 19);
                    renderer.Color = Color.White;
                    renderer.DrawFilledRectangle(midx - 1, midy - 1, 15, 17);
                    renderer.Color = Color.Black;
                    renderer.DrawText("Y", midx, midy - 1, f);
                    break;
                }
            }
        }
        /// <summary>
        /// Returns the closed corner loop with the first point repeated and without the midpoints.
        /// </summary>
        public override List<PointF> GetLinePoints()
        {
            return new List<PointF>() { _vertices[0], _vertices[1], _vertices[2], _vertices[3], _vertices[0] };
        }

        public override void DrawEdges(IRenderer renderer)
        {
            // Draws all eight handles and highlights the picked index; corners go through
            // RenderEdge and midpoints through RenderEdge2.
            for (var i = 0; i < 8; i++)
            {
                if (i == _pickedIndex)
                {
                    renderer.Color = EdgeOverColor;
                }
                else
                {
                    renderer.Color = EdgeColor;
                }

                if (i < 4)
                    RenderEdge(renderer, renderer.Color, Measurement.RenderPointFromDataPoint(_vertices[i]));
                else
                {
                    RenderEdge2(renderer, Measurement.RenderPointFromDataPoint(_vertices[i]));
                }
            }
        }
    }
}
