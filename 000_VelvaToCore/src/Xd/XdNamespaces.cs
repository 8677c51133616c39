// Namespaces and marker interfaces the XD connector (002) names; each namespace needs one type.
namespace VelvaTo.Core.Attributes { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Cache { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Constants { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Email { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Repositories { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.TypeExtensions { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Validations { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Services.FiscalServices { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Models.DTOs { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Models.Internal { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Models.LogsModels { internal static class NamespaceMarker { } }
namespace VelvaTo.Core.Models.Requests { internal static class NamespaceMarker { } }

namespace VelvaTo.Core.Interfaces.API
{
    /// <summary>
    /// Like the NamespaceMarker classes above, which exist so each namespace is declared and a
    /// using directive naming it compiles, these interfaces declare no members, so implementing one
    /// adds no obligation.
    /// </summary>
    public interface ICurrencyController { }
    public interface ICustomerController { }
    public interface IFamilyController { }
    public interface IItemController { }
    /// <summary>
    /// IItemTransactionController and IItemTransactionPrinterController are separate interfaces, so
    /// a controller can implement one without the other.
    /// </summary>
    public interface IItemTransactionController { }
    public interface IItemTransactionPrinterController { }
    public interface IPaymentController { }
    public interface ISalesmanController { }
    public interface IStockTransactionController { }
    public interface ISupplierController { }
    /// <summary>
    /// Because these interfaces are empty, code can hold or test for a controller by role, but
    /// calling anything through one needs a cast to a concrete type.
    /// </summary>
    public interface ISystemManagerController { }
}
