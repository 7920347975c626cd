/*
 * Models a circle from two data-space points at opposite ends of a diameter and reports its area,
 * perimeter, diameter and radius in calibrated units. UpdateInternal caches the midpoint and
 * half-length after creation, moves and handle drags. The measurement properties and the centre
 * handle read that cache rather than the vertices. checkMouseOver records in _pickedIndex which
 * handle the mouse is on, and Update then uses that index to decide which points a drag moves. The
 * annotation is kept as an offset from the first vertex so it can follow the shape.
 */
using Rendering;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PluginMeasurement
{
    public class CircleObject : VerexListObject, IAreaMeasurand, IAreaValue, IMeasurand, IRadiusMeasurand, IPerimeterMeasurand, IDiameterMeasurand, ICircle
    {
        /// <summary>
        /// Both diameter endpoints live in the base vertex list at indices 0 and 1, so the list
        /// must hold at least two points.
        /// </summary>
        System.Drawing.PointF Left { get { return _vertices[0]; } set { _vertices[0] = value; } }
        System.Drawing.PointF Right { get { return _vertices[1]; } set { _vertices[1] = value; } }
        /// <summary>
        /// Computed live from the vertices, unlike Position, which only changes when UpdateInternal
        /// runs.
        /// </summary>
        public System.Drawing.PointF Center { get { var w = Right.X - Left.X; var h = Right.Y - Left.Y; return new PointF(Left.X + w / 2.0f, Left.Y + h / 2.0f); } }
        /// <summary>
        /// Cached centre in data coordinates; it is used as the centre handle and as the anchor for
        /// MOVE_ALL offsets.
        /// </summary>
        private System.Drawing.PointF Position;
        /// <summary>
        /// Half of the Left-to-Right distance; for example, endpoints (0,0) and (6,8) give 10 / 2 =
        /// 5.
        /// </summary>
        public float PixelRadius { get { var w = Right.X - Left.X; var h = Right.Y - Left.Y; return (float)Math.Sqrt(w * w + h * h) / 2.0f; } }
        /// <summary>
        /// Cached data-space radius in pixels; the calibrated properties divide it by
        /// Measurement.Dpi.
        /// </summary>
        private float _radius;

        public CircleObject(params System.Drawing.PointF[] points) : base("2-Point-Circle", points) { }
        public CircleObject() : base("2-Point-Circle", new PointF[2] { PointF.Empty, PointF.Empty }) { }

        /// <summary>
        /// Recomputes the cache once the base has stored the vertices, so the measurement
        /// properties match the new points.
        /// </summary>
        protected override void Create(List<PointF> vertices) { base.Create(vertices); UpdateInternal(); }

        private void UpdateInternal()
        {
            var w = Right.X - Left.X;
            var h = Right.Y - Left.Y;
            var d = (float)Math.Sqrt(w * w + h * h);
            Position = new PointF(Left.X + w / 2.0f, Left.Y + h / 2.0f);
            _radius = d / 2.0f;
        }
        /// <summary>
        /// Divides by Dpi squared because area is two-dimensional: a 100 px radius at Dpi 50 gives
        /// 31415.9 / 2500 ≈ 12.57 before Measurement.Round.
        /// </summary>
        public float Area { get { return Measurement.Round((_radius * _radius * 3.1415926535f) / (Measurement.Dpi * Measurement.Dpi)); } }
        public float Perimeter { get { return Measurement.Round(2 * 3.1415926535f * _radius / Measurement.Dpi); } }
        public float Diameter { get { return Measurement.Round(_radius * 2 / Measurement.Dpi); } }
        public float Radius { get { return Measurement.Round(_radius / Measurement.Dpi); } }

        /// <summary>
        /// Tests the handles in a fixed order (Left, Right, then centre), so where boxes overlap
        /// the earlier one wins; all tests work in window coordinates, and a hit means the 8 by 8
        /// box around the mouse overlaps the 8 by 8 box around a handle.
        /// </summary>
        public override bool checkMouseOver(float x, float y, bool pickLine)
        {
            var m1 = Measurement.MousePointFromDataPoint(Left);
            var r1 = new RectangleF(m1.X - 4, m1.Y - 4, 8, 8);
            var rmouse = new RectangleF(x - 4, y - 4, 8, 8);
            if (RectangleF.Intersect(rmouse, r1) != RectangleF.Empty)
            {
                _pickedIndex = 0;
                return true;
            }
            var m2 = Measurement.MousePointFromDataPoint(Right);
            var r2 = new RectangleF(m2.X - 4, m2.Y - 4, 8, 8);
            if (RectangleF.Intersect(rmouse, r2) != RectangleF.Empty)
            {
                _pickedIndex = 1;
                return true;
            }
            var m3 = Measurement.MousePointFromDataPoint(Position);
            var r3 = new RectangleF(m3.X - 4, m3.Y - 4, 8, 8);
            if (RectangleF.Intersect(rmouse, r3) != RectangleF.Empty)
            {
                _pickedIndex = 2;
                return true;
            }

            // Only when pickLine is set does a click on the outline count, which lets the whole
            // circle be grabbed.
            if (pickLine)
            {
                var dx = m2.X - m1.X;
                var dy = m2.Y - m1.Y;
                // This local shadows the _radius field and holds a window-space radius, so the
                // comparison below is in screen pixels and the cached data radius is left
                // untouched.
                float _radius = (float)Math.Sqrt(dx * dx + dy * dy) / 2; ;//measure diagonal between right and left
                var point = Measurement.MousePointFromDataPoint(Position);
                var ddx = point.X - x;
                var ddy = point.Y - y;
                // Accepts clicks that land less than 5 window pixels inside or outside the
                // circumference.
                if (Math.Abs((float)Math.Sqrt(ddx * ddx + ddy * ddy) - _radius) < 5)
                {
                    _pickedIndex = MOVE_ALL;
                    var p = Measurement.DataPointFromWindowPoint(new PointF(x, y));
                    // Offset keeps the data-space distance from the cached centre to the grab
                    // point.
                    Offset = new PointF(p.X - Position.X, p.Y - Position.Y);
                    return true;
                }

            }
            // On a miss the pick state is cleared, so a later Update does not act on a stale
            // handle.
            _pickedIndex = -1;
            Offset = PointF.Empty;
            return false;
        }

        public override void FixAnnotationLocation()
        {
            base.FixAnnotationLocation();
            var loc = Measurement.DataPointFromWindowPoint(Annotation.Location);
            // Stores the annotation position as a whole-pixel offset from the first vertex in data
            // coordinates; the int cast truncates toward zero.
            _relativeAnnotationLocation = new Point((int)(loc.X - _vertices[0].X), (int)(loc.Y - _vertices[0].Y));
        }

        public override void UpdateAnnotationLocation()
        {
            // Rebuilds the annotation position from the stored offset and the current first
            // vertex, then re-derives the offset from the rounded window location so the two stay
            // consistent.
            var newloc = new PointF(_relativeAnnotationLocation.X + _vertices[0].X, _relativeAnnotationLocation.Y + _vertices[0].Y);
            var windowloc = Measurement.MousePointFromDataPoint(newloc);
            Annotation.Location = windowloc.Round();
            FixAnnotationLocation();
        }

        public override void Move(float dx, float dy)
        {
            base.Move(dx, dy);
            // The cache is refreshed before the annotation is repositioned, so centre and radius
            // match the moved vertices.
            UpdateInternal();
            UpdateAnnotationLocation();
        }


        public override void Update(PointF p, System.Drawing.Point pickOffset)
        {
            // Index 0 or 1 drags a single endpoint; any other index, including the centre handle
            // and MOVE_ALL, moves both endpoints around p.
            if (_pickedIndex == 0)
            {
                Left = FixLocation(p);
            }

            else if (_pickedIndex == 1)
            {

                Right = FixLocation(p);

            }

            else
            {
                // The half-vector is captured before Left is reassigned, because Right's new
                // position must use the old span; p becomes the new midpoint and the diameter
                // keeps its length.
                var w = Right.X - Left.X;
                var h = Right.Y - Left.Y;
                Left = FixLocation(new PointF((float)p.X + w / 2.0f, (float)p.Y + h / 2.0f));
                Right = FixLocation(new PointF((float)p.X - w / 2.0f, (float)p.Y - h / 2.0f));
            }

            UpdateInternal();
            // Re-deriving the offset from the annotation's current window position keeps the label
            // where it is on screen instead of letting it follow the dragged vertex.
            FixAnnotationLocation();
            OnPropertyChanged("ValueChanged");
        }

        public override void RenderOverlay(IRenderer renderer)
        {
            renderer.LineWidth = LineWidth;
            renderer.Rotation = 0;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Color = CurrentLineColor;

            // The outline is computed here from the vertices rather than from the cache; width and
            // height below both come out equal to the radius.
            var w = Right.X - Left.X;
            var h = Right.Y - Left.Y;
            var d = (float)Math.Sqrt(w * w + h * h);
            var pos = new PointF(Left.X + w / 2.0f, Left.Y + h / 2.0f);
            float left = pos.X - d / 2.0f;
            float top = pos.Y - d / 2.0f;
            float right = pos.X + d / 2.0f;
            float bottom = pos.Y + d / 2.0f;

            float width = (right - left) * 0.5f, height = (bottom - top) * 0.5f;
            // The segment count grows with the diameter: a 50 px diameter gives 50, which the next
            // line clamps to at least 12 and clears of its two low bits, giving 48.
            int steps = (int)(Math.Abs(width) + Math.Abs(height));
            steps = Math.Max(steps, 12) & ~3; // set lowest value to 12 and round steps to multiple of 4
            float originX = left + width;
            float originY = top + height;

            for (int i = 0; i < steps; i++)
            {
                // Each segment joins two consecutive points on the circle, stepping the angle by
                // 360 / steps degrees in the negative direction and converting to radians for
                // Math.Cos and Math.Sin.
                float phi1 = (-i * 360.0f) / steps * DEG_TO_RAD;
                float phi2 = (-(i + 1) * 360.0f) / steps * DEG_TO_RAD;
                var dataPoint1 = new PointF(originX + (float)Math.Cos(phi1) * width, originY - (float)Math.Sin(phi1) * height);
                var dataPoint2 = new PointF(originX + (float)Math.Cos(phi2) * width, originY - (float)Math.Sin(phi2) * height);
                var p = Measurement.RenderPointFromDataPoint(dataPoint1);
                var q = Measurement.RenderPointFromDataPoint(dataPoint2);
                renderer.DrawLine(p, q);
            }


            // Handles are drawn at both endpoints and at the cached centre, all in render
            // coordinates.
            var lp = Measurement.RenderPointFromDataPoint(Left);
            var rp = Measurement.RenderPointFromDataPoint(Right);
            var pp = Measurement.RenderPointFromDataPoint(Position);

            renderer.Color = EdgeColor;

            RenderEdge(renderer, EdgeColor, lp);
            RenderEdge(renderer, EdgeColor, rp);
            RenderEdge(renderer, EdgeColor, pp);

            renderer.LineWidth = LineWidth;
            // The picked handle is redrawn highlighted; any index other than 0 or 1 highlights the
            // centre.
            if (Measurement.PickedObject == this)
            {
                renderer.Color = EdgeOverColor;

                if (_pickedIndex == 0)
                {
                    RenderEdge(renderer, EdgeOverColor, lp);
                }

                else if (_pickedIndex == 1)
                {
                    RenderEdge(renderer, EdgeOverColor, rp);

                }

                else
                {

                    RenderEdge(renderer, EdgeOverColor, pp);

                }

            }

        }

    }
}
