/*
 * Defines the drawing tools of the measurement plugin. Each concrete class fixes how many clicked
 * points its shape needs, which ToolType it answers to and which measurement object type it
 * builds. BaseTool.CreateObject turns a finished point set into that object by reflection, hands
 * it to Measurement.AddObject and returns what that call returns. The eraser and select tools
 * report a negative point count, so CreateObject never builds anything for them. The polygon tool
 * keeps a flag, updated on each mouse move, that tells its overlay whether the cursor is near
 * enough to the first point to close the shape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PluginInterface;
using Rendering;
namespace PluginMeasurement
{
    /// <summary>
    /// Subclasses supply MinimumPoints, ToolType and ObjectType. ObjectType must be a
    /// BaseMeasurementObject with a constructor taking one PointF array, because CreateObject
    /// passes the points that way. ToolEnumerator also needs each concrete tool to have a
    /// parameterless constructor.
    /// </summary>
    public abstract class BaseTool : ITool
    {
        /// <summary>
        /// Number of points a click sequence needs before CreateObject builds an object; zero or
        /// less means the tool builds none.
        /// </summary>
        public abstract int MinimumPoints { get; }

        /// <summary>
        /// Key under which ToolEnumerator stores this tool, so no two concrete tools may share a
        /// value, or the Dictionary.Add there throws.
        /// </summary>
        public abstract ToolType ToolType { get; }

        /// <summary>
        /// Type that CreateObject instantiates; it must derive from BaseMeasurementObject, since
        /// the new instance is cast to it.
        /// </summary>
        public abstract Type ObjectType { get; }

        public virtual bool IsPickTool
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsMultiPointTool
        {
            get
            {
                return false;
            }
        }

        public virtual bool CustomCloseEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Hook called with the live mouse event and the points clicked so far; it is empty by
        /// default, so tools without a hover preview do nothing.
        /// </summary>
        public virtual void MouseMove(MouseEventArgs e, List<PointF> points)
        {
        }

        /// <summary>
        /// Draws tool feedback over the image for the points so far; it is empty by default.
        /// </summary>
        public virtual void RenderOverlay(IRenderer r, List<PointF> points)
        {
        }

        public virtual BaseMeasurementObject CreateObject(params PointF[] points)
        {
            // Builds only when the tool needs a positive count and at least that many points
            // arrived, and extra points are passed on too. For example, LineTool given one point
            // returns null, while two or three points build a LineObject.
            if (MinimumPoints > 0 && points != null && points.Length >= MinimumPoints)
            {
                // Wrapping the array in an object[] makes Activator see exactly one constructor
                // argument, the whole PointF array.
                var obj = (BaseMeasurementObject)Activator.CreateInstance(ObjectType, new object[] { points });
                // The new object goes through Measurement.AddObject, and its return value is what
                // the caller receives.
                return Measurement.AddObject(obj);
            }
            return null;
        }
    }

    public class AngleTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 3;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Angle;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(AngularObject);
            }
        }
    }
    public class CircleTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 2;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Circle;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(CircleObject);
            }
        }
    }
    public class Circle3PointTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 3;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Circle3;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(Circle3PointObject);
            }
        }
    }
    public class ConcentricCircleTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 2;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.ConcentricCircle;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(ConcentricCircleObeject);
            }
        }
    }
    public class Arc3PointTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 3;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Arc3;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(Arc3PointObject);
            }
        }
    }
    public class LineTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 2;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Line;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(LineObject);
            }
        }
    }
    public class LinePointDistanceTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 2;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.LinePointDistance;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(LinePointDistanceObject);
            }
        }
    }

    public class HardnessTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 1;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.HardnessData;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(HardnessObject);
            }
        }
    }

    public class ArrowTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 2;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Arrow;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(ArrowObject);
            }
        }
    }

    public class AnnotationTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 1;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Annotation;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(AnnotationObject);
            }
        }
    }

    /// <summary>
    /// The eraser and select tools are pick tools: a MinimumPoints of -1 makes CreateObject return
    /// null for any input, so ObjectType is plain object.
    /// </summary>
    public class EraserTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return -1;
            }
        }

        public override bool IsPickTool
        {
            get
            {
                return true;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Eraser;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(object);
            }
        }
    }

    public class SelectTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return -1;
            }
        }

        public override bool IsPickTool
        {
            get
            {
                return true;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Select;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(object);
            }
        }
    }

    /// <summary>
    /// Needs two points before it can build, but as a multi-point tool it can take more clicks, and
    /// CreateObject forwards all of them.
    /// </summary>
    public class MultilineTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 2;
            }
        }

        public override bool IsMultiPointTool
        {
            get
            {
                return true;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Multiline;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(MultilineObject);
            }
        }
    }
    /// <summary>
    /// Needs three points and tracks whether the cursor has come back near the first point, which
    /// is the cue to close the shape.
    /// </summary>
    public class PolygonTool : BaseTool
    {
        public PolygonTool() : base()
        {

        }
        public override int MinimumPoints
        {
            get
            {
                return 3;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Polygon;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(PolygonObject);
            }
        }

        public override bool IsMultiPointTool
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Written by MouseMove and read through CustomCloseEnabled by RenderOverlay; volatile, so
        /// a read on another thread sees the latest write.
        /// </summary>
        private volatile bool _customCloseEnabled = false;
        public override bool CustomCloseEnabled
        {
            get
            {
                return _customCloseEnabled;
            }
        }

        public override void MouseMove(MouseEventArgs e, List<PointF> points)
        {
            // The result is built in a local and stored once at the end, so the flag drops back to
            // false whenever the test fails.
            bool customCloseEnabled = false;
            // With a single point there is nothing to close, so at least two points must exist
            // before the first one acts as a close target.
            if (points.Count > 1)
            {
                // The first point is turned into mouse coordinates so it can be compared with
                // e.Location; the 10 below is therefore measured in mouse coordinates, not data
                // units.
                PointF a = Measurement.MousePointFromDataPoint(points[0]);
                Point b = e.Location;

                var d = a.Distance(b);
                if (d < 10)
                {
                    customCloseEnabled = true;
                }
            }
            _customCloseEnabled = customCloseEnabled;
        }

        public override void RenderOverlay(IRenderer r, List<PointF> points)
        {
            // Shows the close target only while MouseMove last found the cursor near the first
            // point.
            if (points != null && points.Count > 1 && this.CustomCloseEnabled)
            {
                // The ring is centred on the first point in render coordinates: its box starts 10
                // left of and 10 above that point and is 20 wide and 20 high, giving a radius of
                // 10.
                PointF c = Measurement.RenderPointFromDataPoint(points[0]);
                r.Color = System.Drawing.Color.LightGray;
                r.Alpha = 0.5f;
                r.DrawOval(c.X - 10f, c.Y - 10, 20f, 20f);
                // Alpha is set back to full so that later drawing with this renderer is not left
                // half transparent.
                r.Alpha = 1f;
            }
        }
    }
    /// <summary>
    /// The two clicks are taken as opposite corners, which RectangleObject's constructor expands
    /// into four corners and a rotation handle.
    /// </summary>
    public class RectangleTool : BaseTool
    {
        public override int MinimumPoints
        {
            get
            {
                return 2;
            }
        }

        public override bool IsMultiPointTool
        {
            get
            {
                return false;
            }
        }

        public override bool CustomCloseEnabled
        {
            get
            {
                return false;
            }
        }

        public override ToolType ToolType
        {
            get
            {
                return ToolType.Rectangle;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return typeof(RectangleObject);
            }
        }

        public override void MouseMove(MouseEventArgs e, List<PointF> points)
        {
            if (points.Count > 1)
            {
                PointF a = Measurement.MousePointFromDataPoint(points[0]);
                Point b = e.Location;

                var d = a.Distance(b);
            }
        }

        public override void RenderOverlay(IRenderer r, List<PointF> points)
        {
            if (points != null && points.Count > 1 && this.CustomCloseEnabled)
            {
                PointF c = Measurement.RenderPointFromDataPoint(points[0]);
                r.Color = System.Drawing.Color.LightGray;
                r.Alpha = 0.5f;
                r.DrawOval(c.X - 10f, c.Y - 10, 20f, 20f);
                r.Alpha = 1f;
            }
        }
    }
}
