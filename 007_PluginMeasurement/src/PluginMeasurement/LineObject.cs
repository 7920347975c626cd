using System.Drawing;

namespace PluginMeasurement
{
    /// <summary>
    /// A straight line from A to B; its label shows the length.
    /// </summary>
    public class LineObject : VerexListObject, IMeasurand
    {
        /// <summary>
        /// Creates the line from A to B.
        /// </summary>
        public LineObject(params PointF[] points)
            : base("Line", points)
        {
        }

        /// <summary>
        /// Start point.
        /// </summary>
        public PointF A { get { return _vertices[0]; } }
        /// <summary>
        /// End point.
        /// </summary>
        public PointF B { get { return _vertices[1]; } }

        /// <summary>
        /// Length in units: 300 data pixels at 100 pixels per unit is 3.
        /// </summary>
        public float Length
        {
            get { return Measurement.Round(A.Distance(B) / Measurement.Dpi); }
        }

        public override string ToString()
        {
            return string.Format("L: {0} {1}", Length, Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString());
        }
    }
}
