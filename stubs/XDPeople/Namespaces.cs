// Stands in for the XD ERP's SDK: namespaces the host code imports but takes no type from.
namespace XDPeople.Configuration { internal static class Placeholder { } }
namespace XDPeople.Data.DbTable { internal static class Placeholder { } }
namespace XDPeople.Extensions { internal static class Placeholder { } }
namespace XDPeople.GC.Core.Classes.PPOData.Tables { internal static class Placeholder { } }
namespace XDPeople.Relations { internal static class Placeholder { } }
namespace XDPeople.Sales.Obj { internal static class Placeholder { } }
namespace XDPeople.Stock.Obj { internal static class Placeholder { } }
namespace XDPeople.Syncfusion.WinForms.DataGrid.Shared { internal static class Placeholder { } }
namespace XDPeople.UI.IDataTables { internal static class Placeholder { } }
namespace XDPeople.Users.Obj { internal static class Placeholder { } }
namespace XDPeople.Utilities { internal static class Placeholder { } }
namespace XDPeople.Utils.WinForms { internal static class Placeholder { } }
