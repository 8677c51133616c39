/*
 * Provides generic create, read, update and delete over one database table whose rows map to T.
 * The table name comes from T's TableNameAttribute or its class name. Reads build a select for T,
 * add a where clause only after SqlPredicate.TryCompile accepts it, and map rows back to T. Writes
 * build insert, update or delete statements from the entity, then re-read the row by ID so
 * responses show what the table now holds. Failures come back as SmartResponse results rather than
 * exceptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;

using System.Text;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VelvaTo.Core.Extensions;

using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Utilities;
using VelvaTo.Core.CustomAttributes;

using System.Reflection;
using VelvaTo.Core.Models;

using MySqlConnector;



namespace VelvaTo.XD.Controllers.Sage
{
    public class UXBaseController<T> : IUXBaseController where T : class, new()
    {
        private readonly ISmartApp smartApp;
        private readonly string entityName;
        private readonly Type type;

        public string EntityName => entityName.ToLower();
        public Type Type => type;

        /// <summary>
        /// The table name is taken from T, not from the type argument; Type only reports what was
        /// passed in.
        /// </summary>
        public UXBaseController(ISmartApp smartApp, Type type)
        {
            this.smartApp = smartApp ?? throw new ArgumentNullException(nameof(smartApp));
            this.entityName = this.GetTableName();
            this.type = type;
        }

        /// <summary>
        /// Compiles the filter up front so a bad one becomes a 400 response carrying the compile
        /// error; GetEntities compiles it again when building the query.
        /// </summary>
        public SmartResponse Get(string whereClause = "")
        {
            try
            {
                if (!SqlPredicate.TryCompile(whereClause, out string sql, out string whereError))
                {
                    return new SmartResponse
                    {
                        Status = HttpStatusCode.BadRequest,
                        Data = whereError,
                    };
                }

                var entities = this.GetEntities(whereClause).Cast<object>().ToList();

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = entities,
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(this.entityName, string.Empty, ex.Message);
            }
        }

        public SmartResponse Post(Object entity)
        {
            try
            {
                // The ID column is left out of the insert. The returned last-insert ID, where 0
                // means failure, is used to read the new row back.
                var sqlStatement = entity.BuildInsertStatement(entityName, new List<string> { "ID" });
                var executed = new QueryController(this.smartApp).ExecuteSqlCommandWithLastID(sqlStatement);
                if (executed == 0)
                {
                    return new SmartResponse().PostFailed(this.entityName, "");
                }

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = this.GetEntityByID(executed),
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PostFailed(this.entityName, ex.Message);
            }
        }

        public SmartResponse Patch(Object entity)
        {
            try
            {
                // ID is read by reflection, so an entity without an ID property throws and ends in
                // the failure response. ID is also left out of the SET list.
                var sqlStatement = entity.BuildUpdateStatement(entityName, "ID", entity.GetType().GetProperty("ID").GetValue(entity), new List<string> { "ID" });
                var executed = this.smartApp.DTO.ExecuteCommandCommandWithAffectedRows(sqlStatement);
                if (executed == 0)
                {
                    return new SmartResponse().PostFailed(this.entityName, "");
                }

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = this.GetEntityByID(Convert.ToInt64(entity.GetType().GetProperty("ID").GetValue(entity))),
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PostFailed(this.entityName, ex.Message);
            }
        }

        public SmartResponse Delete(long ID)
        {
            try
            {
                // Existence is checked before and after the delete. Missing beforehand gives
                // NotFound, zero affected rows gives the failed-post response, and a row still
                // present afterwards gives DeleteFailed.
                if (this.GetEntityByID(ID) == null)
                {
                    return new SmartResponse().NotFound(this.entityName, ID.ToString());
                }

                var sqlStatement = ClassExtensions.BuildDeleteStatement(this.entityName, "ID", ID);
                var executed = this.smartApp.DTO.ExecuteCommandCommandWithAffectedRows(sqlStatement);
                if (executed == 0)
                {
                    return new SmartResponse().PostFailed(this.entityName, "");
                }

                if (this.GetEntityByID(ID) != null)
                {
                    return new SmartResponse().DeleteFailed(this.entityName, ID.ToString(), "");
                }

                return new SmartResponse().OkWithoutSerializer("DELETE WITH SUCCESS");
            }
            catch (Exception ex)
            {
                return new SmartResponse().DeleteFailed(this.entityName, ID.ToString(), ex.Message);
            }
        }

        public List<object> GetEntities(string whereClause = "")
        {
            StringBuilder queryBuilder = new StringBuilder(ClassExtensions.BuildSelectStatement<T>(this.entityName));

            AppendWhere(queryBuilder, whereClause);

            return QueryController.DynamicSqlQueryV2(queryBuilder.ToString()).ToObjectList<T>().Cast<object>().ToList();
        }

        /// <summary>
        /// Blank clauses add nothing. A rejected clause throws ArgumentException carrying the
        /// compile error; only the compiled form is appended.
        /// </summary>
        private static void AppendWhere(StringBuilder queryBuilder, string whereClause)
        {
            if (string.IsNullOrWhiteSpace(whereClause))
            {
                return;
            }

            if (!SqlPredicate.TryCompile(whereClause, out string safeWhere, out string error))
            {
                throw new ArgumentException(error);
            }

            queryBuilder.Append(" where ").Append(safeWhere).Append(' ');
        }

        /// <summary>
        /// Filters on ID = n and returns the first match, or null when there is none.
        /// </summary>
        private T GetEntityByID(long ID)
        {
            return this.GetEntities($" ID = {ID} ").FirstOrDefault() as T;
        }

        /// <summary>
        /// Inherited attributes count too. Example: class Foo marked with TableName bar gives bar;
        /// without the attribute it gives Foo.
        /// </summary>
        private string GetTableName()
        {
            var attribute = typeof(T).GetCustomAttributes(typeof(TableNameAttribute), true).FirstOrDefault() as TableNameAttribute;

            return attribute == null ? typeof(T).Name : attribute.TableName;
        }

        /// <summary>
        /// Builds the same query as GetEntities.
        /// </summary>
        public List<object> GetEntitiesAsObjects(string whereClause = "")
        {
            StringBuilder queryBuilder = new StringBuilder(ClassExtensions.BuildSelectStatement<T>(this.entityName));

            AppendWhere(queryBuilder, whereClause);

            return QueryController.DynamicSqlQueryV2(queryBuilder.ToString()).ToObjectList<T>().Cast<object>().ToList();

        }

    }
}
