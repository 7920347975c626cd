using System.Collections.Generic;
using System.Drawing;
using Rendering;
using System;

namespace PluginMeasurement {
    /// <summary>
    /// An arc through three data points. Center and radius come from FindCircle in data units. The
    /// sweep angle is measured between the points after they are converted to render space.
    /// </summary>
    public class Arc3PointObject : VerexListObject, IAngleMeasurand, IMeasurand, IArcLength, IRadiusMeasurand {
        PointF Position;
        float _radius;
        float _angle;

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

        public Arc3PointObject(params PointF[] points)
            : base("3-Point-Arc", points) {
            UpdateInternal();
        }

        /// <summary>
        /// Center, radius and angle stay zero until Create supplies real vertices.
        /// </summary>
        public Arc3PointObject()
            : base("3-Point-Arc", PointF.Empty, PointF.Empty, PointF.Empty) {
        }

        protected override void Create(List<PointF> vertices) {
            base.Create(vertices);
            UpdateInternal();
        }

        /// <summary>
        /// Recomputes center, radius and sweep angle from P0, P1 and P2. An exception in the angle
        /// step is swallowed, and _angle keeps its previous value. Collinear points give radius 0
        /// and a center at the origin.
        /// </summary>
        void UpdateInternal() {

            FindCircle(P0, P1, P2, out Position, out _radius);

			try {
				PointF p0 = Measurement.RenderPointFromDataPoint(P0);
				PointF p1 = Measurement.RenderPointFromDataPoint(P1);
				PointF p2 = Measurement.RenderPointFromDataPoint(P2);
				PointF pos = Measurement.RenderPointFromDataPoint(Position);

				// Calculate the angles of the lines from the center to the outer 3 points
				// If any outer point collapses onto the center, it will result in a NaN incalculable mess
				// Instead, loop through a few times and shuffle the defining points until a solution exists
				float s = 0;
				float t = 0;
				float u = 0;
				float q = 0;

				// Loop through possible arrangements of defining points
				for (int i = 0; i <= 2; i++) {
					// Angle from center to p0, used as the 0 deg reference
					s = getAngle(p0.Y - pos.Y, p0.X - pos.X);
					// q keeps the absolute angle of p0, so t and u become angles measured from p0.
					// A negative difference gets 360 added.
					q = s;
					s = 0;

					// Angle from center to p1, p2
					t = getAngle(p1.Y - pos.Y, p1.X - pos.X) - q;
					if (t < 0)
						t += 360;

					u = getAngle(p2.Y - pos.Y, p2.X - pos.X) - q;
					if (u < 0)
						u += 360;

					// Unless t lies past u, we are done
					if (!(s < t && t > u))
						break;

					// Rearrange the defining points and try again
					p0 = Measurement.RenderPointFromDataPoint(P0);
					// Swapping P1 and P2 turns the old u into the new t and the old t into the new
					// u. The second pass therefore always has t < u and exits, and the third pass
					// is never reached. Example: t = 300, u = 90 becomes t = 90, u = 300, a sweep
					// of 300. A NaN t or u fails every comparison, so the loop exits on the first
					// pass.
					p1 = Measurement.RenderPointFromDataPoint(P2);
					p2 = Measurement.RenderPointFromDataPoint(P1);
				}

				// s is always 0 here, so the sweep equals u. It runs from p0 to p2 in the
				// direction getAngle increases, with p1 inside it when t and u are finite.
				_angle = u - s;

				if (_angle < 0)
					_angle = 360f + _angle;
            }
			catch {
			}
        }

        /// <summary>
        /// Arc length in calibrated units is the circumference of the data-space radius over Dpi,
        /// scaled by the sweep fraction. Example: radius 100, Dpi 50, angle 90 gives 2·π·2·0.25 ≈
        /// 3.14 before rounding.
        /// </summary>
        public float Length {
            get {
                return Measurement.Round((2 * 3.1415927f * _radius / Measurement.Dpi) * (_angle / 360f));
            }
        }

        public float Angle {
            get {
                return _angle;
            }
        }

        public float Radius {
            get {
                return Measurement.Round(_radius / Measurement.Dpi);
            }
        }

        /// <summary>
        /// Apart from vertex hits found by the base, a point within 5 data units of the full circle
        /// counts as a hit, even away from the drawn arc. The whole object is then picked for
        /// moving, and Offset is measured from the center. A miss clears both the pick and Offset.
        /// </summary>
        public override bool checkMouseOver(float x, float y, bool pickLine) {
            if (base.checkMouseOver(x, y, pickLine))
                return true;

            if (pickLine) {
                PointF e = Measurement.DataPointFromWindowPoint(new PointF(x, y));
                PointF p = Position;
                float dx = p.X - e.X;
                float dy = p.Y - e.Y;
                if (Math.Abs(((float)Math.Sqrt(dx * dx + dy * dy)) - _radius) < 5) {

                    _pickedIndex = MOVE_ALL;
                    Offset = new PointF(e.X - Position.X, e.Y - Position.Y);
                    return true;
                }
            }

            _pickedIndex = -1;
            Offset = System.Drawing.Point.Empty;
            return false;
        }

        public override void FixAnnotationLocation() {
            base.FixAnnotationLocation();

            // The label position is stored as an integer offset from P0 in data units, so the
            // label follows P0. Fractions are truncated.
            PointF pos = Measurement.DataPointFromWindowPoint(Annotation.Location);
            _relativeAnnotationLocation = new Point(
            (int)(pos.X - _vertices[0].X),
            (int)(pos.Y - _vertices[0].Y));
        }

        /// <summary>
        /// Rebuilds the label position from the stored offset, then stores it again so the offset
        /// matches the rounded window location.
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
        /// Move keeps the label at its offset from P0. Update below keeps the label where it is on
        /// screen, re-measures the offset and then reports the value change.
        /// </summary>
        public override void Move(float dx, float dy) {
            base.Move(dx, dy);
            UpdateInternal();
            UpdateAnnotationLocation();
        }

        public override void Update(PointF p, Point pickOffset) {
            base.Update(p, pickOffset);
            UpdateInternal();
            FixAnnotationLocation();
            OnPropertyChanged("ValueChanged");
        }

        /// <summary>
        /// Finds the center and radius of the circle through a, b and c as the crossing of the
        /// perpendicular bisectors of ab and bc. Example: (0,0), (2,0), (0,2) give center (1,1) and
        /// radius √2 ≈ 1.414. If the bisectors are reported parallel, as for collinear points, the
        /// result is center (0,0) and radius 0.
        /// </summary>
        public static void FindCircle(PointF a, PointF b, PointF c,
out PointF center, out float radius) {
            // Get the perpendicular bisector of (x1, y1) and (x2, y2).
            float mid_x = (b.X + a.X) / 2;
            float mid_y = (b.Y + a.Y) / 2;
            float dx12 = b.X - a.X;
            // With dy negated and the components swapped below, the second point lies along
            // (-(b.Y-a.Y), b.X-a.X), which is perpendicular to ab.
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

            // t1 is the parameter along p1→p2 and t2 the parameter along p3→p4. t1 becomes
            // infinite only when the denominator is zero and the numerator is not. That is the
            // only case reported as parallel.
            float t1 = ((p1.X - p3.X) * dy34 + (p3.Y - p1.Y) * dx34)
                / denominator;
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
        /// Draws a full circle as straight segments. Each end is computed in data space and then
        /// converted to render space. The segment count is about the diameter in data units, at
        /// least 12, rounded down to a multiple of 4: radius 50 gives 100, radius 25.7 gives 48,
        /// radius 3 gives 12.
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
            // After this, left and top hold the center, and xRadius and yRadius both equal the
            // radius.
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
        /// Draws an arc around (x, y) in data space from a_start + offset toward a_end + offset.
        /// segments is a float and the loop draws only its whole part, so a fractional count stops
        /// short of a_end.
        /// </summary>
        public static void DrawArc(IRenderer renderer, float x, float y, float radius,
            float a_start, float a_end, float offset,
            float segments) {
            PointF last = new PointF(x + Sin(a_start + offset) * radius, y - Cos(a_start + offset) * radius);
            float aStep = (a_end - a_start) / segments;

            for (int i = 1; i <= segments; i++) {
                PointF p1 = new PointF(x + Sin(offset + a_start + (i * aStep)) * radius, y - Cos(offset + a_start + (i * aStep)) * radius);
                renderer.DrawLine(Measurement.RenderPointFromDataPoint(last), Measurement.RenderPointFromDataPoint(p1));
                last = p1;
            }
        }

        /// <summary>
        /// Repeats the sweep calculation of UpdateInternal on render points. The two must stay in
        /// step, or the drawn arc will not match the measured angle.
        /// </summary>
        public static void Draw(IRenderer renderer, List<PointF> _vertices, int _pickedIndex, PointF P0, PointF P1, PointF P2, PointF Position, float Radius,
                        float LineWidth, System.Drawing.Color CurrentLineColor, System.Drawing.Color EdgeOverColor, System.Drawing.Color EdgeColor) {
            renderer.LineWidth = LineWidth;
            renderer.Rotation = 0;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Color = CurrentLineColor;

			PointF p0 = Measurement.RenderPointFromDataPoint(P0);
			PointF p1 = Measurement.RenderPointFromDataPoint(P1);
			PointF p2 = Measurement.RenderPointFromDataPoint(P2);
			PointF pos = Measurement.RenderPointFromDataPoint(Position);

			// Calculate the angles of the lines from the center to the outer 3 points
			// If any outer point collapses onto the center, it will result in a NaN incalculable mess
			// Instead, loop through a few times and shuffle the defining points until a solution exists
			float p0x = p0.X - pos.X;
			float p0y = p0.Y - pos.Y;
			float r = (float)Math.Sqrt(p0x * p0x + p0y * p0y);
			// This circumference is in render pixels and only sets the segment count.
			float circumference = r * 2 * 3.1415927f;

			float s = 0;
			float t = 0;
			float u = 0;
			float q = 0;

			// Loop through possible arrangements of defining points
			for (int i = 0; i <= 2; i++) {
				// Angle from center to p0, used as the 0 deg reference
				s = getAngle(p0.Y - pos.Y, p0.X - pos.X);
				q = s;
				s = 0;

				// Angle from center to p1, p2
				t = getAngle(p1.Y - pos.Y, p1.X - pos.X) - q;
				if (t < 0)
					t += 360;

				u = getAngle(p2.Y - pos.Y, p2.X - pos.X) - q;
				if (u < 0)
					u += 360;

				// Unless t lies past u, we are done
				if (!(s < t && t > u))
					break;

				// Rearrange the defining points and try again
				p0 = Measurement.RenderPointFromDataPoint(P0);
				p1 = Measurement.RenderPointFromDataPoint(P2);
				p2 = Measurement.RenderPointFromDataPoint(P1);
			}

			float angle = u - s;

			if (angle < 0)
				angle = 360f + angle;
			// The arc uses the data-space center and radius, while s, u and q come from render
			// points. It gets one segment per 8 render pixels of arc, with a minimum of 8.
			// Example: r = 100, angle 90 gives 628.3·0.25/8 = 19.6, floored to 19.
			DrawArc(renderer, Position.X, Position.Y, Radius,
				s, u, q, Math.Max(8, ((float)Math.Floor((float)(circumference * (angle / 360f) / 8f)))));

            renderer.Color = CurrentLineColor;

            renderer.Alpha = 0.5f;
            // Half-transparent guides run to the center from the start point and from the end of
            // the sweep. After a swap, the end of the sweep is P1.
            DrawDottedLine(renderer,
                p0,
                pos);
            DrawDottedLine(renderer,
                p2,
                pos);

            renderer.Alpha = 1;
            // Handles are 10-pixel circles in render space, so their size does not change with
            // zoom.
            for (int i = 0; i < _vertices.Count; i++) {
                if (i == _pickedIndex)
                    renderer.Color = EdgeOverColor;
                else
                    renderer.Color = EdgeColor;

                PointF p = Measurement.RenderPointFromDataPoint(_vertices[i]);
                renderer.DrawOval(p.X - 5, p.Y - 5, 10, 10);
            }

            renderer.Alpha = 0.5f;
            renderer.Color = EdgeColor;
            renderer.DrawOval(pos.X - 5, pos.Y - 5, 10, 10);
            renderer.Alpha = 1;
        }

        public override void RenderOverlay(IRenderer renderer) {
            // CurrentLineColor is passed as EdgeOverColor, so a picked vertex is drawn in the line
            // color.
            Draw(renderer, _vertices, _pickedIndex, P0, P1, P2, Position, _radius,
            LineWidth, CurrentLineColor, CurrentLineColor, EdgeColor);
        }

        /// <summary>
        /// Dashes 4 units long start at offsets 0, 8, 16 and so on below distance, and none is
        /// clipped. The last dash can therefore end past distance: a distance of 18 gives a final
        /// dash from 16 to 20.
        /// </summary>
        private static void DrawDottedLine(IRenderer renderer, PointF start, PointF end) {
            float dx = end.X - start.X;
            float dy = end.Y - start.Y;
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);

            // Elevation angle of the line
            float theta = getAngle(dy, dx);

            // The next two lines build the direction along which the dashes are laid out.
            float oxDir = Sin(theta);
            float oyDir = Cos(theta);
            for (float i = 0; i < distance; i += 8) {
                float xs = end.X - oxDir * i;
                float ys = end.Y + oyDir * i;
                float xe = end.X - oxDir * (i + 4);
                float ye = end.Y + oyDir * (i + 4);

                renderer.DrawLine(xs, ys, xe, ye);
            }
        }
    }
}
