// Namespaces the parts import without using any type of them; each needs one type to exist.
namespace VelvaTo.Core.Errors { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.ExceptionHandler { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Mapper { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Shared { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Models.Exceptions { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Models.Security.JWT { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Models.Tables { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Models.ViewModels { internal static class NamespaceMarker { } }
