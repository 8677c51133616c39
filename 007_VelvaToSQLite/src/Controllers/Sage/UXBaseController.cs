/*
 * Provides create, read, update and delete over one SQLite table for entity type T, naming the
 * table from TableNameAttribute on T or else from T's class name. Each operation builds SQL with
 * extension methods and runs it through a new QueryController against database number 15. Post and
 * Patch re-read the row by ID after writing, so the response carries the stored values, and Delete
 * checks that the row exists both before and after deleting. The four request methods catch
 * exceptions and return them as failed SmartResponse objects instead of throwing.
 */
using VelvaTo.Core.CustomAttributes;
using VelvaTo.Core.Extensions;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace VelvaTo.SQLite.Controllers.Sage
{
    public class UXBaseController<T> : IUXBaseController where T : class, new()
    {
        private readonly ISmartApp _smartApp;
        /// <summary>
        /// Keeps the name's original casing for SQL; only the EntityName property lowercases it.
        /// </summary>
        private readonly string _entityName;
        private readonly Type _type;

        public UXBaseController(ISmartApp smartApp, Type type)
        {
            _smartApp = smartApp ?? throw new ArgumentNullException(nameof(smartApp));
            // The table name comes from typeof(T), so the type argument affects only the Type
            // property.
            _entityName = TableName();
            _type = type;
        }
        public string EntityName => _entityName.ToLower();
        public Type Type => _type;

        public SmartResponse Get(string whereClause = "")
        {
            try
            {
                // Rejecting a bad predicate here returns 400 with the compiler's message; the
                // compiled text is discarded, because GetEntities compiles the clause again.
                if (!SqlPredicate.TryCompile(whereClause, out string compiled, out string error))
                    return new SmartResponse
                    {
                        Status = HttpStatusCode.BadRequest,
                        Data = new Newtonsoft.Json.Linq.JValue(error)
                    };

                var vt = GetEntities(whereClause).Cast<object>().ToList();

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = vt
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(_entityName, string.Empty, ex.Message);
            }
        }

        public SmartResponse Post(object entity)
        {
            try
            {
                // ID is left out of the insert columns so the database assigns it.
                var sqlStatement = entity.BuildInsertStatement(_entityName, new List<string> { "ID" });
                var result = new QueryController(_smartApp)
                    .DynamicSqlInsertV2(sqlStatement, databaseNumber: 15);

                // The insert result is used as the new row's ID, and zero is treated as nothing
                // inserted.
                if (result == 0)
                    return new SmartResponse().PostFailed(_entityName, "");

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = GetEntityByID(result)
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PostFailed(_entityName, ex.Message);
            }
        }

        public SmartResponse Patch(object entity)
        {
            try
            {
                var queryController = new QueryController(_smartApp);
                // Reads ID by reflection and excludes it from the SET list, using it only as the
                // key; an entity without an ID property throws here, and the catch reports it as
                // PostFailed.
                var sqlStatement = entity.BuildUpdateStatement(_entityName, "ID", entity.GetType().GetProperty("ID").GetValue(entity), new List<string> { "ID" });

                // Zero affected rows, for example when no row has that ID, is reported as a failed
                // post with an empty message.
                if (queryController.DynamicSqlExecutionV2(sqlStatement, databaseNumber: 15) == 0)
                {
                    return new SmartResponse().PostFailed(_entityName, "");
                }

                // Convert.ToInt64 accepts an ID stored as int or long.
                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = GetEntityByID(Convert.ToInt64(entity.GetType().GetProperty("ID").GetValue(entity)))
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PostFailed(_entityName, ex.Message);
            }
        }

        public SmartResponse Delete(long ID)
        {
            try
            {
                // Checking first gives NotFound for a missing ID, instead of a zero-row failure.
                if (GetEntityByID(ID) == null)
                    return new SmartResponse().NotFound(_entityName, ID.ToString());

                if (new QueryController(_smartApp).DynamicSqlExecutionV2(_entityName.BuildDeleteStatement("ID", ID), databaseNumber: 15) == 0)
                {
                    return new SmartResponse().PostFailed(_entityName, "");
                }

                // A second read confirms the removal; a row still found is reported as
                // DeleteFailed.
                if (GetEntityByID(ID) != null)
                    return new SmartResponse().DeleteFailed(_entityName, ID.ToString(), "");
                else
                    return new SmartResponse().OkWithoutSerializer("Data deleted successfully.");

            }
            catch (Exception ex)
            {
                return new SmartResponse().DeleteFailed(_entityName, ID.ToString(), ex.Message);
            }
        }

        public List<object> GetEntities(string whereClause = "")
        {
            StringBuilder sqlStatement = new StringBuilder($"{_entityName.BuildSelectStatement<T>()}");
            AddWhereClause(sqlStatement, whereClause);

            // Rows are mapped to T, then boxed as object to fit the interface's return type.
            return new QueryController(_smartApp).DynamicSqlQueryV2(sqlStatement.ToString(), databaseNumber: 15).ToObjectList<T>().Cast<object>().ToList();
        }

        private static void AddWhereClause(StringBuilder sqlStatement, string whereClause)
        {
            if (string.IsNullOrWhiteSpace(whereClause)) return;

            // Callers that skip Get still get validation here; an invalid clause throws
            // ArgumentException.
            if (!SqlPredicate.TryCompile(whereClause, out string cleaned, out string error))
                throw new ArgumentException(error);

            // A clause of "ID = 5" appends " Where ID = 5 " to the SELECT.
            sqlStatement.Append(" Where ").Append(cleaned).Append(' ');
        }

        private T GetEntityByID(long ID)
        {
            // For ID 42 this queries with "ID = 42" and returns null when no row matches.
            return GetEntities($"ID = {ID}").FirstOrDefault() as T;
        }

        /// <summary>
        /// Gets the database table name from the custom attribute
        /// </summary>
        private string TableName()
        {
            // Passing true lets an attribute on a base class of T supply the name.
            var attribute = (TableNameAttribute)typeof(T).GetCustomAttributes(typeof(TableNameAttribute), true).FirstOrDefault();

            if (attribute == null)
                return typeof(T).Name;

            return attribute.TableName;
        }

        /// <summary>
        /// Builds the same query as GetEntities and returns the same result.
        /// </summary>
        public List<object> GetEntitiesAsObjects(string whereClause = "")
        {
            var sqlStatement = new StringBuilder($"{_entityName.BuildSelectStatement<T>()}");

            AddWhereClause(sqlStatement, whereClause);

            return new QueryController(_smartApp).DynamicSqlQueryV2(sqlStatement.ToString(), databaseNumber: 15).ToObjectList<T>().Cast<object>().ToList();
        }
    }
}
