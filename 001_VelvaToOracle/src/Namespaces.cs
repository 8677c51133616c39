// Namespaces the files import without using a type of them; each needs one type to exist.
namespace VelvaTo.Oracle.Inerfaces { internal static class NamespaceMarker { } }
namespace VelvaTo.Oracle.Databases { internal static class NamespaceMarker { } }
namespace VelvaTo.Oracle.Models.Localization { internal static class NamespaceMarker { } }
namespace VelvaTo.Oracle.Views.Forms { internal static class NamespaceMarker { } }
namespace VelvaTo.Oracle.Properties { internal static class NamespaceMarker { } }
