/*
 * Keeps an ordered list of points in data coordinates and lets the user edit them with the mouse.
 * checkMouseOver picks either one vertex or the whole line, and Update then drags that vertex or
 * shifts every point. The label's position is stored as an offset from the first vertex, so it
 * follows the shape when the shape moves. SaveState and RestoreState copy the points and that
 * offset for undo and redo. Edits to the list are made while holding lockObj, the same lock
 * rendering takes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rendering;

namespace PluginMeasurement
{
    /// <summary>
    /// A measurement object defined by a list of points (vertices), each of which is a handle.
    /// The default drawing is the polyline through the points, closed when AutoClose is set.
    /// </summary>
    public class VerexListObject : BaseMeasurementObject
    {
        /// <summary>
        /// The points in data coordinates.
        /// </summary>
        protected List<PointF> _vertices = new List<PointF>();

        /// <summary>
        /// Creates an object from its points.
        /// </summary>
        public VerexListObject(string name, params PointF[] points)
            : base(name)
        {
            // Create keeps the list it is given without copying it, so ToList gives the object a
            // list of its own, separate from the caller's array.
            Create(points.ToList());
        }

        /// <summary>
        /// Creates an object without points.
        /// </summary>
        public VerexListObject(string name)
            : base(name)
        {
        }

        #region Object state for undo and redo
        /// <summary>
        /// The points and the label place, to come back to with Restore.
        /// </summary>
        public object SaveState()
        {
            lock (lockObj)
            {
                // The list is copied so that later edits leave the saved state unchanged.
                return Tuple.Create(_vertices.ToList(), _relativeAnnotationLocation);
            }
        }

        /// <summary>
        /// Returns to a state from SaveState.
        /// </summary>
        public void RestoreState(object state)
        {
            // The cast throws unless the object came from SaveState.
            var s = (Tuple<List<PointF>, Point>)state;
            lock (lockObj)
            {
                // The saved list is copied again, so the same state can be restored more than
                // once.
                Create(s.Item1.ToList());
            }
            // This runs after Create, so the saved label offset replaces the placement Create just
            // chose.
            _relativeAnnotationLocation = s.Item2;
            UpdateAnnotationLocation();
            UpdateAnnotationText();
        }
        #endregion

        protected override void Create(List<PointF> vertices)
        {
            _vertices = vertices;
            if (_vertices.Count > 0)
            {
                // The label goes beside the lowest-rightmost point, outside most shapes.
                PlaceAnnotation(_vertices.OrderBy(v => v.X + v.Y).Last());
                // For example, with the points (0,10), (5,2) and (3,9), the sums X+Y are 10, 7 and
                // 12, so the label goes beside (3,9); this call then records the label's offset
                // from the first vertex.
                FixAnnotationLocation();
            }
        }

        public override List<PointF> GetLinePoints()
        {
            var l = _vertices.ToList();
            // The shape is closed only when it has at least three points, and the closing point
            // goes on a copy, so _vertices never holds it.
            if (AutoClose && l.Count > 2)
                l.Add(l[0]);
            return l;
        }

        public override bool checkMouseOver(float x, float y, bool pickLine)
        {
            // Vertices are tested before the line, so a handle wins when both are hit. Two 8x8
            // boxes intersect when the points are less than 8 apart on each axis.
            var rmouse = new RectangleF(x - 4, y - 4, 8, 8);
            for (int i = 0; i < _vertices.Count; i++)
            {
                var m = Measurement.MousePointFromDataPoint(_vertices[i]);
                if (rmouse.IntersectsWith(new RectangleF(m.X - 4, m.Y - 4, 8, 8)))
                {
                    _pickedIndex = i;
                    return true;
                }
            }
            // The closing segment is tested too. Offset holds the grab point minus the first
            // vertex, and Update uses it so the shape does not jump when it is dragged.
            if (pickLine)
            {
                var line = GetLinePoints();
                var mouse = new PointF(x, y);
                for (int i = 0; i < line.Count - 1; i++)
                {
                    var a = Measurement.MousePointFromDataPoint(line[i]);
                    var b = Measurement.MousePointFromDataPoint(line[i + 1]);
                    if (DistanceToSegment(mouse, a, b) < 5)
                    {
                        _pickedIndex = MOVE_ALL;
                        var p = Measurement.DataPointFromWindowPoint(mouse);
                        Offset = new PointF(p.X - _vertices[0].X, p.Y - _vertices[0].Y);
                        return true;
                    }
                }
            }
            // On a miss, the pick and the offset are cleared.
            _pickedIndex = -1;
            Offset = PointF.Empty;
            return false;
        }

        /// <summary>
        /// Distance of p from the segment a-b.
        /// </summary>
        public static float DistanceToSegment(PointF p, PointF a, PointF b)
        {
            float dx = b.X - a.X;
            float dy = b.Y - a.Y;
            float l2 = dx * dx + dy * dy;
            // The value t is where p projects along a-b. For p=(15,3), a=(0,0) and b=(10,0), t=1.5
            // is clamped to 1, which gives the distance to (10,0), about 5.83. A zero-length
            // segment gives t=0.
            float t = l2 > 0 ? ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2 : 0;
            t = Math.Max(0, Math.Min(1, t));
            return p.Distance(new PointF(a.X + t * dx, a.Y + t * dy));
        }

        public override void Update(PointF p, Point pickOffset)
        {
            lock (lockObj)
            {
                if (_pickedIndex >= 0 && _pickedIndex < _vertices.Count)
                {
                    _vertices[_pickedIndex] = FixLocation(p);
                }
                else if (_pickedIndex == MOVE_ALL && _vertices.Count > 0)
                {
                    // With Offset (2,1), a first vertex at (10,10) and p at (15,12), every point
                    // shifts by (3,1), so p stays 2,1 from the first vertex.
                    Move(p.X - Offset.X - _vertices[0].X, p.Y - Offset.Y - _vertices[0].Y);
                }
            }
            // After a single vertex is dragged, the label stays where it is and its stored offset
            // is recalculated.
            FixAnnotationLocation();
            OnPropertyChanged("ValueChanged");
        }

        public override void Move(float dx, float dy)
        {
            lock (lockObj)
            {
                for (int i = 0; i < _vertices.Count; i++)
                {
                    _vertices[i] = new PointF(_vertices[i].X + dx, _vertices[i].Y + dy);
                }
            }
            UpdateAnnotationLocation();
        }

        public override void FixAnnotationLocation()
        {
            if (_vertices.Count == 0)
                return;
            var loc = Measurement.DataPointFromWindowPoint(Annotation.Location);
            // The offset is rounded to whole data units because it is held in a Point.
            _relativeAnnotationLocation = new Point((int)Math.Round(loc.X - _vertices[0].X), (int)Math.Round(loc.Y - _vertices[0].Y));
        }

        public override void UpdateAnnotationLocation()
        {
            if (_vertices.Count == 0)
                return;
            var newloc = new PointF(_relativeAnnotationLocation.X + _vertices[0].X, _relativeAnnotationLocation.Y + _vertices[0].Y);
            Annotation.Location = Measurement.MousePointFromDataPoint(newloc).Round();
        }

        public override void RenderOverlay(IRenderer renderer)
        {
            renderer.LineWidth = LineWidth;
            // Rotation and scaling are reset so that earlier settings on the renderer do not
            // distort the line.
            renderer.Rotation = 0;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Color = CurrentLineColor;
            lock (lockObj)
            {
                var line = GetLinePoints();
                for (int i = 0; i < line.Count - 1; i++)
                {
                    renderer.DrawLine(Measurement.RenderPointFromDataPoint(line[i]), Measurement.RenderPointFromDataPoint(line[i + 1]));
                }
                if (Measurement.PickedObject == this || Measurement.SelectedObjects.Contains(this))
                {
                    DrawEdges(renderer);
                }
            }
        }

        public override void DrawEdges(IRenderer renderer)
        {
            for (int i = 0; i < _vertices.Count; i++)
            {
                // Only the vertex whose index equals _pickedIndex is drawn in the hover colour.
                RenderEdge(renderer, i == _pickedIndex ? EdgeOverColor : EdgeColor, Measurement.RenderPointFromDataPoint(_vertices[i]));
            }
        }
    }
}
