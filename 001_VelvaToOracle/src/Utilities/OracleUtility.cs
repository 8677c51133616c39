/*
 * Runs SQL against an Oracle database reached through the application's engine, and also offers a
 * few helpers that need no database. Each execution method opens a fresh connection through
 * _openConnection and builds its command through _createCommand, which binds parameters by name
 * and strips trailing semicolons from plain statements. It then executes and disposes both.
 * InsertReturningId, Update and Delete assemble SQL from identifiers checked by EscapeIdentifier,
 * with values bound as numbered :vN parameters. CreateUXSDTables splits a resource script on "/"
 * lines, fills in application placeholders and runs each piece. Database calls throw
 * ErpNotConnectedException unless the app exposes a connected engine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using global::Oracle.ManagedDataAccess.Client;
using global::Oracle.ManagedDataAccess.Types;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Exceptions;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using VelvaTo.Oracle.Controllers;
using VelvaTo.Oracle.Interfaces;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.Oracle.Utilities
{
    public class OracleUtility : IDTO
    {
        /// <summary>
        /// Finds current-schema tables whose name starts with "ux" in any case and whose primary
        /// key has a first column (POSITION = 1) named "id".
        /// </summary>
        public const String _queryToSearchUXTables = "\r\n            SELECT c.TABLE_NAME\r\n            FROM ALL_CONSTRAINTS c\r\n            INNER JOIN ALL_CONS_COLUMNS cc\r\n                ON cc.OWNER = c.OWNER\r\n                AND cc.CONSTRAINT_NAME = c.CONSTRAINT_NAME\r\n                AND cc.POSITION = 1\r\n            WHERE c.OWNER = SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA')\r\n              AND c.CONSTRAINT_TYPE = 'P'\r\n              AND LOWER(c.TABLE_NAME) LIKE 'ux%'\r\n              AND LOWER(cc.COLUMN_NAME) = 'id'\r\n            ORDER BY c.TABLE_NAME";

        /// <summary>
        /// The view name is aliased TABLE_NAME so rows from this query and the table query share
        /// one column name.
        /// </summary>
        public const String _queryToSearchUXViews = "SELECT v.VIEW_NAME AS TABLE_NAME FROM ALL_VIEWS v WHERE v.OWNER = SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA') AND LOWER(v.VIEW_NAME) LIKE 'ux%' ORDER BY v.VIEW_NAME";

        private Core.Interfaces.ISmartApp _smartApp;

        public OracleUtility(Core.Interfaces.ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Null when the app does not implement the Oracle ISmartApp interface, which makes
        /// IsAvailable false and every database call throw.
        /// </summary>
        private Engine _engine
        {
            get
            {
                Interfaces.ISmartApp SmartApp = _smartApp as Interfaces.ISmartApp;
                return SmartApp == null ? null : SmartApp.Engine;
            }
        }

        public bool IsAvailable
        {
            get
            {
                Engine engine = _engine;
                return engine == null ? false : engine.IsConnected;
            }
        }

        /// <summary>
        /// The connection is disposed as soon as work returns, so a deferred result that still
        /// reads from it will find it closed.
        /// </summary>
        public T Run<T>(Func<IDbConnection, T> work)
        {
            if (work == null)
            {
                throw new ArgumentNullException("work");
            }

            using (var connection = _openConnection())
            {
                return work(connection);
            }
        }

        private OracleConnection _openConnection()
        {
            if (!IsAvailable)
            {
                throw new ErpNotConnectedException("Base de datos no disponible.");
            }

            return _engine.GetNewConnection();
        }

        private static OracleCommand _createCommand(OracleConnection connection, String command, Int32 connectionTimeout)
        {
            OracleCommand dbCmd = connection.CreateCommand();
            dbCmd.CommandText = NormalizeCommand(command);
            dbCmd.CommandType = CommandType.Text;
            dbCmd.CommandTimeout = connectionTimeout;
            // With name binding, parameters match placeholders by name, so the order in which they
            // are added to the command does not matter.
            dbCmd.BindByName = true;

            return dbCmd;
        }

        internal static String NormalizeCommand(String command)
        {
            // PL/SQL blocks and CREATE OR REPLACE bodies keep their semicolons because "END;" is
            // part of their syntax, while Oracle rejects a trailing semicolon on a plain
            // statement.
            if (String.IsNullOrEmpty(command) || _executableBlockRegex.IsMatch(command))
            {
                return command;
            }

            // For example "DELETE FROM T; \n" becomes "DELETE FROM T".
            return command.TrimEnd()
                          .TrimEnd(';')
                          .TrimEnd();
        }

        /// <summary>
        /// Anchored at the start, after optional whitespace, so a BEGIN that appears later in the
        /// text does not count.
        /// </summary>
        private static readonly Regex _executableBlockRegex = new Regex(@"^\s*(BEGIN\b|DECLARE\b|CREATE\s+OR\s+REPLACE\s+(FUNCTION|PROCEDURE|PACKAGE|TRIGGER|TYPE|VIEW)\b)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        public static Dictionary<String, String> UXSDTables = new Dictionary<String, String>();

        /// <summary>
        /// Items that are not IDataParameter, including plain values and nulls, are skipped without
        /// error.
        /// </summary>
        private static void _loadParameters(OracleCommand cmd, IEnumerable<Object> parameters)
        {
            if (parameters == null) return;
            foreach (var parameter in parameters)
            {
                var dataParameter = parameter as IDataParameter;
                if (dataParameter != null) cmd.Parameters.Add(dataParameter);
            }
        }

        /// <summary>
        /// Values are bound in list order as :v0, :v1 and so on, and the column names go through
        /// EscapeIdentifier. With values {NAME, AGE} this gives "INSERT INTO T (NAME, AGE) VALUES
        /// (:v0, :v1) RETURNING ID INTO :NewRecordId".
        /// </summary>
        public long InsertReturningId(string tableName, IEnumerable<KeyValuePair<string, object>> values, string idColumn = "ID")
        {
            // The list is materialized once so that column i and parameter :vi come from the same
            // pair.
            var list = values.ToList();
            var oracleParameters = list
                .Select((p, i) => CreateParameter(string.Format(":v{0}", i), p.Value))
                .ToArray();

            var sql = "INSERT INTO " + EscapeIdentifier(tableName) +
                      " (" + string.Join(", ", list.Select(p => EscapeIdentifier(p.Key))) +
                      ") VALUES (" + string.Join(", ", oracleParameters.Select(p => p.ParameterName)) +
                      ") RETURNING " + EscapeIdentifier(idColumn) + " INTO :NewRecordId";

            IDataParameter[] dataParameters = oracleParameters;

            // ExecuteReturningId adds the output parameter that receives the RETURNING value, and
            // it returns 0 when no row was inserted.
            return ExecuteReturningId(sql, dataParameters);
        }

        /// <summary>
        /// With values {NAME, AGE} and key column ID this builds "UPDATE T SET NAME=:v0, AGE=:v1
        /// WHERE ID=:keyValue" and returns the number of rows changed.
        /// </summary>
        public int Update(string tableName, IEnumerable<KeyValuePair<string, object>> values, string keyColumn, object keyValue)
        {
            var list = values.ToList();
            var oracleParameters = list
                .Select((p, i) => CreateParameter(string.Format(":v{0}", i), p.Value))
                .ToList();
            // The key uses its own name, so it cannot clash with the :vN value names.
            oracleParameters.Add(CreateParameter(":keyValue", keyValue));

            var sql = "UPDATE " + EscapeIdentifier(tableName) +
                              " SET " + string.Join(", ", list.Select((p, i) => string.Format("{0}=:v{1}", EscapeIdentifier(p.Key), i))) +
                              " WHERE " + EscapeIdentifier(keyColumn) + "=:keyValue";

            int commandTimeout = 15;

            var dataParameters = oracleParameters.ToArray();
            return ExecuteCommandCommandWithAffectedRows(sql, commandTimeout, dataParameters);
        }

        /// <summary>
        /// Returns the number of rows deleted, which is 0 when no row matches keyValue.
        /// </summary>
        public int Delete(string tableName, string keyColumn, object keyValue)
        {
            return ExecuteCommandCommandWithAffectedRows("DELETE FROM " + EscapeIdentifier(tableName) +
                                                    " WHERE " + EscapeIdentifier(keyColumn) + "=:keyValue", 15, new IDataParameter[] {
                CreateParameter(":keyValue", keyValue)
            });
        }

        public long ExecuteReturningId(String sql, params IDataParameter[] parameters)
        {
            using (var connection = _openConnection())
            using (var cmd = _createCommand(connection, sql, 15))
            {
                _loadParameters(cmd, parameters);

                var outParam = new OracleParameter("NewRecordId", OracleDbType.Int64, ParameterDirection.Output);
                cmd.Parameters.Add(outParam);

                // When no row is affected, the output parameter is not read.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    return 0;
                }

                object value = outParam.Value;

                // An Oracle number arrives as OracleDecimal, and a database NULL there yields 0.
                // Any other type goes through Convert.ToInt64.
                return value is OracleDecimal ? ((OracleDecimal)value).IsNull ? 0 : ((OracleDecimal)value).ToInt64() : Convert.ToInt64(outParam.Value);
            }
        }

        /// <summary>
        /// Null and DBNull both bind as DBNull. DateTime binds as TimeStamp and byte arrays as
        /// Blob. A string of 4001 characters or more binds as Clob, and every other value keeps the
        /// type the provider infers.
        /// </summary>
        internal static OracleParameter CreateParameter(String paramName, Object paramValue)
        {
            var parameter = new OracleParameter(paramName, (paramValue == null || paramValue.Equals(DBNull.Value)) ? Convert.DBNull : paramValue);

            if (paramValue is DateTime)
            {
                parameter.OracleDbType = OracleDbType.TimeStamp;
            }
            else if (paramValue is Byte[])
            {
                parameter.OracleDbType = OracleDbType.Blob;
            }
            else
            {
                var paramString = paramValue as String;

                if (paramString != null)
                {
                    if (paramString.Length > 4000)
                    {
                        parameter.OracleDbType = OracleDbType.Clob;
                    }
                }
            }

            return parameter;
        }

        /// <summary>
        /// The identifier is only checked, not quoted, so Oracle's usual case folding of unquoted
        /// names applies.
        /// </summary>
        private static String EscapeIdentifier(String identifier)
        {
            if (!SqlIdentifierUtils.IsValidIdentifier(identifier))
            {
                throw new ArgumentException("Invalid SQL identifier: " + identifier, "identifier");
            }
            return identifier;
        }

        public void AddColumnIfNotExists(string tableName, string columnName, string columnDefinition)
        {
            // The names are upper-cased because the dictionary holds unquoted names in upper case.
            // The query has no OWNER filter, so a match in any schema visible to the user counts.
            var used = Convert.ToInt32(ExecuteCommandScalar(
                  "SELECT COUNT(*) FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = :tableName AND COLUMN_NAME = :columnName",
                  new IDbDataParameter[] {
                CreateParameter(":tableName", tableName.ToUpperInvariant(), DbType.String),
                CreateParameter(":columnName", columnName.ToUpperInvariant(), DbType.String)
                  }));

            if (used == 0)
            {
                // columnDefinition is inserted as given, for example ADD(NOTES VARCHAR2(200)). The
                // trailing semicolon is removed by NormalizeCommand.
                ExecuteCommand("ALTER TABLE " + EscapeIdentifier(tableName) + " ADD(" + EscapeIdentifier(columnName) + " " + columnDefinition + ");", 15);
            }
        }

        public void ExecuteCommand(String command, Int32 connectionTimeout = 15)
        {
            using (var connection = _openConnection())
            using (var cmd = _createCommand(connection, command, connectionTimeout))
            {
                var result = cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A DBNull result is returned as null, and so is the case where the query returns no row.
        /// </summary>
        public Object ExecuteCommandScalar(String command, params IDbDataParameter[] parameters)
        {
            using (var connection = _openConnection())
            using (var cmd = _createCommand(connection, command, 15))
            {
                _loadParameters(cmd, parameters);

                var result = cmd.ExecuteScalar();

                return result != DBNull.Value ? result : null;
            }
        }

        /// <summary>
        /// Statements run one by one, each on its own connection. If one fails, the earlier ones
        /// stay applied, the rest are not attempted, and the error is logged before false is
        /// returned.
        /// </summary>
        public bool CreateUXSDTables()
        {
            try
            {
                var appName = _smartApp._appName ?? String.Empty;
                foreach (var c in SplitStatements(Resources.OracleSchemaResource.OracleSchema))
                {
                    // The app ID is formatted with the invariant culture, and the app name has its
                    // single quotes doubled so it can sit inside a SQL string literal.
                    ExecuteCommand(c
                        .Replace(Resources.OracleSchemaResource.APP_ID, LicenseUtility.GetAppID(appName).ToString(CultureInfo.InvariantCulture))
                        .Replace(Resources.OracleSchemaResource.APP_NAME, EscapeString(appName)), 15);
                }

                return true;
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// For example "CREATE TABLE A(X INT);\n/\n-- note\nBEGIN NULL; END;\n/" gives two
        /// statements: "CREATE TABLE A(X INT);" and "BEGIN NULL; END;". Only whole lines that start
        /// with "--" are dropped, and a last statement with no closing "/" is still kept.
        /// </summary>
        internal static List<String> SplitStatements(String content)
        {
            var statements = new List<String>();
            var current = new List<String>();

            var lines = content.Replace("\r", "").Split('\n');

            foreach (var line in lines)
            {
                if (line.Trim() == "/")
                {
                    AddStatement(statements, current);
                    current.Clear();
                    continue;
                }

                if (line.TrimStart().StartsWith("--"))
                {
                    continue;
                }

                current.Add(line);
            }

            AddStatement(statements, current);

            return statements;
        }

        /// <summary>
        /// Chunks that are empty or hold only whitespace after trimming are not added.
        /// </summary>
        private static void AddStatement(List<String> statements, List<String> current)
        {
            var currentString = String.Join("\n", current).Trim();

            if (currentString.Length > 0)
            {
                statements.Add(currentString);
            }
        }

        /// <summary>
        /// Reads the year from the database server's clock, whereas GetCurrentDate uses the local
        /// machine clock.
        /// </summary>
        public int GetSQLYear()
        {
            return Convert.ToInt32(ExecuteScalar("SELECT EXTRACT(YEAR FROM SYSDATE) FROM DUAL"));
        }

        public DateTime GetCurrentDate()
        {
            return DateTime.Now;
        }

        public DateTime GetCurrentDateWithoutTime()
        {
            var now = GetCurrentDate();
            // Drops the time of day, and the result has DateTimeKind.Unspecified.
            return new DateTime(now.Year, now.Month, now.Day);
        }

        /// <summary>
        /// Keywords are matched as whole words in any case, so "SELECT created_at FROM updates"
        /// passes, while a literal such as 'go' is rejected. The second test rejects any input that
        /// does not begin with "select" followed by whitespace, including input with leading
        /// spaces.
        /// </summary>
        public static bool IsValidSelectStatement(string input)
        {
            var inputToReview = input;

            var forbiddenExpressions = new[]
            {
                "insert","delete","update",
                "create","go","drop","declare",
                "exec","set","cursor","begin","execute",
                "sysadmin","truncate tables","truncate table",
                "truncate","sa_role","backup","show"
            };

            return !forbiddenExpressions.Any(keyword => Regex.IsMatch(inputToReview, @"\b" + keyword + @"\b", RegexOptions.IgnoreCase))
                   && !Regex.IsMatch(inputToReview, @"^(?!select\s+)", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns null for null input.
        /// </summary>
        public static String EscapeString(String stringToEscape)
        {
            return stringToEscape?.Replace(@"'", @"''");
        }

        /// <summary>
        /// A leading "@" or ":" is stripped from the name. Boolean is bound as Int16 without
        /// converting the value, Binary as Blob, and every other DbType is passed through
        /// unchanged.
        /// </summary>
        public IDbDataParameter CreateParameter(string name, object value, DbType type)
        {
            var p = new OracleParameter
            {
                ParameterName = name?.TrimStart('@', ':')
            };

            p.Value = (value == null) ? DBNull.Value : value;

            switch (type)
            {
                case DbType.Binary:
                    p.OracleDbType = OracleDbType.Blob;
                    break;
                case DbType.Boolean:
                    p.OracleDbType = OracleDbType.Int16;
                    break;
                default:
                    p.DbType = type;
                    break;
            }

            return p;
        }

        /// <summary>
        /// Disposes the connection in finally, which has the same effect as a using block.
        /// </summary>
        public int ExecuteCommandCommandWithAffectedRows(string command, int connectionTimeout = 15, params IDataParameter[] parameters)
        {
            var connection = _openConnection();
            try
            {
                using (var cmd = _createCommand(connection, command, connectionTimeout))
                {
                    _loadParameters(cmd, parameters);

                    return cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// The values bind positionally as :v0, :v1 and so on, with null becoming DBNull. For
        /// example, ("SELECT * FROM T WHERE A=:v0 AND B=:v1", 15, 5, "x") binds 5 and "x".
        /// </summary>
        public DataTable GetDataTable(string command, int connectionTimeout = 15, params object[] parameters)
        {
            using (var connection = _openConnection())
            using (var cmd = _createCommand(connection, command, connectionTimeout))
            {
                if (parameters != null)
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        cmd.Parameters.Add(new OracleParameter(String.Format(":v{0}", i), parameters[i] ?? DBNull.Value));
                    }
                }

                var dataTable = new DataTable();

                using (var adapter = new OracleDataAdapter(cmd))
                {
                    adapter.Fill(dataTable);
                }

                return dataTable;
            }
        }

        /// <summary>
        /// Oracle accepts SET TRANSACTION READ ONLY only as the first statement of a transaction,
        /// so it runs right after BeginTransaction and before the query.
        /// </summary>
        public DataTable GetDataTableReadOnly(string command, int connectionTimeout = 15)
        {
            using (var connection = _openConnection())
            using (OracleTransaction trans = connection.BeginTransaction())
            {
                using (OracleCommand cmd = _createCommand(connection, "SET TRANSACTION READ ONLY", connectionTimeout))
                {
                    var ret = cmd.ExecuteNonQuery();
                }

                DataTable dt = new DataTable();

                OracleCommand odc = _createCommand(connection, command, connectionTimeout);

                try
                {
                    using (OracleDataAdapter oda = new OracleDataAdapter(odc))
                    {
                        var ret = oda.Fill(dt);
                    }
                }
                finally
                {
                    if (odc != null)
                    {
                        odc.Dispose();
                    }
                }

                // Nothing was written, so the rollback only ends the read-only transaction. If
                // Fill throws, disposing the transaction ends it instead.
                trans.Rollback();

                return dt;
            }
        }

        /// <summary>
        /// Unlike GetDataTable, the parameters go through _loadParameters, so only IDataParameter
        /// objects bind and plain values are ignored.
        /// </summary>
        public Object ExecuteScalar(String command, Int32 connectionTimeout = 15, params Object[] parameters)
        {
            using (var connection = _openConnection())
            using (var cmd = _createCommand(connection, command, connectionTimeout))
            {
                _loadParameters(cmd, parameters);

                var result = cmd.ExecuteScalar();

                return result != DBNull.Value ? result : null;
            }
        }

        /// <summary>
        /// On any exception this logs the command text and returns null, which callers cannot tell
        /// apart from a NULL or empty result.
        /// </summary>
        public Object ExecuteScalarWithLogging(String command, Int32 connectionTimeout = 15, params Object[] parameters)
        {
            try
            {
                return ExecuteScalar(command, connectionTimeout, parameters);
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error(ex, "No se pudo solicitar el escalar del query: " + command);
            }

            return null;
        }
    }
}
