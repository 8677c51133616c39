/*
 * Runs caller-supplied SQL through a validator and returns the resulting table as JSON. It also
 * offers helpers that run parameterized commands, scalar inserts and data-table reads for other
 * controllers. PostV2 resolves a timeout, lets ReadOnlySqlValidator.TryExecute decide whether the
 * query may run, and fills a DataTable through a callback. A rejected query yields a forbidden
 * response, and a thrown error yields a failed one. TryGetCallerSqlError sorts failures so that
 * SQL Server caller errors are logged as warnings rather than errors.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.Utilities;

namespace VelvaTo.SQLServer.Controllers.Sage
{
    public class QueryController
    {
        private readonly ISmartApp _smartApp;

        public QueryController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        private string QuerySyntaxNotAllowed => "Query syntax error : only select queries are allowed !";

        /// <summary>
        /// The one-argument overload passes readOnly as false, so it reads through the app's shared
        /// DTO.
        /// </summary>
        public SmartResponse PostV2(QueryModel Obj) => PostV2(Obj, readOnly: false);

        public SmartResponse PostV2(QueryModel Obj, bool readOnly)
        {
            var response = new SmartResponse();

            try
            {
                // The timeout comes from the query model via QueryRouteSql, with "Obdc" passed
                // alongside the logger.
                int connectionTimeout = QueryRouteSql.ResolveTimeout(
                    Obj, _smartApp.Logger, "Obdc");

                // This is assigned only inside the validator callback, so it stays null unless
                // TryExecute invokes that callback.
                DataTable Data = null;

                if (ReadOnlySqlValidator.TryExecute(Obj.Query, exec =>
                    {
                        // readOnly picks the executor: true reads through a new SQLUtility's
                        // read-only method, and false reads through the app's shared DTO.
                        if (readOnly)
                        {
                            var SQL = new SQLUtility(_smartApp);
                            Data = SQL.GetDataTableReadOnly(exec, connectionTimeout);
                        }
                        else
                        {
                            Data = _smartApp.DTO.GetDataTable(exec, connectionTimeout);
                        }
                    }))
                {
                    // The table is disposed only after JToken.FromObject has built the JSON token
                    // from its rows.
                    using (Data)
                    {
                        response = response.OkWithoutSerializer(JToken.FromObject(Data));
                    }
                }
                else
                {
                    _smartApp.Logger.Info($"Query syntax error : {Obj.Query}");
                    response = response.PostForbidden(QuerySyntaxNotAllowed, "");
                }
            }
            catch (Exception ex)
            {
                // A SQL Server caller error is logged as a warning; other faults as errors.
                int sqlErrorNumber;
                if (TryGetCallerSqlError(ex, out sqlErrorNumber))
                {
                    _smartApp.Logger.Warn($"SQL caller error ({sqlErrorNumber}) : {ex.Message} (query: {Obj.Query})");
                }
                else
                {
                    _smartApp.Logger.Error("Query Failed : " + ex.Message + " Inner : "
                                           + (ex.InnerException != null ? ex.InnerException.Message : string.Empty)
                                           + " Stack trace : " + ex.StackTrace);
                }

                // Every caught exception, whether or not it is a caller error, returns a failed
                // response with the same fixed message text plus the exception message.
                response = response.PostFailed(QuerySyntaxNotAllowed, ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Walks the exception chain for a SQL Server error and reports whether
        /// its number is a caller error. Returns false when none is found.
        /// </summary>
        internal static bool TryGetCallerSqlError(Exception ex, out int sqlErrorNumber)
        {
            // Following InnerException links means a SqlException wrapped inside other exceptions
            // is still found.
            for (var current = ex; current != null; current = current.InnerException)
            {
                // Only the first SqlException found decides the result. If its number is not a
                // caller error, the method returns false but still reports that number.
                if (current is SqlException sqlException)
                {
                    sqlErrorNumber = sqlException.Number;
                    return QueryRouteSql.IsCallerError(sqlErrorNumber);
                }
            }

            sqlErrorNumber = 0;
            return false;
        }

        public DataTable DynamicSqlQueryV2(string sql, int connectionTimeout = 15, params object[] parameters)
        {
            var SQL = new SQLUtility(_smartApp);
            return SQL.GetDataTable(sql, connectionTimeout, parameters);
        }

        internal int ExecuteCommand(string queryString, int connectionTimeout = 15, params object[] parameters)
        {
            // Each parameter must be an IDataParameter, and Cast throws InvalidCastException on
            // the first one that is not. The method returns the affected-row count, and callers
            // treat 0 as failure.
            return _smartApp.DTO.ExecuteCommandCommandWithAffectedRows(queryString, connectionTimeout, parameters.Cast<IDataParameter>().ToArray());
        }

        internal int ExecuteScalarInt(string queryString, int connectionTimeout = 15, params object[] parameters)
        {
            var SQL = new SQLUtility(_smartApp);
            // A second statement is appended so the batch returns the identity created in the same
            // scope. For example, "INSERT INTO t (A) VALUES (1)" becomes "INSERT INTO t (A) VALUES
            // (1) SELECT SCOPE_IDENTITY()".
            string query = string.Join(" ", new string[] { queryString, string.Concat("SELECT SCOPE_IDENTITY()") });

            // Execute and return the 1st column of 1st row.
            var result = SQL.ExecuteScalar(query, connectionTimeout, parameters);
            // A null scalar maps to 0, and UXBaseController.Post reads 0 as a failed insert.
            if (result == null)
            {
                return 0;
            }
            // SCOPE_IDENTITY yields a numeric value, and Convert.ToInt32 narrows it. An identity
            // above Int32.MaxValue throws OverflowException.
            return Convert.ToInt32(result);
        }
    }
}
