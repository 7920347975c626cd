using UnitsNet;
using BRARERIX.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PluginInterface
{
    /// <summary>
    /// Graphic.FromXml parses saved type names against these members, so renaming one breaks
    /// loading saved XML. This one enum serves host and plug-in: it is compiled into the host
    /// (RenbeTo.Net, namespace PluginInterface), which the plug-in references.
    /// </summary>
    public enum ToolType {
        Line,
        Polygon,
        Circle,
        Angle,
        Multiline, Select, Eraser, Calib, Arrow, Annotation,
        Circle3, ConcentricCircle, Arc3, LinePointDistance, HardnessData, Rectangle,
        Hardness = HardnessData
    }
}
