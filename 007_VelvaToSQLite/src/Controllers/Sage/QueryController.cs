using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.Utilities;
using System;
using System.Data;
using System.Linq;

namespace VelvaTo.SQLite.Controllers.Sage
{
    /// <summary>
    /// Runs SQL against the app's single SQLite database, through SQLUtility or _smartApp.DTO.
    /// </summary>
    public class QueryController
    {
        // Instance of your application
        private ISmartApp _smartApp;

        /// <summary>
        /// Constructor of QueryController.
        /// </summary>
        /// <param name="smartApp">Your application's instance</param>
        public QueryController(ISmartApp smartApp)
        {
            this._smartApp = smartApp;
        }

        private string criticalError => Global.InfoCriticalError;
        
        public SmartResponse PostV2(QueryModel Obj)
        {
            return PostV2(Obj, false);
        }

        /// <summary>
        /// Run a SELECT query; in readonly mode no write permission to the database is allowed.
        /// </summary>
        /// <param name="Obj">SQL query to be executed</param>
        /// <param name="readOnly">Whether the query runs in readonly mode</param>
        /// <returns>HttpStatus</returns>
        public SmartResponse PostV2(QueryModel Obj, bool readOnly)
        {
            var apiResponse = new SmartResponse();

            try
            {
                //Only allow to execute dynamic queries if it's a SELECT statement.
                if (SQLUtility.IsValidSelectStatement(Obj.Query))
                {
                    // Both paths use a 15-second timeout. The using declaration disposes the table
                    // when the if-block ends, after it has been turned into a JToken below.
                    using var dataTable = readOnly
                        ? new SQLUtility(_smartApp).GetDataTableReadOnly(Obj.Query, 15)
                        : this.DynamicSqlQueryV2(Obj.Query, connectionTimeout: 15);
                    
                    apiResponse = apiResponse.OkWithoutSerializer(JToken.FromObject(dataTable));
                }
                else
                {
                    _smartApp.Logger.Info($"DynamicSqlQuery. Only a select statement is allowed. " + Obj.Query);

                    // The caller gets only the generic critical-error text with an empty detail.
                    // The query text goes to the log only.
                    apiResponse = apiResponse.PostForbidden(criticalError, "");
                }
            }
            catch (Exception exception)
            {
                // The inner message is logged only when present. The response below still carries
                // the outer exception message.
                _smartApp.Logger.Error(
                    $"DynamicSqlQuery. Message: {exception.Message}, Inner exception: {(exception.InnerException != null ? exception.InnerException.Message : string.Empty)} {Environment.NewLine} Stacktrace: {exception.StackTrace}");

                apiResponse = apiResponse.PostFailed(criticalError, exception.Message);
            }

            return apiResponse;
        }

        /// <summary>
        /// Run a select statement based on sql.
        /// </summary>
        /// <param name="sql">SQL statement to be executed</param>
        /// <param name="connectionTimeout">Connection time in seconds</param>
        /// <param name="parameters">Values of the parameters</param>
        /// <returns>DataTable with the result of the sql statement</returns>
        public DataTable DynamicSqlQueryV2(string sql, int connectionTimeout = 15, params object[] parameters)
        {
            return new SQLUtility(_smartApp).GetDataTable(sql, connectionTimeout, parameters);
        }

        /// <summary>
        /// Run queries without values to be returned like: insert, update, and delete.
        /// </summary>
        /// <param name="sql">SQL statement to be executed</param>
        /// <param name="connectionTimeout">Connection time in seconds.</param>
        /// <param name="parameters">Parameters.</param>
        /// <returns>Number of affected rows</returns>
        internal int DynamicSqlCommand(string sql, int connectionTimeout = 15, params object[] parameters)
        {
            // Every element of parameters must be an IDataParameter; any other type makes Cast
            // throw InvalidCastException.
            return _smartApp.DTO.ExecuteCommandCommandWithAffectedRows(sql, connectionTimeout, parameters.Cast<IDataParameter>().ToArray());
        }

        /// <summary>
        /// Run scalar values after sql queries
        /// </summary>
        /// <param name="sql">SQL statement to be executed</param>
        /// <param name="connectionTimeout">Connection time in seconds.</param>
        /// <param name="parameters">Parameters.</param>
        /// <returns>Scalar value result of the SQL query</returns>
        internal int DynamicSqlCommandLastAffactedID(string sql, int connectionTimeout = 15, params object[] parameters)
        {
            // last_insert_rowid() is appended so the new row's id comes back from the same command
            // as the insert. Parameters must be IDbDataParameter instances.
            var scalar = new SQLUtility(_smartApp).ExecuteCommandScalar($"{sql};SELECT last_insert_rowid();", parameters.Cast<IDbDataParameter>().ToArray());

            // A null scalar is reported as 0.
            if (scalar == null)
            {
                return 0;
            }

            // last_insert_rowid() is 64-bit. A rowid above int.MaxValue (2147483647) makes
            // Convert.ToInt32 throw OverflowException.
            return Convert.ToInt32(scalar);
        }

        // The UX controllers' forms: a SQLite app has one database, so databaseNumber selects nothing.
        public DataTable DynamicSqlQueryV2(string sql, int databaseNumber) { return DynamicSqlQueryV2(sql, connectionTimeout: 15); }
        /// <summary>
        /// Returns the new row's id; the sibling below returns the affected-row count.
        /// </summary>
        public int DynamicSqlInsertV2(string sql, int databaseNumber) { return DynamicSqlCommandLastAffactedID(sql); }
        public int DynamicSqlExecutionV2(string sql, int databaseNumber) { return DynamicSqlCommand(sql); }

    }
}
