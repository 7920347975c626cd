// Namespaces the program imports with `using` but takes no types from. A namespace only exists
// in an assembly when it holds a type, so each holds one internal marker class.

namespace BRARERIX.Image.ToneMapping
{
    internal static class NamespaceMarker { }
}

namespace BRARERIX.Properties
{
    internal static class NamespaceMarker { }
}

namespace BRARERIX.Ui.Controls
{
    internal static class NamespaceMarker { }
}

namespace BRARERIX.Ui.Layout
{
    internal static class NamespaceMarker { }
}

namespace WinFormUtilities
{
    internal static class NamespaceMarker { }
}

namespace Shapes
{
    internal static class NamespaceMarker { }
}

namespace UnitsNet
{
    internal static class NamespaceMarker { }
}
