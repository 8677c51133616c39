/*
 * Implements IDTO over a case-insensitive dictionary of DataTables and records each statement in
 * Commands before answering it. GetDataTable answers the sys.tables and sys.views name queries,
 * the bracketed SELECT TOP 0 schema probe, and SELECT * with an optional where.
 * ExecuteCommandCommandWithAffectedRows takes the WHERE text of a DELETE or UPDATE and matches
 * rows through DataTable.Select. The other IDTO members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using VelvaTo.Core.Interfaces;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VelvaTo.SQLServer.Tests
{
    /// <summary>
    /// Test double of the app's data access: answers the schema queries and the generated
    /// SELECT / DELETE / UPDATE statements from in-memory tables, and records every statement.
    /// </summary>
    internal sealed class TableDto : IDTO
    {
        /// <summary>
        /// Holds every statement in arrival order, including ones that then throw; tests compare
        /// both the count and the exact text.
        /// </summary>
        public readonly List<string> Commands = new List<string>();
        /// <summary>
        /// Keys compare case-insensitively, so uxitems and UXItems find the same table.
        /// </summary>
        public readonly Dictionary<string, DataTable> Tables = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);

        public bool IsAvailable => true;

        public static DataTable ItemsTable()
        {
            var table = new DataTable("UXItems");
            table.Columns.Add("ID", typeof(long));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1L, "first");
            table.Rows.Add(2L, "second");
            return table;
        }

        public DataTable GetDataTable(string command, int connectionTimeout = 15, params object[] parameters)
        {
            Commands.Add(command);
            if (command == "SELECT name FROM sys.tables" || command == "SELECT name FROM sys.views")
            {
                var names = new DataTable();
                names.Columns.Add("name", typeof(string));
                // Only the tables query gets rows, one per dictionary key; the views query returns
                // the empty name column.
                if (command.EndsWith("tables")) foreach (var name in Tables.Keys) names.Rows.Add(name);
                return names;
            }
            // Doubled ]] in the bracketed name becomes ] again, so [odd]]name] finds odd]name;
            // Clone copies the columns without rows, as TOP 0 does.
            var top0 = Regex.Match(command, @"^SELECT TOP 0 \* FROM \[(.*)\]$");
            if (top0.Success) return Tables[top0.Groups[1].Value.Replace("]]", "]")].Clone();
            // The where text becomes a DataTable.Select filter, and with no where it is empty and
            // Select returns every row; for example, SELECT * FROM UXItems where ID = 2 returns
            // only the second row.
            var select = Regex.Match(command, @"^SELECT \* FROM (\S+)(?: where (.*))?$", RegexOptions.IgnoreCase);
            if (!select.Success) throw new InvalidOperationException("Unexpected statement: " + command);
            var table = Tables[select.Groups[1].Value];
            var result = table.Clone();
            foreach (var row in table.Select(select.Groups[2].Value.Trim())) result.ImportRow(row);
            return result;
        }

        public int ExecuteCommandCommandWithAffectedRows(string command, int connectionTimeout = 15, params IDataParameter[] parameters)
        {
            Commands.Add(command);
            // The table name is the word after the verb, and the WHERE text without a trailing
            // semicolon selects the rows; DELETE removes them while UPDATE only counts them. For
            // example, UPDATE UXItems SET Name = 'renamed' WHERE ID = 1; matches one row and
            // returns 1.
            var match = Regex.Match(command, @"^(DELETE FROM|UPDATE) (\S+) .*WHERE (.*?);?$");
            var table = Tables[match.Groups[2].Value];
            var rows = table.Select(match.Groups[3].Value);
            if (match.Groups[1].Value == "DELETE FROM") foreach (var row in rows) table.Rows.Remove(row);
            return rows.Length;
        }

        /// <summary>
        /// These members throw NotSupportedException, so any test that reaches them fails.
        /// </summary>
        public T Run<T>(Func<IDbConnection, T> work) => throw new NotSupportedException();
        public IDbDataParameter CreateParameter(string name, object value, DbType type) => throw new NotSupportedException();
        public object ExecuteScalar(string command, int connectionTimeout = 15, params object[] parameters) => throw new NotSupportedException();
    }
}
