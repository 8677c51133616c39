/*
 * Runs SQL text from a QueryModel and returns the resulting table, or a failure, as a
 * SmartResponse, and also offers helpers for parameterized queries, commands and inserts. PostV2
 * checks the query with OracleUtility.IsValidSelectStatement, reads it through either
 * OracleUtility's read-only path or the app's DTO, turns the DataTable into JSON, and logs
 * rejected or failing queries. All database access goes through the injected ISmartApp.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;

namespace VelvaTo.Oracle.Controllers.Sage
{
    public class QueryController
    {
        ISmartApp _smartApp;
        public QueryController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        string InvalidSqlStatementMessage => VelvaTo.Core.Localization.Global.WarningForbiddenSql;

        /// <summary>
        /// Uses the non-read-only path, which goes through _smartApp.DTO.
        /// </summary>
        public SmartResponse PostV2(QueryModel Obj)
            => this.PostV2(Obj, false);

        public SmartResponse PostV2(QueryModel Obj, bool readOnly)
        {
            SmartResponse response = new SmartResponse();
            try
            {
                // Text that fails this check is never executed and gets a forbidden response
                // instead.
                if (VelvaTo.Oracle.Utilities.OracleUtility.IsValidSelectStatement(Obj.Query) == true)
                {
                    using (DataTable dt = readOnly
                        ? new VelvaTo.Oracle.Utilities.OracleUtility(_smartApp).GetDataTableReadOnly(Obj.Query)
                        : _smartApp.DTO.GetDataTable(Obj.Query))
                    {
                        // Serialization happens inside the using block because the table is
                        // disposed when the block ends.
                        response = response.OkWithoutSerializer(JToken.FromObject(dt));
                    }
                }
                else
                {
                    _smartApp.Logger.Info("Invalid SQL query: " + Obj.Query);
                    response = response.PostForbidden(InvalidSqlStatementMessage, "");
                }
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error("Error in executing query: " + ex.Message + " Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + " " + ex.StackTrace);
                // Any exception from validation, querying or serialization becomes a failed
                // response instead of propagating.
                response = response.PostFailed(InvalidSqlStatementMessage, ex.Message);
            }
            return response;
        }

        public DataTable DynamicSqlQueryV2(string sql, int connectionTimeout = 15, params object[] parameters)
            => new VelvaTo.Oracle.Utilities.OracleUtility(_smartApp).GetDataTable(sql, connectionTimeout, parameters);

        /// <summary>
        /// Every parameter must be an IDataParameter, or Cast throws InvalidCastException; returns
        /// the affected row count.
        /// </summary>
        internal int DynamicSqlCommandV2(string CommandText, int commandTimeOut = 15, params object[] parameters)
            => _smartApp.DTO.ExecuteCommandCommandWithAffectedRows(CommandText, commandTimeOut, parameters.Cast<IDataParameter>().ToArray());

        /// <summary>
        /// Trailing whitespace and semicolons are trimmed before the RETURNING clause is appended,
        /// so "INSERT ...;" becomes "INSERT ... Returning ID Into :NewRecordId"; the returned ID is
        /// converted to int.
        /// </summary>
        internal int DynamicSqlInsertCommandV2(string CommandText, int commandTimeOut = 15, params object[] parameters)
            => Convert.ToInt32(new VelvaTo.Oracle.Utilities.OracleUtility(_smartApp).ExecuteReturningId(CommandText.TrimEnd().TrimEnd(';') + " Returning ID Into :NewRecordId", parameters.Cast<IDataParameter>().ToArray()));
    }
}
