// Stand-in for ODP.NET's OracleCommand and OracleDataAdapter: the command text runs on the connection's SQLite
// file, with the Oracle client's own parts done here: :name binds (by name or by position), anonymous
// BEGIN ... END; blocks (NULL; and EXECUTE IMMEDIATE '...'; inside), RETURNING ... INTO :out,
// SET TRANSACTION READ ONLY and ALTER SESSION (one schema per file, so it has no effect).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : DbCommand
    {
        private static readonly Regex Block = new Regex(@"^\s*BEGIN\s+(.*)\bEND\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Immediate = new Regex(@"^EXECUTE\s+IMMEDIATE\s+'((?:[^']|'')*)'$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex AlterSession = new Regex(@"^\s*ALTER\s+SESSION\s+SET\s", RegexOptions.IgnoreCase);
        private static readonly Regex ReadOnlyTransaction = new Regex(@"^\s*SET\s+TRANSACTION\s+READ\s+ONLY\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex ReturningInto = new Regex(@"\bRETURNING\s+(.+?)\s+INTO\s+(:\w+(?:\s*,\s*:\w+)*)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // Literals, quoted names and comments are skipped; group 1 is a bind name.
        private static readonly Regex Token = new Regex(@"'(?:[^']|'')*'|""[^""]*""|--[^\n]*|/\*.*?\*/|:([A-Za-z_][A-Za-z0-9_$#]*)", RegexOptions.Singleline);

        private readonly OracleParameterCollection _parameters = new OracleParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        /// <summary>
        /// CommandType is stored but never read, so the text always runs as SQL; a StoredProcedure
        /// command is not turned into a procedure call as ODP.NET does.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public bool BindByName { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleParameterCollection Parameters => _parameters;

        protected override DbConnection DbConnection
        {
            get => Connection;
            set => Connection = (OracleConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _parameters;

        // ODP.NET runs every command in the connection's transaction, whatever is set here.
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel does nothing in this stub, while ODP.NET tries to stop the running statement.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new OracleParameter();
        }

        public override int ExecuteNonQuery()
        {
            var block = Block.Match(CommandText ?? string.Empty);
            if (!block.Success)
            {
                return NonQuery(CommandText);
            }

            // Only plain statements, NULL; and EXECUTE IMMEDIATE with a quoted literal are handled
            // here; other PL/SQL, such as declarations, loops or nested blocks, is passed to
            // SQLite as text, where Oracle would run it.
            foreach (var statement in Statements(block.Groups[1].Value))
            {
                var immediate = Immediate.Match(statement);
                var sql = immediate.Success ? immediate.Groups[1].Value.Replace("''", "'") : statement;
                if (!sql.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                {
                    NonQuery(sql);
                }
            }
            return -1;
        }

        public override object ExecuteScalar()
        {
            return Run(CommandText, command => command.ExecuteScalar(), true);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run(CommandText, command => command.ExecuteReader(behavior), false);
        }

        private int NonQuery(string sql)
        {
            // ALTER SESSION settings such as the current schema have no effect here, though Oracle
            // applies them to the session.
            if (AlterSession.IsMatch(sql))
            {
                return 0;
            }
            // Without a transaction from BeginTransaction this does nothing, whereas Oracle's SET
            // TRANSACTION begins the read-only transaction itself.
            if (ReadOnlyTransaction.IsMatch(sql))
            {
                Connection.Transaction?.SetReadOnly();
                return 0;
            }

            var returning = ReturningInto.Match(sql);
            if (!returning.Success)
            {
                return Run(sql, command => command.ExecuteNonQuery(), true);
            }

            var outputs = Token.Matches(returning.Groups[2].Value).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            var bound = Bindings(CommandText);
            var text = sql.Substring(0, returning.Index) + "RETURNING " + returning.Groups[1].Value;
            return Run(text, command =>
            {
                var rows = 0;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (rows++ > 0)
                        {
                            continue;
                        }
                        for (var i = 0; i < outputs.Count && i < reader.FieldCount; i++)
                        {
                            if (bound.TryGetValue(outputs[i], out var parameter))
                            {
                                parameter.Value = reader.GetValue(i);
                            }
                        }
                    }
                }
                return rows;
            }, true);
        }

        private T Run<T>(string sql, Func<SQLiteCommand, T> work, bool dispose)
        {
            var command = new SQLiteCommand(sql, Connection.Inner) { CommandTimeout = CommandTimeout };
            var names = new HashSet<string>(Names(sql), StringComparer.OrdinalIgnoreCase);
            foreach (var binding in Bindings(CommandText))
            {
                var parameter = binding.Value;
                // Output and ReturnValue parameters are not sent, and only RETURNING ... INTO
                // writes values back, so out parameters of other statements keep their values,
                // unlike ODP.NET.
                if (names.Contains(binding.Key) && parameter.Direction != ParameterDirection.Output && parameter.Direction != ParameterDirection.ReturnValue)
                {
                    var value = parameter.Value ?? DBNull.Value;
                    command.Parameters.Add(parameter.BoundType.HasValue
                        ? new SQLiteParameter(":" + binding.Key, parameter.BoundType.Value) { Value = value }
                        : new SQLiteParameter(":" + binding.Key, value));
                }
            }

            try
            {
                return work(command);
            }
            catch (SQLiteException e)
            {
                throw new OracleException(e);
            }
            finally
            {
                if (dispose)
                {
                    command.Dispose();
                }
            }
        }

        /// <summary>Bind name to parameter: by the parameter's name, or by its place among the text's binds.</summary>
        private Dictionary<string, OracleParameter> Bindings(string sql)
        {
            var bindings = new Dictionary<string, OracleParameter>(StringComparer.OrdinalIgnoreCase);
            var places = BindByName ? null : Names(sql).ToList();
            for (var i = 0; i < _parameters.Count; i++)
            {
                var parameter = (OracleParameter)_parameters[i];
                var name = BindByName ? parameter.BareName : i < places.Count ? places[i] : null;
                if (name != null && !bindings.ContainsKey(name))
                {
                    bindings[name] = parameter;
                }
            }
            return bindings;
        }

        private static IEnumerable<string> Names(string sql)
        {
            return Token.Matches(sql ?? string.Empty).Cast<Match>().Where(m => m.Groups[1].Success).Select(m => m.Groups[1].Value);
        }

        /// <summary>The statements of a block body, split on semicolons outside quotes.</summary>
        private static IEnumerable<string> Statements(string body)
        {
            var start = 0;
            var quoted = false;
            for (var i = 0; i <= body.Length; i++)
            {
                if (i < body.Length && body[i] == '\'')
                {
                    quoted = !quoted;
                }
                else if (i == body.Length || (body[i] == ';' && !quoted))
                {
                    var statement = body.Substring(start, i - start).Trim();
                    if (statement.Length > 0)
                    {
                        yield return statement;
                    }
                    start = i + 1;
                }
            }
        }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
