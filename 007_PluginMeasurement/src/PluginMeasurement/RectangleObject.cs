/*
 * Models a rectangle stored as four corners in drawing order plus a fifth point, the midpoint of
 * the edge from corner 0 to corner 1, which acts as a rotation handle. Dragging a corner keeps the
 * diagonally opposite corner fixed and rebuilds the two neighbours so the sides keep their old
 * directions. Dragging the handle turns all corners about the crossing of the diagonals, snapping
 * near multiples of 22.5 degrees. Edits and drawing both hold lockObj, and every accepted edit
 * recomputes the handle, moves the annotation and raises a property change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rendering;
using PluginInterface;

namespace PluginMeasurement
{
    public class RectangleObject : VerexListObject, IAreaMeasurand, IAreaValue, IMeasurand, IRectMeasurand
    {
        /// <summary>
        /// The two given points are opposite corners: (10,20) and (50,80) become (10,20), (50,20),
        /// (50,80), (10,80) plus the handle (30,20). At least two points are needed. The list the
        /// base constructor stored is cleared first, so only this five-point list reaches Create.
        /// </summary>
        public RectangleObject(params PointF[] vertices) : base("Rectangle", vertices)
        {
            _vertices.Clear();
            List<PointF> p = new List<PointF>();
            p.Add(vertices[0]);
            p.Add(new PointF(vertices[1].X, vertices[0].Y));
            p.Add(new PointF(vertices[1].X, vertices[1].Y));
            p.Add(new PointF(vertices[0].X, vertices[1].Y));
            p.Add(new PointF((vertices[0].X + vertices[1].X) / 2, vertices[0].Y));
            Create(p);
        }

        public RectangleObject() : base("Rectangle")
        {
        }

        protected override void Create(List<PointF> vertices)
        {
            base.Create(vertices);
            AutoClose = true;
        }

        /// <summary>
        /// Width is the length of edge 0–1 and Height that of edge 1–2, so after a turn they still
        /// follow the rectangle's own sides; in the example above, a Dpi of 10 gives 4 and 6.
        /// </summary>
        public float Width
        {
            get
            {
                if (_vertices.Count > 0)
                    return Measurement.Round(getDistance(_vertices[1], _vertices[0]) / Measurement.Dpi);
                else
                    return 0;
            }
        }

        public float Height
        {
            get
            {
                if (_vertices.Count > 0)
                    return Measurement.Round(getDistance(_vertices[2], _vertices[1]) / Measurement.Dpi);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Crosses diagonal 0–2 with diagonal 1–3 through linesIntersect, which writes the crossing
        /// into p; for the example rectangle that point is (30,50).
        /// </summary>
        public PointF CenterPoint
        {
            get
            {
                PointF p = new PointF();
                linesIntersect(_vertices[0].X, _vertices[0].Y, _vertices[2].X, _vertices[2].Y, _vertices[1].X, _vertices[1].Y, _vertices[3].X, _vertices[3].Y, ref p);
                return p;
            }
        }

        public float Area
        {
            get
            {
                // Only the four corners: the rotation handle at index 4 is no corner.
                return Measurement.Round(GetArea(_vertices.Take(4).ToList()));
            }
        }

        private static float GetDeterminant(float x1, float y1, float x2, float y2)
        {
            return x1 * y2 - x2 * y1;
        }

        private static float GetArea(IList<PointF> vertices)
        {
            if (vertices == null || vertices.Count < 3)
            {
                return 0;
            }
            // Shoelace formula over the corners Area passes in (the rotation handle is left out).
            float total = GetDeterminant(vertices[vertices.Count - 1].X, vertices[vertices.Count - 1].Y, vertices[0].X, vertices[0].Y);

            for (int i = 1; i < vertices.Count; i++)
            {
                total += GetDeterminant(vertices[i - 1].X, vertices[i - 1].Y, vertices[i].X, vertices[i].Y); // works on a concave polygon too, but not on a self-crossing polygon (bow-tie shaped)
            }
            total /= 2.0f;

            return System.Math.Abs(total) / (Measurement.Dpi * Measurement.Dpi);
        }

        /// <summary>
        /// Moves index one step through corners 0 to 3, wrapping 3 back to 0, and writes it back by
        /// ref, so repeated calls walk round the rectangle and never reach the handle at 4.
        /// </summary>
        private int NextRectangleIndex(ref int index)
        {
            index++;
            if (index >= 4) index = 0;
            return index;
        }
        public override void Update(PointF p, System.Drawing.Point pickOffset)
        {
            lock (lockObj)
            {
                if (_pickedIndex < 4)
                {
                    PointF pickedPoint = FixLocation(p);
                    int index = _pickedIndex;
                    // oppositePoint is the picked corner's old position. The next three calls
                    // give, in order, the next corner, the diagonally opposite corner (which stays
                    // fixed) and the previous corner.
                    PointF oppositePoint = _vertices[index];
                    PointF neightborPoint1 = _vertices[NextRectangleIndex(ref index)];
                    PointF neightborPoint2 = _vertices[NextRectangleIndex(ref index)];
                    PointF otherPoint = _vertices[NextRectangleIndex(ref index)];

                    // dx1/dy1 is the old edge direction from the picked corner to the next corner,
                    // and dx2/dy2 the direction from the fixed corner to that same corner; the new
                    // edges keep these directions.
                    double dx1 = (double)neightborPoint1.X - oppositePoint.X;
                    double dy1 = (double)neightborPoint1.Y - oppositePoint.Y;
                    double dx2 = (double)neightborPoint1.X - neightborPoint2.X;
                    double dy2 = (double)neightborPoint1.Y - neightborPoint2.Y;

                    PointF p1 = new PointF();
                    // One line runs through the new picked point along the first direction and one
                    // through the fixed corner along the second, each reaching 100000 direction
                    // lengths out; their crossing p1 is the next corner's new position.
                    linesIntersect(pickedPoint.X, pickedPoint.Y, pickedPoint.X + dx1 * 100000.0f, pickedPoint.Y + dy1 * 100000.0f, neightborPoint2.X, neightborPoint2.Y, neightborPoint2.X + dx2 * 100000.0f, neightborPoint2.Y + dy2 * 100000.0f, ref p1);
                    double dx = (double)pickedPoint.X - p1.X;
                    double dy = (double)pickedPoint.Y - p1.Y;
                    // The previous corner becomes the fixed corner shifted by the vector from p1
                    // to the picked point. For example, with corners (10,20), (50,20), (50,80),
                    // (10,80) and corner 0 dragged to (0,10), p1 is (50,10) and p2 is (0,80).
                    PointF p2 = new PointF((float)(neightborPoint2.X + dx), (float)(neightborPoint2.Y + dy));
                    // If the product of the picked-to-p1 side and the p1-to-p2 diagonal is under
                    // 1, the whole drag is dropped: no vertex, handle or notification changes.
                    if (getDistance(pickedPoint, p1) * getDistance(p1, p2) < 1) return;
                    // Writes back from the picked index: the picked corner, then p1, skipping the
                    // fixed corner, then p2.
                    index = _pickedIndex;
                    _vertices[index] = pickedPoint;
                    _vertices[NextRectangleIndex(ref index)] = p1;
                    NextRectangleIndex(ref index);
                    _vertices[NextRectangleIndex(ref index)] = p2;
                }
                else
                {
                    PointF Center = CenterPoint;
                    float dx = _vertices[4].X - Center.X;
                    // Angles here are in degrees, as the 22.5 steps and the later pi/180 factor
                    // show; r is the handle's current angle about the centre.
                    float r = getAngle(_vertices[4].Y - Center.Y, dx);
                    System.Console.WriteLine(r);
                    dx = p.X - Center.X;
                    float r0 = getAngle(p.Y - Center.Y, dx);
                    // The pointer angle snaps to a multiple of 22.5 when it lies within 1 degree
                    // of one, so 44.3 becomes 45; farther away, it is used as is.
                    for (float f = 0; f < 360; f += 22.5f)
                    {
                        if (System.Math.Abs(r0 - f) < 1.0f)
                        {
                            r0 = f;
                            break;
                        }
                    }
                    // dr is the turn to apply: every corner keeps its distance from the centre and
                    // has its angle raised by dr.
                    float dr = r0 - r;
                    for (int i = 0; i < 4; i++)
                    {
                        PointF m = _vertices[i];
                        dx = m.X - Center.X;
                        double r1 = getAngle(m.Y - Center.Y, dx);
                        float mx = m.X - Center.X;
                        float my = m.Y - Center.Y;
                        double D1 = System.Math.Sqrt(mx * mx + my * my);
                        double t1 = 0.017453292519943295 * (r1 + dr);
                        double dx1 = System.Math.Sin(t1);
                        double dy1 = System.Math.Cos(t1);
                        // Placement uses sine for X and minus cosine for Y, so angle 0 lies toward
                        // smaller Y and 90 toward larger X; a corner 10 from the centre at 90
                        // degrees lands at (Cx + 10, Cy).
                        double px = Center.X + dx1 * D1;
                        double py = Center.Y - dy1 * D1;
                        _vertices[i] = new PointF((float)px, (float)py);
                    }
                }
                // After either kind of edit the handle is put back on the midpoint of corners 0
                // and 1, so it follows that edge through resizes and turns.
                float fx0 = _vertices[1].X - _vertices[0].X;
                float fy0 = _vertices[1].Y - _vertices[0].Y;
                float fx = _vertices[0].X + fx0 / 2;
                float fy = _vertices[0].Y + fy0 / 2;
                _vertices[4] = new PointF(fx, fy);
                FixAnnotationLocation();
                OnPropertyChanged("ValueChanged");
            }
        }
        public override void RenderOverlay(IRenderer renderer)
        {
            lock (lockObj)
            {
                renderer.LineWidth = LineWidth;
                renderer.Rotation = 0;
                renderer.Scaling = new SizeF(1, 1);
                renderer.Color = CurrentLineColor;
                
                // Count - 2 stops before the handle: with five vertices this draws edges 0–1, 1–2
                // and 2–3, and the next line closes 3–0.
                for (int i = 0; i < _vertices.Count -2; i++)
                {
                    var p1 = Measurement.RenderPointFromDataPoint(_vertices[i]);
                    var p2 = Measurement.RenderPointFromDataPoint(_vertices[i + 1]);
                    renderer.DrawLine(p1, p2);
                }
                renderer.DrawLine(Measurement.RenderPointFromDataPoint(_vertices[3]), Measurement.RenderPointFromDataPoint(_vertices[0]));

                // Corner markers appear only while this object is selected; the centre marker
                // below is drawn either way.
                if (Measurement.SelectedObjects.Contains(this))
                {
                    DrawEdges(renderer);
                }

                var p = Measurement.RenderPointFromDataPoint(CenterPoint);
                RenderEdge(renderer, EdgeOverColor, p);
            }
        }
    }
}
