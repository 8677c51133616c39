// Stand-in for Syncfusion namespaces the callers import without using a type from them.
namespace Syncfusion.WinForms.Controls
{
    internal static class NamespaceMarker
    {
    }
}

namespace Syncfusion.Windows.Forms
{
    internal static class NamespaceMarker
    {
    }
}

namespace Syncfusion.WinForms.GridCommon.ScrollAxis
{
    internal static class NamespaceMarker
    {
    }
}
