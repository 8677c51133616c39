using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VelvaTo.SQLite.Utilities
{
    public partial class SQLUtility
    {
        /// <summary>
        /// The data-access scalar call is this class's logged scalar: failures are logged and give
        /// null.
        /// </summary>
        object Core.Interfaces.IDTO.ExecuteScalar(string command, int connectionTimeout, params object[] parameters)
        {
            return ExecuteScalarWithLogging(command, connectionTimeout, parameters);
        }

        /// <summary>
        /// Looks for the first row of the table whose columns equal all the given values and gives
        /// back its returnColumn. False when no row matches or the lookup fails.
        /// </summary>
        public bool SearchDatabase(string table, List<SQLBuilderTextKey> keys, string returnColumn, out string value)
        {
            value = string.Empty;
            try
            {
                var where = string.Join(" AND ", keys.Select((k, i) => "\"" + k.Key.Replace("\"", "\"\"") + "\" = @p" + i));
                var parameters = keys.Select((k, i) => (object)CreateParameter("@p" + i, k.Value, DbType.String)).ToArray();
                using (var dt = GetDataTable("SELECT \"" + returnColumn.Replace("\"", "\"\"") + "\" FROM \"" + table.Replace("\"", "\"\"") + "\" WHERE " + where + " LIMIT 1", 15, parameters))
                {
                    if (dt.Rows.Count == 0)
                        return false;
                    value = dt.Rows[0][0]?.ToString();
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                _smartApp.Logger.Error(ex, "SearchDatabase failed on " + table);
                return false;
            }
        }
    }
}
