using System.Collections.Generic;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Interfaces;
using QueryController = VelvaTo.Oracle.Controllers.Sage.QueryController;

namespace VelvaTo.Oracle.Interfaces
{
    /// <summary>
    /// One generic controller per listed table and view, plus the restart and query controllers.
    /// </summary>
    public interface ISageControllers : VelvaTo.Core.Interfaces.ISageControllers
    {
        RestartController Restart { get; }
        QueryController Query { get; }
        List<IUXBaseController> UXTables { get; }
        List<IUXBaseController> UXViews { get; }
    }
}
