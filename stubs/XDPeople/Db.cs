// Stands in for the XD ERP's SDK: the company database handle (the ERP keeps its data in MariaDB/MySQL).
// SQL runs for real through MySqlConnector; each call takes its own pooled connection.
using System;
using System.Data;
using MySqlConnector;

namespace XDPeople.Data
{
    public static class Db
    {
        /// <summary>The open company database; null until the host opens one.</summary>
        public static DbUniversal CurrentDatabase { get; set; }
    }

    public class DbUniversal
    {
        private readonly string _connectionString;

        public DbUniversal(string connectionString)
        {
            // The ERP's own scripts use session variables (SET @x), so they are always allowed.
            _connectionString = new MySqlConnectionStringBuilder(connectionString ?? string.Empty) { AllowUserVariables = true }.ConnectionString;
        }

        public DbUniversal Clone() => new DbUniversal(_connectionString);

        /// <summary>Nothing is held open between calls, so there is nothing to release.</summary>
        public void Close() { }

        /// <summary>A new, closed connection on the company database.</summary>
        public IDbConnection CurrentConnection() => new MySqlConnection(_connectionString);

        public IDbDataParameter CreateParameter(string name, object value) => new MySqlParameter(name, value ?? DBNull.Value);

        public int ExecuteCommand(string sql, params IDbDataParameter[] parameters)
            => Run(sql, parameters, c => c.ExecuteNonQuery());

        public object ExecuteScalarCommand(string sql, params IDbDataParameter[] parameters)
            => Run(sql, parameters, c => c.ExecuteScalar());

        public DataTable GetDataTable(string sql, params IDbDataParameter[] parameters)
            => Run(sql, parameters, c =>
            {
                var table = new DataTable();
                using (var reader = c.ExecuteReader())
                {
                    // Statements that return no rows (an INSERT before a SELECT) are skipped.
                    while (reader.FieldCount == 0 && reader.NextResult()) { }
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i), unique = name;
                        for (int n = 1; table.Columns.Contains(unique); n++) unique = name + n;
                        table.Columns.Add(unique, reader.GetFieldType(i));
                    }
                    var values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
                return table;
            });

        private T Run<T>(string sql, IDbDataParameter[] parameters, Func<MySqlCommand, T> work)
        {
            using (var connection = new MySqlConnection(_connectionString))
            using (var command = new MySqlCommand(sql, connection))
            {
                foreach (var p in parameters ?? new IDbDataParameter[0])
                    command.Parameters.Add(p is MySqlParameter mp ? mp.Clone() : new MySqlParameter(p.ParameterName, p.Value ?? DBNull.Value));
                connection.Open();
                return work(command);
            }
        }
    }
}
