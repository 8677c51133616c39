/*
 * Exposes generic read, insert, patch and delete operations over one Oracle-backed entity type T,
 * each returning a SmartResponse with an HTTP status instead of throwing. Reads build a SELECT for
 * T, optionally add a WHERE clause compiled by SqlPredicate, load a DataTable through the app's
 * DTO and map its rows to T. Writes turn the entity's writable public properties into name/value
 * pairs, call OracleUtility, then read the row back by its id so the response holds what the
 * database stored.
 */
using VelvaTo.Core.Extensions;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Utilities;
using VelvaTo.Oracle.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;

namespace VelvaTo.Oracle.Controllers.Sage
{
    public partial class UXBaseController<T> : IUXBaseController where T : class, new()
    {
        #region Attributes

        private readonly ISmartApp _smartApp;
        /// <summary>
        /// Used as given in SQL and in failure responses, while the public EntityName property
        /// returns it lowercased.
        /// </summary>
        private readonly string _entityName;
        private readonly Type _type;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of UXBaseController class
        /// </summary>
        /// <param name="smartApp"></param>
        /// <param name="type"></param>
        public UXBaseController(ISmartApp smartApp, Type type)
        {
            // Only smartApp is checked; type is stored even when null.
            if (smartApp == null)
                throw new ArgumentNullException(nameof(smartApp));

            _smartApp = smartApp;
            // Set before _type is assigned.
            _entityName = GetEntityMetaName();
            _type = type;
        }

        #endregion

        #region UXBaseController<T> members

        /// <summary>
        /// A field described the whole entity meta name
        /// Usually, it is the same table (or view) name in the schema
        /// </summary>
        public string EntityName => _entityName.ToLower();

        /// <summary>
        /// Type of the business entity class
        /// </summary>
        public Type Type => _type;

        /// <summary>
        /// Gets all business entities by optional where clause, defaults to all records
        /// </summary>
        /// <param name="whereClause">Optional where clause</param>
        /// <returns>Fetched business entities</returns>
        public SmartResponse Get(string whereClause = "")
        {
            try
            {
                // Rejects a predicate that does not compile with BadRequest and the compiler's
                // error text, before any query runs.
                if (!SqlPredicate.TryCompile(whereClause, out _, out var error))
                    return new SmartResponse
                    {
                        Status = HttpStatusCode.BadRequest,
                        Data = new Newtonsoft.Json.Linq.JValue(error)
                    };

                var items = GetEntities(whereClause).Cast<object>().ToList();

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = items
                };
            }
            catch (Exception ex)
            {
                // Any database or mapping exception ends here, reported with its message.
                return new SmartResponse().GetFailed(_entityName, string.Empty, ex.Message);
            }
        }

        /// <summary>
        /// Insert new business enetity to database
        /// </summary>
        /// <param name="entity">New business entity</param>
        /// <returns>Inserted entity</returns>
        public SmartResponse Post(object entity)
        {
            try
            {
                // This function due to Oracle can't return lastID after insert
                var id = OracleUtil.InsertReturningId(_entityName, ToNameValue(entity), "id");
                // A returned id of 0 is treated as a failed insert.
                if (id == 0)
                    return new SmartResponse().PostFailed(_entityName);

                // Reading the row back gives the caller database-filled values, not just the
                // posted object.
                var item = GetEntityById(id);

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = item
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PostFailed(_entityName, ex.Message);
            }
        }

        /// <summary>
        /// Patch an existing business entity's values
        /// </summary>
        /// <param name="entity">Business entity</param>
        /// <returns>Patched entity</returns>
        public SmartResponse Patch(object entity)
        {
            try
            {
                // Finds the id property case-insensitively; if the entity has none, the null
                // property throws and the catch reports PostFailed with that message.
                var objId = Convert.ToInt64(entity.GetType()
                    .GetProperty("id", BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance).GetValue(entity));

                var changes = OracleUtil.Update(_entityName, ToNameValue(entity), "id", objId);
                // Zero changed rows means no row had that id, reported as PostFailed.
                if (changes == 0)
                    return new SmartResponse().PostFailed(_entityName);

                var item = GetEntityById(objId);

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = item
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PostFailed(_entityName, ex.Message);
            }
        }

        /// <summary>
        /// Delete an existing business entity
        /// </summary>
        /// <param name="ID">Business entity id</param>
        /// <returns>Deleted entity</returns>
        public SmartResponse Delete(long ID)
        {
            try
            {
                // Checking first lets a missing id return NotFound instead of a zero-row delete
                // failure.
                var item = GetEntityById(ID);
                if (item == null)
                    return new SmartResponse().NotFound(_entityName, ID.ToString());

                var changes = OracleUtil.Delete(_entityName, "id", ID);
                if (changes == 0)
                    return new SmartResponse().PostFailed(_entityName);

                // Reading again confirms the row is gone; if it can still be read, DeleteFailed is
                // returned.
                item = GetEntityById(ID);
                if (item == null)
                    return new SmartResponse().OkWithoutSerializer("Deleted successfully");

                return new SmartResponse().DeleteFailed( _entityName, ID.ToString());

            }
            catch (Exception ex)
            {
                return new SmartResponse().DeleteFailed(_entityName, ID.ToString(), ex.Message);
            }
        }

        #endregion

        #region Local methods

        public List<object> GetEntities(string whereClause = "")
        {
            // The statement comes from T's shape and the raw entity name; the predicate is
            // appended to it.
            var query = new System.Text.StringBuilder(ClassExtensions.BuildSelectStatement<T>(_entityName));
            ApplyPredicate(query, whereClause);
            var dt = _smartApp.DTO.GetDataTable(query.ToString());
            // Rows become T instances but are returned as objects, so callers do not need T.
            return dt.ToObjectList<T>().Cast<object>().ToList();
        }

        /// <summary>
        /// Each access builds a new OracleUtility over the same smartApp.
        /// </summary>
        private OracleUtility OracleUtil => new OracleUtility(_smartApp);

        private static IEnumerable<KeyValuePair<string, object>> ToNameValue(object entity)
        {
            // Only public properties with both getter and setter are sent, the id is always left
            // out so the key is never written, and UxWriteColumns decides which other names may be
            // written. For an entity with Id, Name and Code where both names are allowed, this
            // yields Name and Code. The query is lazy, so values are read when OracleUtil
            // enumerates it.
            return entity.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.CanWrite &&
                            !string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase) &&
                            UxWriteColumns.Includes(p.Name))
                .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(entity)));
        }

        private static void ApplyPredicate(System.Text.StringBuilder sql, string whereClause)
        {
            // Empty or whitespace-only input leaves the SELECT without a filter, returning every
            // row.
            if (string.IsNullOrWhiteSpace(whereClause))
                return;

            // Throws instead of returning an error so callers other than Get also fail on a bad
            // predicate.
            if (!SqlPredicate.TryCompile(whereClause, out var compiled, out var error))
                throw new ArgumentException(error);

            // For "ID = 5" the text becomes the SELECT followed by " WHERE ", the compiled
            // predicate and a space.
            sql.Append(" WHERE ").Append(compiled).Append(' ');
        }

        private T GetEntityById(long id)
        {
            // For id 42 this runs the predicate "ID = 42" through the same compile path and
            // returns null when no row matches.
            return GetEntities($"ID = {id}").FirstOrDefault() as T;
        }

        public List<object> GetEntitiesAsObjects(string whereClause = "")
        {
            // Same steps as GetEntities: SELECT for T, optional compiled predicate, DataTable
            // load, rows mapped to T and boxed as objects.
            var query = new System.Text.StringBuilder(ClassExtensions.BuildSelectStatement<T>(_entityName));
            ApplyPredicate(query, whereClause);
            var dt = _smartApp.DTO.GetDataTable(query.ToString());
            return dt.ToObjectList<T>().Cast<object>().ToList();
        }

        #endregion
    }
}
