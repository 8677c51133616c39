// Namespaces some files import without taking a type from them; each needs one type to exist.
namespace VelvaTo.XD.Data.SageDataObject300 { internal static class NamespaceMarker { } }
namespace VelvaTo.XD.Data.SmartApp.DBModel { internal static class NamespaceMarker { } }
namespace VelvaTo.XD.Domain { internal static class NamespaceMarker { } }
namespace VelvaTo.XD.Managers { internal static class NamespaceMarker { } }
namespace VelvaTo.XD.Repositories.Sage { internal static class NamespaceMarker { } }
namespace VelvaTo.XD.Sage.Helpers { internal static class NamespaceMarker { } }
