using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using GraphicsGui;
using Rendering;

namespace PluginMeasurement
{
    /// <summary>
    /// A measurement object on the live view: points in data coordinates, handles that can be
    /// picked and dragged, and a value label (Annotation) in window coordinates that keeps its
    /// place relative to the object.
    /// </summary>
    public abstract class BaseMeasurementObject
    {
        #region Constants and helpers
        /// <summary>
        /// Degrees to radians.
        /// </summary>
        public const float DEG_TO_RAD = (float)(Math.PI / 180.0);

        /// <summary>
        /// Picked index meaning the whole object is grabbed (by its line).
        /// </summary>
        public const int MOVE_ALL = -2;

        /// <summary>
        /// Direction from (0,0) to (dx,dy) in degrees, 0 pointing up on screen and growing
        /// clockwise, in 0..360: the point lies at (Sin(a), -Cos(a)) times the distance.
        /// </summary>
        public static float getAngle(float dy, float dx)
        {
            float a = (float)(Math.Atan2(dx, -dy) / DEG_TO_RAD);
            if (a < 0)
                a += 360f;
            return a;
        }

        /// <summary>
        /// Direction from a to b in degrees (see getAngle(dy, dx)).
        /// </summary>
        public static float getAngle(PointF a, PointF b)
        {
            return getAngle(b.Y - a.Y, b.X - a.X);
        }

        /// <summary>
        /// Sine of an angle in degrees.
        /// </summary>
        public static float Sin(float degrees)
        {
            return (float)Math.Sin(degrees * DEG_TO_RAD);
        }

        /// <summary>
        /// Cosine of an angle in degrees.
        /// </summary>
        public static float Cos(float degrees)
        {
            return (float)Math.Cos(degrees * DEG_TO_RAD);
        }

        /// <summary>
        /// Distance between two points.
        /// </summary>
        public static float getDistance(PointF a, PointF b)
        {
            return a.Distance(b);
        }

        /// <summary>
        /// Where the line through (x1,y1)-(x2,y2) meets the line through (x3,y3)-(x4,y4), written
        /// to p unless the lines are parallel. Returns whether the point lies on both segments.
        /// </summary>
        public static bool linesIntersect(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4, ref PointF p)
        {
            double d = (x2 - x1) * (y4 - y3) - (y2 - y1) * (x4 - x3);
            if (d == 0)
                return false;
            double t = ((x3 - x1) * (y4 - y3) - (y3 - y1) * (x4 - x3)) / d;
            double u = ((x3 - x1) * (y2 - y1) - (y3 - y1) * (x2 - x1)) / d;
            p = new PointF((float)(x1 + t * (x2 - x1)), (float)(y1 + t * (y2 - y1)));
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }

        /// <summary>
        /// Segment a1-a2 against segment b1-b2 (see the other form).
        /// </summary>
        public static bool linesIntersect(PointF a1, PointF a2, PointF b1, PointF b2, ref PointF p)
        {
            return linesIntersect(a1.X, a1.Y, a2.X, a2.Y, b1.X, b1.Y, b2.X, b2.Y, ref p);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Index of the picked handle, MOVE_ALL, or -1.
        /// </summary>
        protected int _pickedIndex = -1;

        /// <summary>
        /// Label location relative to the object's first point, in data pixels.
        /// </summary>
        protected Point _relativeAnnotationLocation;

        /// <summary>
        /// Guards the points against the render thread.
        /// </summary>
        protected readonly object lockObj = new object();

        private bool _annotationPlaced;
        #endregion

        /// <summary>
        /// Creates an object with a value label in the plug-in's label layer (the name is not
        /// kept: nothing reads it).
        /// </summary>
        protected BaseMeasurementObject(string name)
        {
            LineWidth = 2.0f;
            EdgeColor = Color.White;
            EdgeOverColor = Color.Red;
            Annotation = new MyLabel(string.Empty);
            Annotation.BackColor = Color.FromArgb(180, 40, 40, 40);
            Annotation.Color = Color.White;
            Annotation.BorderEnabled = true;
            Annotation.BorderColor = Color.White;
            Annotation.BorderWidth = 1;
            Annotation.AutoSize = true;
            Annotation.Padding = new Padding(3);
            Annotation.Font = new Font("Arial", 9.0f, FontStyle.Regular);
            Annotation.TextAlign = ContentAlignment.TopLeft;
            Annotation.MouseEventsEnabled = false;
            Annotation.Visible = true;
            Annotation.Parent = Measurement.AnnotationLayer;
        }

        #region Properties
        /// <summary>
        /// The label showing the object's values.
        /// </summary>
        public MyLabel Annotation { get; private set; }

        /// <summary>
        /// Grab point relative to the object's reference point while it is moved as a whole.
        /// </summary>
        public PointF Offset { get; set; }

        /// <summary>
        /// Whether the outline closes back to the first point.
        /// </summary>
        public bool AutoClose { get; set; }

        /// <summary>
        /// Line width in screen pixels.
        /// </summary>
        public float LineWidth { get; set; }

        /// <summary>
        /// The line colour to draw with now: orange when the object is selected or picked, lime
        /// otherwise.
        /// </summary>
        public Color CurrentLineColor
        {
            get
            {
                return (Measurement.PickedObject == this || Measurement.SelectedObjects.Contains(this)) ? Color.Orange : Color.Lime;
            }
        }

        /// <summary>
        /// Handle colour.
        /// </summary>
        public Color EdgeColor { get; set; }

        /// <summary>
        /// Colour of the picked handle.
        /// </summary>
        public Color EdgeOverColor { get; set; }

        /// <summary>
        /// Index of the picked handle, MOVE_ALL, or -1.
        /// </summary>
        public int PickedIndex
        {
            get { return _pickedIndex; }
        }
        #endregion

        #region Virtual members
        /// <summary>
        /// Takes the points of a new object and places its label beside the last one.
        /// </summary>
        protected abstract void Create(List<PointF> vertices);

        /// <summary>
        /// Hit test at a mouse (window) point: a handle, or with pickLine the object's line.
        /// Sets the picked index.
        /// </summary>
        public abstract bool checkMouseOver(float x, float y, bool pickLine);

        /// <summary>
        /// Drags the picked handle to the data point p.
        /// </summary>
        public abstract void Update(PointF p, Point pickOffset);

        /// <summary>
        /// Moves the whole object by (dx, dy) data pixels; the label goes along.
        /// </summary>
        public abstract void Move(float dx, float dy);

        /// <summary>
        /// Records where the label is now, relative to the object.
        /// </summary>
        public abstract void FixAnnotationLocation();

        /// <summary>
        /// Puts the label back at its place relative to the object.
        /// </summary>
        public abstract void UpdateAnnotationLocation();

        /// <summary>
        /// Draws the object in the overlay.
        /// </summary>
        public abstract void RenderOverlay(IRenderer renderer);

        /// <summary>
        /// Draws the handles.
        /// </summary>
        public abstract void DrawEdges(IRenderer renderer);

        /// <summary>
        /// The outline the line pick tests, in data coordinates.
        /// </summary>
        public abstract List<PointF> GetLinePoints();

        /// <summary>
        /// Draws one handle (a 10 pixel square) at a render point.
        /// </summary>
        public virtual void RenderEdge(IRenderer renderer, Color color, PointF p)
        {
            renderer.Color = color;
            renderer.DrawLine(p.X - 5, p.Y - 5, p.X + 5, p.Y - 5);
            renderer.DrawLine(p.X + 5, p.Y - 5, p.X + 5, p.Y + 5);
            renderer.DrawLine(p.X + 5, p.Y + 5, p.X - 5, p.Y + 5);
            renderer.DrawLine(p.X - 5, p.Y + 5, p.X - 5, p.Y - 5);
        }

        /// <summary>
        /// After the view changed (zoom, pan, rotation): puts the label back beside the object and
        /// shows it when it lies in a view of size s.
        /// </summary>
        public virtual void RestoreFromRelativeLocation(Size s)
        {
            UpdateAnnotationLocation();
            var l = Annotation.Location;
            Annotation.Visible = l.X >= 0 && l.Y >= 0 && l.X < s.Width && l.Y < s.Height;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Places the label beside the data point p the first time only.
        /// </summary>
        protected void PlaceAnnotation(PointF p)
        {
            if (_annotationPlaced)
                return;
            _annotationPlaced = true;
            var w = Measurement.MousePointFromDataPoint(p);
            Annotation.Location = new PointF(w.X + 10, w.Y + 10).Round();
        }

        /// <summary>
        /// Nearest point of the image area to p (p itself when the area is unknown).
        /// </summary>
        public PointF FixLocation(PointF p)
        {
            var r = Measurement.DataRect;
            if (r.IsEmpty)
                return p;
            return new PointF(Math.Max(r.Left, Math.Min(r.Right, p.X)), Math.Max(r.Top, Math.Min(r.Bottom, p.Y)));
        }

        /// <summary>
        /// Shows the current values in the label.
        /// </summary>
        public void UpdateAnnotationText()
        {
            Annotation.Text = ToString();
        }

        /// <summary>
        /// Updates the label after a value changed (the property name is not used).
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            UpdateAnnotationText();
        }

        /// <summary>
        /// The label text: one line per value the object measures, in the selected unit.
        /// </summary>
        public override string ToString()
        {
            string u = Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString();
            var sb = new StringBuilder();
            if (this is IRectMeasurand)
            {
                var r = (IRectMeasurand)this;
                sb.AppendLine(string.Format("W: {0} {1}", r.Width, u));
                sb.AppendLine(string.Format("H: {0} {1}", r.Height, u));
            }
            if (this is IRadiusMeasurand)
                sb.AppendLine(string.Format("r: {0} {1}", ((IRadiusMeasurand)this).Radius, u));
            if (this is IDiameterMeasurand)
                sb.AppendLine(string.Format("d: {0} {1}", ((IDiameterMeasurand)this).Diameter, u));
            if (this is IAngleMeasurand)
                sb.AppendLine(string.Format("{0}°", Measurement.Round(((IAngleMeasurand)this).Angle)));
            if (this is IArcLength)
                sb.AppendLine(string.Format("L: {0} {1}", ((IArcLength)this).Length, u));
            if (this is IPerimeterMeasurand)
                sb.AppendLine(string.Format("P: {0} {1}", ((IPerimeterMeasurand)this).Perimeter, u));
            if (this is IAreaMeasurand)
                sb.AppendLine(string.Format("A: {0} {1}²", ((IAreaMeasurand)this).Area, u));
            return sb.ToString().TrimEnd();
        }
        #endregion
    }
}
