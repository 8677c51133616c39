/*
 * Exposes the UX controllers built for the database's tables and views as two lists.
 */
using System.Collections.Generic;
using VelvaTo.Core.Interfaces;

namespace VelvaTo.SQLite.Interfaces
{
    public interface ISageControllers : Core.Interfaces.ISageControllers
    {
        List<IUXBaseController> UXTables { get; }
        List<IUXBaseController> UXViews { get; }
    }
}
