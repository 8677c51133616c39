/*
 * A generic CRUD controller that maps entity type T to a database table and answers Get, Post,
 * Patch and Delete with SmartResponse objects. Reads go through GetEntities, which builds a SELECT
 * for T, appends a WHERE predicate only after SqlPredicate.TryCompile accepts it, and maps the
 * DataTable rows to T. Writes build INSERT, UPDATE or DELETE text through ClassExtensions, run it
 * through a fresh QueryController, and then re-read the row by ID with GetEntity to form the
 * reply. Each public action catches exceptions and turns them into a failure response instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using VelvaTo.Core.Extensions;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Utilities;

namespace VelvaTo.SQLServer.Controllers.Sage
{
    public partial class UXBaseController<T> : IUXBaseController where T : class, new()
    {
        private readonly ISmartApp _smartApp;
        private readonly string _entityName;
        private readonly Type _type;

        public UXBaseController(ISmartApp smartApp, Type type)
        {
            _smartApp = smartApp ?? throw new ArgumentNullException(nameof(smartApp));
            // GetTableName runs before _type is assigned, so during that call the field still
            // holds null.
            _entityName = GetTableName();
            _type = type;
        }

        /// <summary>
        /// The name is exposed in lower case, while the SQL built in this class uses _entityName
        /// exactly as GetTableName returned it.
        /// </summary>
        public string EntityName => _entityName.ToLower();

        public Type Type => _type;

        public SmartResponse Get(string whereClause = "")
        {
            try
            {
                // Validate the WHERE clause before executing; rejected input returns 400.
                string error;
                // Only the error text is used here: the compiled predicate is discarded, and
                // GetEntities compiles the clause again.
                if (!SqlPredicate.TryCompile(whereClause, out _, out error))
                {
                    // A rejected clause returns 400 without touching the database.
                    return new SmartResponse { Status = HttpStatusCode.BadRequest, Data = (Newtonsoft.Json.Linq.JToken)error };
                }

                var entities = GetEntities(whereClause).Cast<T>().ToList();
                return new SmartResponse { Status = HttpStatusCode.OK, Data = entities.Cast<object>().ToList() };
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
                var queryController = new QueryController(_smartApp);
                // The ID column is left out so the database assigns it, and ExecuteScalarInt then
                // reads it back through SCOPE_IDENTITY.
                string insertQuery = entity.BuildInsertStatement(_entityName, new List<string> { "ID" }); // ID is skipped on insert!!

                int InsertedID = queryController.ExecuteScalarInt(insertQuery);

                // A result of 0 means the scalar was null, which is treated as no row inserted.
                if (InsertedID == 0)
                {
                    return new SmartResponse().PostFailed(_entityName, string.Empty);
                }
                else
                {
                    // The reply holds the row re-read from the database rather than the posted
                    // object, so values the database filled in appear in it.
                    return new SmartResponse { Status = HttpStatusCode.OK, Data = GetEntity(InsertedID) };
                }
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
                // The entity needs a public ID property, which serves as the key and is left out
                // of the SET list. If GetProperty returns null, the GetValue call throws, and the
                // catch below turns that into a failed post.
                string updateCommand = entity.BuildUpdateStatement(_entityName, "ID", entity.GetType().GetProperty("ID").GetValue(entity), new List<string> { "ID" }); // ID is skipped on update!!

                // Zero affected rows, for example when no row has that ID, is reported as a failed
                // post rather than as not found.
                if (queryController.ExecuteCommand(updateCommand) == 0)
                {
                    return new SmartResponse().PostFailed(_entityName, string.Empty);
                }
                else
                {
                    // The ID is converted with Convert.ToInt64 for the re-read, so an ID value it
                    // cannot convert throws, and the catch below handles it.
                    return new SmartResponse { Status = HttpStatusCode.OK, Data = GetEntity(Convert.ToInt64(entity.GetType().GetProperty("ID").GetValue(entity))) };
                }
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
                // Existence is checked first so that a missing ID gets NotFound instead of a
                // failed delete.
                if (GetEntity(ID) == null)
                {
                    return new SmartResponse().NotFound(_entityName, ID.ToString());
                }
                else
                {
                    var queryController = new QueryController(_smartApp);
                    string deleteQuery = ClassExtensions.BuildDeleteStatement(_entityName, "ID", ID);

                    if (queryController.ExecuteCommand(deleteQuery) == 0)
                    {
                        return new SmartResponse().PostFailed(_entityName, string.Empty);
                    }
                    else
                    {
                        // After a reported deletion the row is read again, and if it is still
                        // present the response is DeleteFailed.
                        if (GetEntity(ID) == null)
                        {
                            // A successful delete carries an empty string as its data.
                            return new SmartResponse().OkWithoutSerializer("");
                        }
                        else
                        {
                            return new SmartResponse().DeleteFailed(_entityName, ID.ToString(), string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new SmartResponse().DeleteFailed(_entityName, ID.ToString(), ex.Message);
            }
        }

        public List<object> GetEntities(string whereClause = "")
        {
            StringBuilder sb = new StringBuilder(ClassExtensions.BuildSelectStatement<T>(_entityName));

            // Appends the compiled filter; an empty clause is a no-op.
            AppendWhereClause(sb, whereClause);

            DataTable data = _smartApp.DTO.GetDataTable(sb.ToString());
            // ToObjectList maps the rows to T, which are then boxed because the public methods
            // return object lists.
            return data.ToObjectList<T>().Cast<object>().ToList();
        }

        /// Appends a compiled WHERE predicate. Empty/whitespace is a no-op.
        /// A clause rejected by <see cref="SqlPredicate.TryCompile"/> raises an
        /// <see cref="ArgumentException"/> instead of executing raw SQL.
        private static void AppendWhereClause(StringBuilder sb, string whereClause)
        {
            if (string.IsNullOrWhiteSpace(whereClause))
            {
                return;
            }

            if (!SqlPredicate.TryCompile(whereClause, out string predicate, out string error))
            {
                // Throwing stops an invalid clause before any SQL runs. Get's catch, or a direct
                // caller of GetEntities, then sees the ArgumentException.
                throw new ArgumentException(error);
            }

            // The surrounding spaces keep the predicate apart from the SELECT text and from
            // anything appended later.
            sb.Append(" where ").Append(predicate).Append(' ');
        }

        private T GetEntity(long ID)
        {
            // For example, ID 42 gives the clause "id = 42", which goes through the same
            // SqlPredicate compilation. The first match is returned, or null if there is none.
            return GetEntities($"id = {ID}").FirstOrDefault() as T;
        }

        /// <summary>
        /// Returns instance of the SmartTable entity as object list.
        /// </summary>
        public List<object> GetEntitiesAsObjects(string whereClause = "")
        {
            // The clause is passed straight to GetEntities, so the same validation and
            // ArgumentException apply.
            return GetEntities(whereClause);
        }
    }
}
