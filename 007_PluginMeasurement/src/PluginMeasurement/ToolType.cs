using UnitsNet;
using BRARERIX.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Mat33f = OpenTK.Matrix3;

namespace PluginMeasurement
{
    /// <summary>
    /// Graphic.FromXml parses saved type names against these members, so renaming one breaks
    /// loading saved XML.
    /// </summary>
    public enum ToolType {
        Line,
        Polygon,
        Circle,
        Angle,
        Multiline, Select, Eraser, Calib, Arrow, Annotation
    }
}
