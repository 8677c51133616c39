/*
 * Builds one UX controller for every table and view listed in the Sage catalog views, and exposes
 * them alongside the Restart and Query controllers. For each listed name it reads only the column
 * schema and turns it into a runtime type. It then calls the generic AddController through
 * reflection, so each type becomes a UXBaseController<T> that shares the same app instance. Errors
 * are logged and not rethrown.
 */
using VelvaTo.Core.Mapper;
using VelvaTo.Oracle.Controllers.Sage;
using VelvaTo.SQLServer.Extensions;
using VelvaTo.Oracle.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace VelvaTo.Oracle.Controllers
{
    /// <summary>
    /// Controladores de acesso ao Sage (ERP e WMS)
    /// </summary>
    public class SageControllers : VelvaTo.Core.Controllers.CoreControllers, ISageControllers, VelvaTo.Core.Interfaces.ISageControllers
    {
        private ISmartApp _smartApp;
        private readonly VelvaTo.Core.Controllers.RestartController _RestartController;
        private readonly VelvaTo.Oracle.Controllers.Sage.QueryController _QueryController;
        private readonly List<VelvaTo.Core.Interfaces.IUXBaseController> _uxTables = new List<VelvaTo.Core.Interfaces.IUXBaseController>();
        private readonly List<VelvaTo.Core.Interfaces.IUXBaseController> _uxViews = new List<VelvaTo.Core.Interfaces.IUXBaseController>();

        public SageControllers(ISmartApp smartApp)
        {
            // This must be assigned before DefineUXControllers runs, because that method reads the
            // catalog through _smartApp.DTO.
            _smartApp = smartApp;
            // Instanciar controladores: REST
            _RestartController = new VelvaTo.Core.Controllers.RestartController(_smartApp);
            _QueryController = new VelvaTo.Oracle.Controllers.Sage.QueryController(_smartApp);

            // Adiciona UX
            DefineUXControllers("SELECT bd_table_name AS TABLE_NAME FROM SdListaTabelas",_uxTables);
            DefineUXControllers("SELECT bd_view_name AS TABLE_NAME FROM SdListaViews", _uxViews);
        }
        public VelvaTo.Core.Controllers.RestartController Restart => _RestartController;
        public VelvaTo.Oracle.Controllers.Sage.QueryController Query => _QueryController;

        /// <summary>
        /// Returns the same list instance that is filled during construction, so changes made by
        /// callers are visible here.
        /// </summary>
        public List<VelvaTo.Core.Interfaces.IUXBaseController> UXTables => _uxTables;

        public List<VelvaTo.Core.Interfaces.IUXBaseController> UXViews => _uxViews;

        /// <summary>
        ///  Este codigo inspeciona todas as tabelas do banco de dados do Sage para criar instancias dinâmicas do UXController
        ///  que est[a tabelas terão um endpoint associada para consumo dos dados.
        /// </summary>
        private void DefineUXControllers(string sql, List<VelvaTo.Core.Interfaces.IUXBaseController> uXList)
        {
            List<Type> systemDataTables = new List<Type>();
            // Any exception, whether from the catalog query or from a single table, skips every
            // remaining name in that list and the registration loop, so none of that list's
            // controllers are added.
            try
            {
                // Instanciar uma classe (Controller) para cada tabela no Sage
                using (var tables = _smartApp.DTO.GetDataTable(sql, 15))
                {
                    tables.Rows.Cast<DataRow>().ToList().ForEach(table => {
                        string tableName = table[0].ToString();
                        // Names that fail the pattern are skipped silently: "1Tab" or "my table"
                        // are skipped, while "SD.TAB$1" is accepted.
                        if (!Regex.IsMatch(tableName, @"^[A-Za-z_][A-Za-z0-9_$#.]*$"))
                            return;
                        // The filter 1 = 0 returns no rows, so only the column schema is read.
                        using (var dataTable = _smartApp.DTO.GetDataTable($"select* from {tableName} where 1 = 0", 15))
                        {
                            systemDataTables.Add(dataTable.CreateTypeFromDataTable(tableName));
                        }
                    });
                    foreach (Type type in systemDataTables)
                    {
                        // The method is looked up by its name, and GetMethod(string) finds public
                        // methods only. Renaming AddController or making it non-public breaks this
                        // lookup.
                        var genericMethod = typeof(SageControllers).GetMethod("AddController").MakeGenericMethod(type);
                        var generic = genericMethod.Invoke(this, new object[] { _smartApp, type, uXList });
                    }
                }
            }
            catch (Exception e)
            {
                _smartApp.Logger.Error(e);
            }

        }

        /// <summary>
        /// The class and new() constraints are checked by MakeGenericMethod, which throws if the
        /// generated type does not meet them.
        /// </summary>
        public void AddController<T>(VelvaTo.Core.Interfaces.ISmartApp smartApp, Type type, List<VelvaTo.Core.Interfaces.IUXBaseController> uXList) where T : class, new()
        {
            uXList.Add(new UXBaseController<T>(smartApp, type));
        }
    }
}
