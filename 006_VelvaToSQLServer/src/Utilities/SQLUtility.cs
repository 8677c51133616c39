/*
 * Provides the SQL Server provider's data-access helpers. Every query or command method opens its
 * own SqlConnection from the connection string of the SmartApp behind ISmartApp, runs one piece of
 * work and disposes the connection, so no connection or transaction is shared between calls.
 * Schema helpers build on ExecuteCommand: AddColumnIfNotExists turns escaped names into a guarded
 * ALTER TABLE, and CreateUXSDTables runs a fixed series of guarded CREATE TABLE batches in
 * foreign-key order. Parameters arrive as IDbDataParameter arrays (for example from
 * CreateParameter), as positional values bound to @p0, @p1 and so on, or as SqlParameter objects
 * passed as plain objects. Scalar methods turn DBNull into null.
 */
using NLog;
using VelvaTo.Core.Errors;
using VelvaTo.Core.ExceptionHandler;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace VelvaTo.SQLServer.Utilities
{
    public class SQLUtility : IDTO
    {

        /// <summary>
        /// The connection string is read through this field on every access. If the instance is not
        /// a SmartApp, the cast yields null, IsAvailable becomes false, and the execute methods
        /// that check it throw InvalidOperationException.
        /// </summary>
        private ISmartApp _smartApp;
        public SQLUtility(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Lists tables whose name starts with "ux" (case-insensitively, via LOWER) and whose
        /// primary key has a column named "id" (any casing) at ordinal position 1. Results are
        /// sorted by name.
        /// </summary>
        public const string _queryToSearchUXTables = @"
            SELECT t.TABLE_NAME
            FROM INFORMATION_SCHEMA.TABLES t
            INNER JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                ON t.TABLE_NAME = tc.TABLE_NAME
                AND tc.CONSTRAINT_TYPE = 'PRIMARY KEY'
            INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE kc
                ON tc.CONSTRAINT_NAME = kc.CONSTRAINT_NAME
                AND kc.ORDINAL_POSITION = 1
            WHERE LOWER(t.TABLE_NAME) LIKE 'ux%'
              AND LOWER(kc.COLUMN_NAME) = 'id'
            ORDER BY t.TABLE_NAME;
        ";
        /// <summary>
        /// Lists views whose name starts with "ux" (case-insensitively), sorted by name. No key
        /// check applies here, because views have no primary-key constraint.
        /// </summary>
        public const string _queryToSearchUXViews = "SELECT v.TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS v WHERE lower(v.TABLE_NAME) LIKE 'ux%' ORDER BY v.TABLE_NAME";

        /// <summary>
        /// Collection of UXSD tables tracked by interfaces from sd table
        /// </summary>
        public static Dictionary<string, string> UXSDTables = new Dictionary<string, string>();

        // SQL Server Properties
        private string _connectionString => (_smartApp as SmartApp)?._connectionString;
        /// <summary>
        /// This is true as soon as the SmartApp holds any non-empty connection string. It does not
        /// check that the server can be reached.
        /// </summary>
        public bool IsAvailable => !string.IsNullOrEmpty(_connectionString);

        /// <summary>
        /// Thread-safe execution via connection lifetime
        /// </summary>
        public T Run<T>(Func<IDbConnection, T> work)
        {
            // Both guards run before a connection is created, so a null delegate or a missing
            // configuration never opens a socket.
            if (work is null) throw new ArgumentNullException(nameof(work));
            if (!IsAvailable) throw new InvalidOperationException("SQL no configurado");

            // The connection is disposed when work returns. Anything work hands back, such as a
            // lazily enumerated query, must be fully read inside the delegate, because it can no
            // longer use the connection afterwards.
            using (IDbConnection db = new SqlConnection(_connectionString))
            {
                db.Open();
                return work(db);
            }
        }

        public static SqlConnectionStringBuilder GetPropertiesFromConnectionString(string connectionString)
        {
            // The builder is created before the try block, so it is returned even when parsing
            // fails.
            SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder();
            try
            {
                // The setter parses the whole string and throws on an unknown keyword or bad
                // format. The catch below only logs that error, so callers get a builder back and
                // never an exception.
                cb.ConnectionString = connectionString;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Failed SQL connection String");
            }

            return cb;
        }

        /// <summary>
        /// Produces a Windows-authentication connection string. For example, serverName "srv" and
        /// databaseName "db" give "Data Source=srv;Initial Catalog=db;Integrated Security=True".
        /// </summary>
        public static string GetProviderConnectionString(string serverName, string databaseName, string providerName)
        {
            // server & database
            SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder()
            {
                DataSource = serverName,
                InitialCatalog = databaseName,
                IntegratedSecurity = true
            };
            return cb.ToString();
        }

        /// <summary>
        /// Adds a column to a table if it does not already exist.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="columnName">The name of the column to add.</param>
        /// <param name="columnDefinition">The SQL definition of the column (e.g., "INT NULL").</param>
        public void AddColumnIfNotExists(string tableName, string columnName, string columnDefinition)
        {
            // Each name is escaped in two ways because it appears twice in the SQL. Single quotes
            // are doubled for the string literals in the WHERE clause, so O'Brien becomes
            // 'O''Brien'. Closing brackets are doubled for the bracketed identifiers, so a]b
            // becomes [a]]b].
            string tableLiteral = EscapeString(tableName);
            string columnLiteral = EscapeString(columnName);
            string tableIdentifier = tableName?.Replace("]", "]]");
            string columnIdentifier = columnName?.Replace("]", "]]");

            // The existence check and the ALTER run as one batch on the server, so calling this
            // again for the same column does nothing. columnDefinition is pasted in unchanged, so
            // it must be valid T-SQL such as "BIGINT" or "INT NULL".
            string sql = $@"
                IF NOT EXISTS (
                    SELECT 1
                    FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_NAME = '{tableLiteral}'
                      AND COLUMN_NAME = '{columnLiteral}'
                )
                BEGIN
                    ALTER TABLE [{tableIdentifier}] ADD [{columnIdentifier}] {columnDefinition};
                END";

            // Any SqlException from the batch, such as a missing table, reaches the caller
            // unchanged.
            ExecuteCommand(sql);
        }

        /// <summary>
        /// Executes a SQL command on a new connection to the configured database.
        /// </summary>
        /// <param name="command">The SQL command to execute (e.g., CREATE TABLE, INSERT, etc.).</param>
        /// <param name="connectionTimeout">Command timeout in seconds (default: 15).</param>
        public void ExecuteCommand(string command, int connectionTimeout = 15)
        {
            // Without a connection string this throws before any SQL is sent, and CreateUXSDTables
            // relies on that exception to report failure.
            if (string.IsNullOrEmpty(_connectionString))
            {
                throw new InvalidOperationException("SQL Connection has not been established.");
            }

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(command, conn))
                {
                    // The timeout applies to statement execution, not to opening the connection.
                    // The default of 15 seconds covers short DDL.
                    cmd.CommandTimeout = connectionTimeout;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Parameters are attached only when the array is non-null. The command runs with the
        /// default timeout because no timeout argument exists here.
        /// </summary>
        public object ExecuteCommandScalar(string command, IDbDataParameter[] parameters = null)
        {
            if (string.IsNullOrEmpty(_connectionString))
            {
                throw new InvalidOperationException("SQL Connection has not been established.");
            }

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(command, conn))
                {
                    if (parameters != null)
                    {
                        foreach (var parameter in parameters)
                            cmd.Parameters.Add(parameter);
                    }
                    
                    object result = cmd.ExecuteScalar();
                    // Returns null both when the query yields no rows and when the first column of
                    // the first row is SQL NULL, so callers cannot tell these two cases apart.
                    return result == DBNull.Value ? null : result;
                }
            }
        }

        /// <summary>
        /// Creates all UXSD tables with UX-specific capabilities that include caching, session management.
        /// These tables provide enhanced security, auditing, and support for generic catalog browsing.
        /// </summary>
        /// <returns>True if all tables were created successfully; otherwise, false.</returns>
        public bool CreateUXSDTables()
        {
            // This starts as true and is set to false only in the catch, so it reports whether
            // every step ran without throwing.
            bool result = true;

            // The batches run in dependency order: the three lookup tables first, then devices,
            // then sessions, then events, tokens and activities, so that every FOREIGN KEY target
            // already exists. Each batch is wrapped in IF OBJECT_ID(..., 'U') IS NULL, so reruns
            // skip tables that already exist. Indexes are created only together with a new table.
            // No transaction spans the calls, so a failure leaves earlier tables in place and
            // skips the rest.
            try
            {
                // 1. Tipos de Dispositivos
                ExecuteCommand(@"
                    IF OBJECT_ID('UXSDDeviceTypes', 'U') IS NULL
                    BEGIN
                        CREATE TABLE UXSDDeviceTypes (
                            dt_id INT IDENTITY(1,1) PRIMARY KEY,
                            dt_type NVARCHAR(50) NOT NULL UNIQUE,
                            dt_desc NVARCHAR(150),
                            dt_status BIT DEFAULT 1
                        )
                    END");

                // 2. Estados de Sesiones
                ExecuteCommand(@"
                    IF OBJECT_ID('UXSDSessionStatuses', 'U') IS NULL
                    BEGIN
                        CREATE TABLE UXSDSessionStatuses (
                            ss_id INT IDENTITY(1,1) PRIMARY KEY,
                            ss_code NVARCHAR(20) NOT NULL UNIQUE,
                            ss_desc NVARCHAR(100),
                            ss_status BIT DEFAULT 1
                        )
                    END");

                // 3. Tipos de Actividad
                ExecuteCommand(@"
                    IF OBJECT_ID('UXSDActivityTypes', 'U') IS NULL
                    BEGIN
                        CREATE TABLE UXSDActivityTypes (
                            at_id INT IDENTITY(1,1) PRIMARY KEY,
                            at_code NVARCHAR(50) NOT NULL UNIQUE,
                            at_desc NVARCHAR(150),
                            at_status BIT DEFAULT 1
                        )
                    END");

                // 4. Dispositivos (FK dt_id)
                ExecuteCommand(@"
                    IF OBJECT_ID('UXSDDevices', 'U') IS NULL
                    BEGIN
                        CREATE TABLE UXSDDevices (
                            dv_id INT IDENTITY(1,1) PRIMARY KEY,
                            dt_id INT NOT NULL,
                            dv_name NVARCHAR(100) NOT NULL,
                            dv_macaddress NVARCHAR(50) NULL,
                            dv_localip NVARCHAR(50),
                            dv_os NVARCHAR(50),
                            dv_osversion NVARCHAR(50),
                            dv_registeredby NVARCHAR(50),
                            dv_registeredat DATETIME,
                            FOREIGN KEY (dt_id) REFERENCES UXSDDeviceTypes(dt_id)
                        )
                    END");

                // 5. Sesiones (FK dv_id, ss_id)
                ExecuteCommand(@"
                    IF OBJECT_ID('UXSDSessions', 'U') IS NULL
                    BEGIN
                        CREATE TABLE UXSDSessions (
                            ses_id INT IDENTITY(1,1) PRIMARY KEY,
                            dv_id INT NOT NULL,
                            user_id INT NOT NULL,
                            ss_id INT NOT NULL,
                            ses_startedat DATETIME,
                            ses_expiresat DATETIME,
                            ses_ipaddress NVARCHAR(50),
                            FOREIGN KEY (dv_id) REFERENCES UXSDDevices(dv_id),
                            FOREIGN KEY (ss_id) REFERENCES UXSDSessionStatuses(ss_id)
                        )
                        CREATE INDEX IX_UXSDSessions_User ON UXSDSessions(user_id);
                        CREATE INDEX IX_UXSDSessions_Device ON UXSDSessions(dv_id);
                    END");

                // 6. Eventos de Sesión (FK ses_id)
                ExecuteCommand(@"
                    IF OBJECT_ID('UXSDSessionEvents', 'U') IS NULL
                    BEGIN
                        CREATE TABLE UXSDSessionEvents (
                            se_id INT IDENTITY(1,1) PRIMARY KEY,
                            ses_id INT NOT NULL,
                            se_event NVARCHAR(50),
                            se_timestamp DATETIME,
                            se_extra NVARCHAR(MAX),
                            FOREIGN KEY (ses_id) REFERENCES UXSDSessions(ses_id)
                        )
                        CREATE INDEX IX_UXSDSessionEvents_Session ON UXSDSessionEvents(ses_id);
                    END");

                // 7. Tokens de Acceso (FK ses_id)
                ExecuteCommand(@"
                    IF OBJECT_ID('UXSDTokens', 'U') IS NULL
                    BEGIN
                        CREATE TABLE UXSDTokens (
                            tk_id INT IDENTITY(1,1) PRIMARY KEY,
                            ses_id INT,
                            tk_type NVARCHAR(20),
                            tk_value NVARCHAR(500),
                            tk_createdat DATETIME,
                            tk_expiresat DATETIME,
                            tk_revoked BIT DEFAULT 0,
                            FOREIGN KEY (ses_id) REFERENCES UXSDSessions(ses_id)
                        )
                        CREATE INDEX IX_UXSDTokens_Value ON UXSDTokens(tk_value);
                        CREATE INDEX IX_UXSDTokens_Session ON UXSDTokens(ses_id);
                    END");

                // 8. Actividades (FK at_id, dv_id)
                ExecuteCommand(@"
                    IF OBJECT_ID('UXSDActivities', 'U') IS NULL
                    BEGIN
                        CREATE TABLE UXSDActivities (
                            act_id INT IDENTITY(1,1) PRIMARY KEY,
                            at_id INT NOT NULL,
                            user_id INT NOT NULL,
                            dv_id INT,
                            act_desc NVARCHAR(255),
                            act_timestamp DATETIME,
                            act_ipaddress NVARCHAR(50),
                            FOREIGN KEY (at_id) REFERENCES UXSDActivityTypes(at_id),
                            FOREIGN KEY (dv_id) REFERENCES UXSDDevices(dv_id)
                        )
                        CREATE INDEX IX_UXSDActivities_User ON UXSDActivities(user_id);
                        CREATE INDEX IX_UXSDActivities_Timestamp ON UXSDActivities(act_timestamp);
                    END");

                // 9. Catálogos genéricos UXSD (con caché y gestión de concurrencia)
                AddColumnIfNotExists("dobanks", "sd_hashrow", "BIGINT");
                // Both dobanks columns go through AddColumnIfNotExists, so repeated runs add
                // nothing. If dobanks itself does not exist, the ALTER fails and the method
                // returns false.
                AddColumnIfNotExists("dobanks", "sd_cachedUntil", "DATETIME");

            }
            catch (Exception ex)
            {
                // Every failure, whether a connection, DDL or permission error, is logged here and
                // converted to a false return instead of being rethrown.
                _smartApp.Logger.Error(ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gets the year of the SQL Server database.
        /// </summary>
        /// <returns></returns>

        public int GetSQLYear()
        {
            // This returns a fixed value without querying the server.
            return 2024;
        }

        public DateTime GetCurrentDate()
        {
            // This reads the local machine clock in local time, not the SQL Server clock.
            return DateTime.Now;
        }

        public DateTime GetCurrentDateWithoutTime()
        {
            DateTime nowDate = GetCurrentDate();
            // Rebuilding the value from year, month and day drops the time part, so a reading of
            // 14:35 becomes midnight of the same day. The resulting Kind is Unspecified.
            return new DateTime(nowDate.Year, nowDate.Month, nowDate.Day);
        }

        /// <summary>
        /// Protects against executing non-read-only statements via user-provided input
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool IsValidSelectStatement(string input)
        {
            // This only delegates to the shared validator in VelvaTo.Core, so the rules for what
            // counts as read-only live there.
            return VelvaTo.Core.Utilities.ReadOnlySqlValidator.IsReadOnlyStatement(input);
        }

        public static string EscapeString(string stringToEscape)
        {
            // This doubles single quotes for use inside a T-SQL string literal and returns null
            // for null input. It leaves brackets and every other character unchanged.
            return stringToEscape?.Replace("'", "''");
        }

        public IDbDataParameter CreateParameter(string name, object value, DbType type)
        {
            // A null value is stored as DBNull.Value, so the parameter sends SQL NULL. DbType is
            // assigned after Value, so the explicit type replaces the one SqlParameter would infer
            // from the value.
            SqlParameter param = new SqlParameter
            {
                ParameterName = name,
                Value = value ?? DBNull.Value,
                DbType = type
            };

            return param;
        }

        /// <summary>
        /// Executes a non-query SQL command and returns the number of affected rows.
        /// This method opens a new <see cref="SqlConnection"/> for the command.
        /// </summary>
        /// <param name="command">The SQL command to execute.</param>
        /// <param name="connectionTimeout">Command timeout in seconds (default: 15).</param>
        /// <param name="parameters">
        /// Optional array of parameters to attach to the command.
        /// </param>
        /// <returns>
        /// The number of rows affected, as reported by <see cref="SqlCommand.ExecuteNonQuery()"/>.
        /// </returns>
        /// <exception cref="System.Data.SqlClient.SqlException">
        /// Thrown when the SQL command fails to execute.
        /// </exception>
        public int ExecuteCommandCommandWithAffectedRows(string command, int connectionTimeout = 15, params IDataParameter[] parameters)
        {
            // Unlike ExecuteCommand, this does not check the connection string first. An empty one
            // surfaces as an exception from SqlConnection when Open is called.
            using (var connection = new SqlConnection(_connectionString))
            {
                using (var sqlCommand = new SqlCommand(command, connection))
                {
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.CommandTimeout = connectionTimeout;
                    if (parameters != null && parameters.Length > 0)
                    {
                        foreach (var item in parameters)
                        {
                            sqlCommand.Parameters.Add(item);
                        }
                    }
                    // The connection is opened only after all parameters are attached, so a bad
                    // parameter fails before any network work.
                    connection.Open();
                    // Returns the affected-row count reported by the server. That count is -1 for
                    // statements that report none, for example when SET NOCOUNT ON is in effect.
                    return sqlCommand.ExecuteNonQuery();
                }
            }

        }

        public DataTable GetDataTable(string command, int connectionTimeout = 15, params object[] parameters)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                using (var sqlCommand = new SqlCommand(command, connection))
                {
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.CommandTimeout = connectionTimeout;
                    if (parameters != null && parameters.Length > 0)
                    {
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            // AddWithValue infers each SQL type from the runtime type of the
                            // value, so a null value, sent as DBNull, carries no specific type.
                            sqlCommand.Parameters.AddWithValue("@p" + i, parameters[i] ?? DBNull.Value);
                        }
                    }
                    DataTable dt = new DataTable();

                    using (var sqlAdapter = new SqlDataAdapter(sqlCommand))
                    {
                        // Fill opens the closed connection itself and closes it again when done,
                        // which is why this method never calls Open.
                        sqlAdapter.Fill(dt);
                    }

                    return dt;
                }
            }
        }

        /// <summary>
        /// This takes no parameters, so any values must already be embedded in the command text.
        /// </summary>
        public DataTable GetDataTableReadOnly(string command, int connectionTimeout = 15)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                // The statement runs inside a transaction that is always rolled back. Any changes
                // it makes are undone once the rows have been copied into the DataTable.
                using (var transaction = connection.BeginTransaction())
                {
                    using (var sqlCommand = new SqlCommand(command, connection, transaction))
                    {
                        sqlCommand.CommandTimeout = connectionTimeout;

                        DataTable dt = new DataTable();

                        using (var sqlAdapter = new SqlDataAdapter(sqlCommand))
                        {
                            sqlAdapter.Fill(dt);
                        }
                        // Transaction.Connection becomes null once the transaction has completed
                        // or the server has ended it. Checking first turns that case into a clear
                        // error instead of a failure inside Rollback.
                        if (transaction.Connection == null)
                        {
                            throw new InvalidOperationException(
                                "Transaction connection was lost before rollback.");
                        }

                        // Rollback happens only after Fill succeeds. If Fill throws, disposing the
                        // uncommitted transaction rolls it back instead.
                        transaction.Rollback();
                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetDataTable, the parameters here are added as objects, so each one must already
        /// be a SqlParameter. SqlParameterCollection.Add(object) rejects other types. Like
        /// ExecuteCommandScalar, this maps DBNull to null.
        /// </summary>
        public object ExecuteScalar(string command, int connectionTimeout = 15, params object[] parameters)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                using (var sqlCommand = new SqlCommand(command, connection))
                {
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.CommandTimeout = connectionTimeout;
                    if (parameters != null && parameters.Length > 0)
                    {
                        foreach (object item in parameters)
                        {
                            sqlCommand.Parameters.Add(item);
                        }
                    }
                    connection.Open();
                    object result = sqlCommand.ExecuteScalar();
                    return result == DBNull.Value ? null : result;
                }
            }

        }

        /// <summary>
        /// Any exception from ExecuteScalar is logged together with the command text and swallowed.
        /// A null result can therefore mean a failure, no row, or an SQL NULL.
        /// </summary>
        public object ExecuteScalarWithLogging(string command, int connectionTimeout = 15, params object[] parameters)
        {
            try
            {
                return ExecuteScalar(command, connectionTimeout, parameters);
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error(ex, "SQL Command: " + command);
            }
            return null;
        }
    }
}
