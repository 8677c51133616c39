/*
 * Builds, during construction, one UX controller for each table and view name that the two search
 * queries return from the SQLite database. For each name, an empty query (LIMIT 0) gives the
 * column layout, and a runtime type is built from it. AddController is then closed over that type
 * by reflection, since the type argument only exists at run time. Any failure is logged and ends
 * filling that list; controllers added before it stay.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VelvaTo.Core.Interfaces;
using VelvaTo.SQLite.Utilities;
using ISageControllers = VelvaTo.SQLite.Interfaces.ISageControllers;
using ISmartApp = VelvaTo.SQLite.Interfaces.ISmartApp;

namespace VelvaTo.SQLite.Controllers
{
    /// <summary>
    /// Builds one UXBaseController for every ux table and view that SQLUtility's searches find in
    /// the SQLite database.
    /// </summary>
    public class SageControllers : ISageControllers
    {
        private readonly ISmartApp _smartApp;

        public SageControllers(ISmartApp smartApp)
        {
            _smartApp = smartApp;
            FillTable(SQLUtility._queryToSearchUXTables, UXTables);
            FillTable(SQLUtility._queryToSearchUXViews, UXViews);
        }

        public List<IUXBaseController> UXTables { get; } = new List<IUXBaseController>();
        public List<IUXBaseController> UXViews { get; } = new List<IUXBaseController>();

        private void FillTable(string command, List<IUXBaseController> uXList)
        {
            try
            {
                using (DataTable tables = _smartApp.DTO.GetDataTable(command, 15))
                {
                    foreach (string tableName in tables.Rows.Cast<DataRow>().Select(row => row[0].ToString()).ToList())
                    {
                        // Double quotes inside the name are doubled, so any table name forms one
                        // quoted identifier.
                        using (DataTable dt = _smartApp.DTO.GetDataTable("SELECT * FROM \"" + tableName.Replace("\"", "\"\"") + "\" LIMIT 0", 15))
                        {
                            Type type = VelvaTo.SQLServer.Extensions.DataTableExtensions.CreateTypeFromDataTable(dt, tableName);
                            // GetMethod without binding flags finds only public methods, so
                            // AddController has to stay public. A type that does not meet the
                            // class, new() constraint makes MakeGenericMethod throw, which the
                            // catch below logs.
                            typeof(SageControllers).GetMethod(nameof(AddController)).MakeGenericMethod(type).Invoke(this, new object[] { _smartApp, type, uXList });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _smartApp.Logger.Error(exc);
            }
        }

        public void AddController<T>(Core.Interfaces.ISmartApp smartApp, Type type, List<IUXBaseController> uXList) where T : class, new()
        {
            uXList.Add(new Sage.UXBaseController<T>(smartApp, type));
        }
    }
}
