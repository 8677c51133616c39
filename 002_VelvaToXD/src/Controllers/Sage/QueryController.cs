/*
 * Runs caller-supplied SQL through a read-only check and returns the resulting rows as JSON in a
 * SmartResponse. It also offers helpers that run commands through a new SQLUtility on each call,
 * with a default 15-second timeout.
 */
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Utilities;
using System;
using System.Data;
using System.Linq;
using XDPeople.Framework;
using Newtonsoft;
using Newtonsoft.Json.Linq;

namespace VelvaTo.XD.Controllers.Sage
{
    public class QueryController
    {
        private ISmartApp SmartApp;
        /// <summary>
        /// Entity name passed to the forbidden and failure responses.
        /// </summary>
        string Entity
        {
            get
            {
                return "Query";
            }
        }

        public QueryController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        public SmartResponse PostV2(QueryModel Obj)
        {
            SmartResponse response = new SmartResponse();
            try
            {

                DataTable queryResult = null;

                // queryResult is assigned only inside the callback that TryExecute receives, and
                // it is used only when TryExecute returns true.
                bool validationResult = ReadOnlySqlValidator.TryExecute(Obj.Query, (sql) =>
                {
                    queryResult = DynamicSqlQueryV2(sql);
                });

                if (validationResult)
                {

                    // The using disposes the table once JToken.FromObject has copied its rows into
                    // the response.
                    using (queryResult)
                    {
                        response = response.OkWithoutSerializer(JToken.FromObject(queryResult));
                    }
                }
                else
                {
                    // A rejected query is logged at Info level with its text and is then answered
                    // as forbidden.
                    SmartApp.Logger.Info("QueryController->PostV2. Query: " + Obj.Query);
                    response = response.PostForbidden(Entity);
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error($"Error: {ex.Message}. InnerException: {ex.InnerException?.Message ?? string.Empty}. StackTrace: {ex.StackTrace}");
                response = response.PostFailed(Entity, ex.Message);
            }
                return response;
        }


        /// <summary>
        /// Because the method is static, it takes the app from UnityController.SmartApp instead of
        /// this instance's field.
        /// </summary>
        public static DataTable DynamicSqlQueryV2(string sql, int connectionTimeout = 15, params object[] parameters)
        {
            return new SQLUtility(UnityController.SmartApp).GetDataTable(sql, connectionTimeout, parameters);
        }

        internal void ExecuteSqlCommandWithAffectedRows(string sql, int connectionTimeout = 15, params object[] parameters)
        {
            SQLUtility sqlUtility = new SQLUtility(SmartApp);
            // Every parameter must be an IDataParameter, or Cast throws InvalidCastException.
            sqlUtility.ExecuteCommandCommandWithAffectedRows(sql, connectionTimeout, parameters.Cast<IDataParameter>().ToArray());
        }
        internal int ExecuteSqlCommandWithLastID(string sql, int connectionTimeout = 15, params object[] parameters)
        {
            int LastID;
            // The appended SELECT LAST_INSERT_ID() makes the scalar the id generated by the
            // command, and a null result yields 0.
            var result = new SQLUtility(SmartApp).ExecuteScalar(sql + ";SELECT LAST_INSERT_ID();", connectionTimeout, parameters);

            if (result == null)
            {
                return 0;
            }
            else
            {
                LastID = Convert.ToInt32(result);
            }
            return LastID;
        }

    }
}
