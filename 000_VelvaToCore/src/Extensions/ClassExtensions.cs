/*
 * Turns objects into SQL INSERT and UPDATE text by reflecting over their public properties, and
 * turns DataTable rows back into objects the same way. It also supplies month-bound helpers for
 * DateTime. WritableValues picks the columns and ToSqlLiteral renders each value, so both builders
 * share one column order and one literal format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using VelvaTo.Core.Utilities;

namespace VelvaTo.Core.Extensions
{
    /// <summary>
    /// SQL text for the UX table controllers. Values are written as escaped literals; only the
    /// columns the request body names are written (see UxWriteColumns).
    /// </summary>
    public static class ClassExtensions
    {
        public static string BuildSelectStatement<T>(this string tableName) => "SELECT * FROM " + tableName;

        /// <summary>
        /// Ends without a semicolon, unlike the insert and update builders; e.g. ("Items", "ID",
        /// 42) gives DELETE FROM Items WHERE ID = 42.
        /// </summary>
        public static string BuildDeleteStatement(this string tableName, string keyColumn, long id) =>
            $"DELETE FROM {tableName} WHERE {keyColumn} = {id.ToString(CultureInfo.InvariantCulture)}";

        public static string BuildInsertStatement(this object entity, string tableName, List<string> skipColumns = null)
        {
            // Materialised once so names and values are joined in the same order; e.g.
            // Name="O'Neil", Qty=3 gives (Name, Qty) VALUES ('O''Neil', 3). When no column is
            // left, both lists are empty.
            var columns = WritableValues(entity, skipColumns).ToList();
            return $"INSERT INTO {tableName} ({string.Join(", ", columns.Select(c => c.Key))}) " +
                   $"VALUES ({string.Join(", ", columns.Select(c => c.Value))});";
        }

        public static string BuildUpdateStatement(this object entity, string tableName, string keyColumn, object keyValue, List<string> skipColumns = null)
        {
            var assignments = WritableValues(entity, skipColumns).Select(c => c.Key + " = " + c.Value);
            // The key value is rendered like any column, so a string key is quoted and a number is
            // not.
            return $"UPDATE {tableName} SET {string.Join(", ", assignments)} WHERE {keyColumn} = {ToSqlLiteral(keyValue)};";
        }

        public static List<T> ToObjectList<T>(this DataTable table) where T : new()
        {
            var properties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanWrite).ToList();
            var list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (var property in properties)
                {
                    // Columns are matched to properties by name, ignoring case. A property with no
                    // matching column, or with a DBNull cell, keeps the value new T() gave it.
                    var column = table.Columns.Cast<DataColumn>()
                        .FirstOrDefault(c => string.Equals(c.ColumnName, property.Name, StringComparison.OrdinalIgnoreCase));
                    if (column == null || row.IsNull(column))
                        continue;
                    // Nullable targets are unwrapped first, so an int column fills an int?
                    // property directly. Enums are rebuilt from their stored number, Guids are
                    // parsed from text, and anything else is converted with the invariant culture;
                    // a failing conversion throws and stops the whole list.
                    var target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    var value = row[column];
                    property.SetValue(item, target.IsInstanceOfType(value) ? value
                        : target.IsEnum ? Enum.ToObject(target, value)
                        : target == typeof(Guid) ? Guid.Parse(value.ToString())
                        : Convert.ChangeType(value, target, CultureInfo.InvariantCulture));
                }
                list.Add(item);
            }
            return list;
        }

        public static DateTime ToStartMonth(this DateTime date) => new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);

        /// <summary>
        /// The last tick of the month, keeping Kind; any day in a leap-year February gives the 29th
        /// at 23:59:59.9999999.
        /// </summary>
        public static DateTime ToEndMonth(this DateTime date) => date.ToStartMonth().AddMonths(1).AddTicks(-1);

        /// <summary>
        /// Keeps readable, non-indexer properties that are not in skipColumns (ignoring case) and
        /// that UxWriteColumns.Includes accepts, in GetProperties order.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> WritableValues(object entity, List<string> skipColumns)
        {
            return entity.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Where(p => skipColumns == null || !skipColumns.Any(s => string.Equals(s, p.Name, StringComparison.OrdinalIgnoreCase)))
                .Where(p => UxWriteColumns.Includes(p.Name))
                .Select(p => new KeyValuePair<string, string>(p.Name, ToSqlLiteral(p.GetValue(entity))));
        }

        /// <summary>
        /// Numbers and DateTimeOffset are formatted invariantly, so 1.5 never becomes 1,5. DateTime
        /// drops its zone but keeps milliseconds. Every other type, Guid and char included, is
        /// quoted with inner single quotes doubled.
        /// </summary>
        private static string ToSqlLiteral(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case bool b:
                    return b ? "1" : "0";
                case DateTime d:
                    return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                case DateTimeOffset o:
                    return "'" + o.ToString("yyyy-MM-dd HH:mm:ss.fffzzz", CultureInfo.InvariantCulture) + "'";
                case Enum e:
                    return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _:
                case long _: case ulong _: case float _: case double _: case decimal _:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                default:
                    return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
            }
        }
    }
}
