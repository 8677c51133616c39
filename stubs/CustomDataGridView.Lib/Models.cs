// Stand-in for CustomDataGridView.Lib: the column mapping and the saved grid configuration the callers hold.
namespace CustomDataGridView.Lib.Models
{
    public class MappingField
    {
        public string Source { get; set; }
        public string Destination { get; set; }
    }

    public class DataGridViewConfiguration
    {
    }
}

namespace CustomDataGridView.Lib.Extensions
{
    // The callers import this namespace without using a type from it.
    internal static class NamespaceMarker
    {
    }
}
