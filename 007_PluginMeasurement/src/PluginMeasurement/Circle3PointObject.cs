/*
 * Measures a circle defined by three vertices in data coordinates. The center and radius are
 * recomputed by FindCircle from the perpendicular bisectors after construction with points,
 * Create, Move and Update. The public Radius, Area, Perimeter and Diameter values divide the
 * data-unit radius by Measurement.Dpi and round it. Picking first tries the base vertex check,
 * then accepts any click within 5 data units of the circumference and selects the whole shape. The
 * annotation is kept as an offset from the first vertex, so it follows the shape when it moves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rendering;

namespace PluginMeasurement {
    public class Circle3PointObject : VerexListObject, IAreaMeasurand, IAreaValue, IMeasurand, IPerimeterMeasurand, IDiameterMeasurand, ICircle {
        /// <summary>
        /// These cache the result of the last UpdateInternal in data units. The parameterless
        /// constructor leaves them at their defaults, a center of (0,0) and a radius of 0, until
        /// Create runs.
        /// </summary>
        PointF _position;
        float _radius;

        PointF P0 {
            get {
                return _vertices[0];
            }
            set {
                _vertices[0] = value;
            }
        }

        PointF P1 {
            get {
                return _vertices[1];
            }
            set {
                _vertices[1] = value;
            }
        }

        PointF P2 {
            get {
                return _vertices[2];
            }
            set {
                _vertices[2] = value;
            }
        }

        public Circle3PointObject(params PointF[] points)
            : base("3-Point-Circle", points) {
            UpdateInternal();
        }

        public Circle3PointObject()
            : base("3-Point-Circle", PointF.Empty, PointF.Empty, PointF.Empty) {
        }

        protected override void Create(List<PointF> vertices) {
            base.Create(vertices);
            UpdateInternal();
        }

        /// <summary>
        /// This must run after every vertex change. Move and Update call it after their base call,
        /// so it reads the new vertices.
        /// </summary>
        void UpdateInternal() {
            FindCircle(P0, P1, P2, out _position, out _radius);
        }

        public PointF Center {
            get {
                return _position;
            }
        }

        /// <summary>
        /// The data-unit radius is scaled by Dpi. For example, a _radius of 192 with a Dpi of 96
        /// gives 2 before Round. PixelRadius returns the unscaled value.
        /// </summary>
        public float Radius {
            get {
                return Measurement.Round(_radius / Measurement.Dpi);
            }
        }

        public float PixelRadius {
            get {
                return _radius;
            }
        }

        /// <summary>
        /// Area grows with the square of length, so it is divided by Dpi squared. For example, r =
        /// 96 with Dpi = 96 gives about 3.14159 before rounding.
        /// </summary>
        public float Area {
            get {
                return Measurement.Round((_radius * _radius * 3.1415927f) / (Measurement.Dpi * Measurement.Dpi));
            }
        }

        public float Perimeter {
            get {
                return Measurement.Round((2 * 3.1415927f * _radius / Measurement.Dpi));
            }
        }

        public float Diameter {
            get {
                return Measurement.Round((_radius * 2 / Measurement.Dpi));
            }
        }

        /// <summary>
        /// The base vertex check runs first, so a handle takes priority over the circumference. For
        /// example, with the center at (100,100) and radius 50, a click at (153,100) is 53 from the
        /// center; |53−50| = 3 &lt; 5, so the whole circle is picked. Offset stores the click
        /// relative to the center for dragging.
        /// </summary>
        public override bool checkMouseOver(float x, float y, bool pickLine) {
            if (base.checkMouseOver(x, y, pickLine))
                return true;

            if (pickLine) {
                PointF e = Measurement.DataPointFromWindowPoint(new PointF(x, y));
                PointF p = _position;
                float dx = p.X - e.X;
                float dy = p.Y - e.Y;
                if (Math.Abs(((float)Math.Sqrt(dx * dx + dy * dy)) - _radius) < 5) {

                    _pickedIndex = MOVE_ALL;
                    Offset = new PointF(e.X - _position.X, e.Y - _position.Y);
                    return true;
                }
            }

            // On a miss the pick and drag offset are cleared, so a stale selection does not
            // persist.
            _pickedIndex = -1;
            Offset = System.Drawing.Point.Empty;
            return false;
        }

        /// <summary>
        /// The annotation position is stored as an integer offset from the first vertex in data
        /// coordinates. The int casts truncate toward zero.
        /// </summary>
        public override void FixAnnotationLocation() {
            base.FixAnnotationLocation();

            PointF pos = Measurement.DataPointFromWindowPoint(Annotation.Location);
            _relativeAnnotationLocation = new Point(
                (int)(pos.X - _vertices[0].X),
                (int)(pos.Y - _vertices[0].Y));
        }

        /// <summary>
        /// The annotation's window location is rebuilt from the stored offset. It then calls
        /// FixAnnotationLocation to re-derive the offset from the rounded location, which keeps the
        /// two in agreement.
        /// </summary>
        public override void UpdateAnnotationLocation() {
            PointF r = new PointF(
                _relativeAnnotationLocation.X + _vertices[0].X,
                _relativeAnnotationLocation.Y + _vertices[0].Y);

            PointF p = Measurement.MousePointFromDataPoint(r);
            Annotation.Location = p.Round();
            FixAnnotationLocation();
        }

        /// <summary>
        /// Order matters here: the base step shifts the vertices, the circle is recomputed from
        /// them, and then the annotation is moved to keep its offset from P0.
        /// </summary>
        public override void Move(float dx, float dy) {
            base.Move(dx, dy);
            UpdateInternal();
            UpdateAnnotationLocation();
        }

        /// <summary>
        /// After a vertex drag, the circle is recomputed and the annotation's current location is
        /// recorded as the new offset; the annotation itself is not moved. Listeners then get
        /// "ValueChanged".
        /// </summary>
        public override void Update(PointF p, Point pickOffset) {
            base.Update(p, pickOffset);
            UpdateInternal();
            FixAnnotationLocation();
            OnPropertyChanged("ValueChanged");
        }

        /// <summary>
        /// The center is where the perpendicular bisectors of ab and bc meet. Each bisector goes
        /// through the edge midpoint toward midpoint + (−Δy, Δx), which is the edge turned 90°. For
        /// example, with a = (0,0), b = (2,0), c = (0,2), the bisectors are x = 1 and y = x, so the
        /// center is (1,1) and the radius is √2.
        /// </summary>
        public static void FindCircle(PointF a, PointF b, PointF c,
    out PointF center, out float radius) {
            // Get the perpendicular bisector of (x1, y1) and (x2, y2).
            float mid_x = (b.X + a.X) / 2;
            float mid_y = (b.Y + a.Y) / 2;
            float dx12 = b.X - a.X;
            float dy12 = -(b.Y - a.Y);

            // Get the perpendicular bisector of (x2, y2) and (x3, y3).
            float mid_x23 = (c.X + b.X) / 2;
            float mid_y23 = (c.Y + b.Y) / 2;
            float dx23 = c.X - b.X;
            float dy23 = -(c.Y - b.Y);

            // See where the lines intersect.
            bool lines_intersect, segments_intersect;
            PointF intersection, close1, close2;
            FindIntersection(
                new PointF(mid_x, mid_y),
                new PointF(mid_x + dy12, mid_y + dx12),
                new PointF(mid_x23, mid_y23),
                new PointF(mid_x23 + dy23, mid_y23 + dx23),
                out lines_intersect, out segments_intersect,
                out intersection, out close1, out close2);

            // Collinear points give parallel bisectors, and the result becomes center (0,0),
            // radius 0, so every measurement reads 0.
            if (!lines_intersect) {
                // The points are collinear. Initialize the return
                // values and finish.
                center = new PointF(0, 0);
                radius = 0;
                return;
            }

            // The lines intersect. This is the center.
            center = intersection;

            // The radius is the distance to any of the points.
            float dx = center.X - a.X;
            float dy = center.Y - a.Y;
            radius = (float)Math.Sqrt(dx * dx + dy * dy);
        }

        // find the point where the lines intersect
        private static void FindIntersection(
            PointF p1, PointF p2, PointF p3, PointF p4,
            out bool lines_intersect, out bool segments_intersect,
            out PointF intersection,
            out PointF close_p1, out PointF close_p2) {

            // Get the segments' parameters.
            float dx12 = p2.X - p1.X;
            float dy12 = p2.Y - p1.Y;
            float dx34 = p4.X - p3.X;
            float dy34 = p4.Y - p3.Y;

            // Solve for t1 and t2
            float denominator = (dy12 * dx34 - dx12 * dy34);

            float t1 = ((p1.X - p3.X) * dy34 + (p3.Y - p1.Y) * dx34)
                / denominator;
            // A nonzero numerator divided by a zero denominator gives infinity, and that is the
            // signal used for parallel lines.
            if (float.IsInfinity(t1)) {
                // The lines are parallel (or close enough to it).
                lines_intersect = false;
                segments_intersect = false;
                intersection =
                    new PointF(float.NaN, float.NaN);
                close_p1 =
                    new PointF(float.NaN, float.NaN);
                close_p2 =
                    new PointF(float.NaN, float.NaN);
                return;
            }
            lines_intersect = true;

            float t2 = ((p3.X - p1.X) * dy12 + (p1.Y - p3.Y) * dx12)
                / -denominator;

            // Find the point of intersection.
            intersection = new PointF(p1.X + dx12 * t1, p1.Y + dy12 * t1);

            // The segments intersect if t1 and t2 are between 0 and 1.
            segments_intersect =
                ((t1 >= 0) && (t1 <= 1) &&
                 (t2 >= 0) && (t2 <= 1));

            // Find the closest points on the segments.
            if (t1 < 0) {
                t1 = 0;
            } else if (t1 > 1) {
                t1 = 1;
            }

            if (t2 < 0) {
                t2 = 0;
            } else if (t2 > 1) {
                t2 = 1;
            }

            close_p1 = new PointF(p1.X + dx12 * t1, p1.Y + dy12 * t1);
            close_p2 = new PointF(p3.X + dx34 * t2, p3.Y + dy34 * t2);
        }

        /// <summary>
        /// The segment count is |xRadius| + |yRadius|, which is twice the radius. It is raised to
        /// at least 12, then rounded down to a multiple of 4. For example, r = 25 gives 50, then 48
        /// segments, and r = 3 gives 12. Points are computed in data coordinates and converted one
        /// by one before drawing.
        /// </summary>
        public static void RenderCircle(IRenderer renderer, PointF Position, float radius) {
            float d = radius * 2;

            PointF r = Position;
            float left = r.X - d / 2;
            float top = r.Y - d / 2;
            float right = r.X + d / 2;
            float bottom = r.Y + d / 2;
            float xRadius = (right - left) * 0.5f;
            float yRadius = (bottom - top) * 0.5f;
            int aSegments = (int)(Math.Abs(xRadius) + Math.Abs(yRadius));
            if (aSegments < 12) aSegments = 12;
            aSegments = aSegments & ~3; // removes low 2 bits.
            // Adding the radii moves left and top back onto the center, which the cos and sin
            // offsets are measured from.
            left += xRadius;
            top += yRadius;
            for (int iSegment = 0; iSegment < aSegments; iSegment++) {
                float ang0 = -iSegment * 360f / aSegments * DEG_TO_RAD;
                float ang1 = -(iSegment + 1) * 360f / aSegments * DEG_TO_RAD;
                PointF p0 = new PointF(left + (float)Math.Cos(ang0) * xRadius, top - ((float)Math.Sin(ang0) * yRadius));
                PointF p1 = new PointF(left + (float)Math.Cos(ang1) * xRadius, top - ((float)Math.Sin(ang1) * yRadius));

                PointF renderP0 = Measurement.RenderPointFromDataPoint(p0);
                PointF renderP1 = Measurement.RenderPointFromDataPoint(p1);
                renderer.DrawLine(renderP0, renderP1);
            }
        }

        /// <summary>
        /// Draws the outline in CurrentLineColor and marks the center with an EdgeColor handle.
        /// Each vertex is then drawn as a 10x10 oval centered on it, and only the picked index gets
        /// EdgeOverColor.
        /// </summary>
        public override void RenderOverlay(IRenderer renderer) {
            renderer.LineWidth = LineWidth;
            renderer.Rotation = 0;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Color = CurrentLineColor;

            RenderCircle(renderer, _position, _radius);
            PointF p = Measurement.RenderPointFromDataPoint(_position);
            RenderEdge(renderer, EdgeColor, p);
            for (int i = 0; i < _vertices.Count; i++) {
                if (i == _pickedIndex)
                    renderer.Color = EdgeOverColor;
                else
                    renderer.Color = EdgeColor;

                PointF q = Measurement.RenderPointFromDataPoint(_vertices[i]);
                renderer.DrawOval(q.X - 5, q.Y - 5, 10, 10);
            }
        }
    }
}
