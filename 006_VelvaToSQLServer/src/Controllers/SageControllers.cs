/*
 * Finds every table and view in the connected SQL Server database and wraps each one in a generic
 * UX controller. The constructor stores the app and builds the restart and query controllers. It
 * then runs FillTable twice, once for sys.tables and once for sys.views. FillTable reads each
 * object's columns with a zero-row query and turns them into a runtime type. It then calls
 * AddController through reflection so that type can serve as the generic argument, and the results
 * land in the UXTables and UXViews lists.
 */
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Interfaces;
using VelvaTo.SQLServer.Extensions;
using VelvaTo.SQLServer.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ISageControllers = VelvaTo.SQLServer.Interfaces.ISageControllers;
using ISmartApp = VelvaTo.SQLServer.Interfaces.ISmartApp;
using QueryController = VelvaTo.SQLServer.Controllers.Sage.QueryController;
using RestartController = VelvaTo.Core.Controllers.RestartController;

namespace VelvaTo.SQLServer.Controllers
{
    public class SageControllers : CoreControllers, ISageControllers, VelvaTo.Core.Interfaces.ISageControllers
    {
        private ISmartApp _smartApp;
        private readonly RestartController _Restart;
        private readonly QueryController _Query;
        private readonly List<IUXBaseController> _uXTables = new List<IUXBaseController>();
        private readonly List<IUXBaseController> _uXViews = new List<IUXBaseController>();

        public SageControllers(ISmartApp smartApp)
        {
            _smartApp = smartApp;
            _Restart = new RestartController(_smartApp);
            _Query = new QueryController(_smartApp);
            // _smartApp must be assigned before these calls because FillTable reads DTO and Logger
            // from it. A failure is logged inside FillTable, so construction still completes,
            // possibly with an empty or partial list.
            FillTable("SELECT name FROM sys.tables", UXTables);
            FillTable("SELECT name FROM sys.views", UXViews);
        }

        public new RestartController Restart { get => _Restart; }
        public new QueryController Query { get => _Query; }
        public List<IUXBaseController> UXTables => _uXTables;
        public List<IUXBaseController> UXViews => _uXViews;

        private void FillTable(string command, List<IUXBaseController> uXList)
        {
            var types = new List<Type>();
            try
            {
                using (DataTable tables = _smartApp.DTO.GetDataTable(command, 15))
                {
                    // Every type is built before any controller is added. An error while reading a
                    // schema therefore leaves this list untouched, while an error in the
                    // reflection loop keeps the controllers already added.
                    tables.Rows.Cast<DataRow>().ToList().ForEach(row =>
                    {
                        string tableName = row[0].ToString();
                        // TOP 0 returns only the column layout. Doubling ']' keeps the name inside
                        // one bracketed identifier, so a table named a]b is queried as [a]]b].
                        DataTable dt = _smartApp.DTO.GetDataTable("SELECT TOP 0 * FROM [" + tableName.Replace("]", "]]") + "]", 15);
                        try
                        {
                            types.Add(dt.CreateTypeFromDataTable(tableName));
                        }
                        finally
                        {
                            // The schema table is disposed even when type creation throws.
                            if (dt != null)
                                dt.Dispose();
                        }
                    });
                    foreach (Type type in types)
                    {
                        // GetMethod finds AddController only because it is public.
                        // MakeGenericMethod throws if the built type is not a class with a
                        // parameterless constructor, and that exception lands in the catch below.
                        typeof(SageControllers).GetMethod(nameof(AddController)).MakeGenericMethod(type)
                                                .Invoke(this, new object[] { _smartApp, type, uXList });
                    }
                }
            }
            catch (Exception exc)
            {
                _smartApp.Logger.Error(exc);
            }
        }
        public void AddController<T>(VelvaTo.Core.Interfaces.ISmartApp smartApp, Type type, List<IUXBaseController> uXList) where T : class, new()
        {
            uXList.Add(new Sage.UXBaseController<T>(smartApp, type));
        }
    }
}
