using System.Drawing;

namespace PluginMeasurement
{
    /// <summary>
    /// An open polyline; its label shows the summed length of its segments.
    /// </summary>
    public class MultilineObject : VerexListObject, IMeasurand
    {
        /// <summary>
        /// Creates the polyline through the points.
        /// </summary>
        public MultilineObject(params PointF[] points)
            : base("Multiline", points)
        {
        }

        /// <summary>
        /// Sum of the segment lengths in units.
        /// </summary>
        public float Length
        {
            get
            {
                float length = 0;
                for (int i = 0; i < _vertices.Count - 1; i++)
                {
                    length += _vertices[i].Distance(_vertices[i + 1]);
                }
                return Measurement.Round(length / Measurement.Dpi);
            }
        }

        public override string ToString()
        {
            return string.Format("L: {0} {1}", Length, Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString());
        }
    }
}
