// Stand-in for ODP.NET's OracleParameter, OracleParameterCollection and OracleDbType; the values are bound to
// SQLite parameters of the same name when the command runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Only five of ODP.NET's OracleDbType members exist here, and the OracleDbType setter maps
    /// every member it does not test for, which here is only TimeStamp, to DbType.DateTime.
    /// </summary>
    public enum OracleDbType
    {
        Blob,
        Clob,
        Int16,
        Int64,
        TimeStamp
    }

    public sealed class OracleParameter : DbParameter
    {
        private OracleDbType _oracleDbType;
        private DbType? _dbType;

        public OracleParameter()
        {
        }

        public OracleParameter(string parameterName, object obj)
        {
            ParameterName = parameterName;
            Value = obj;
        }

        public OracleParameter(string parameterName, OracleDbType oraType, ParameterDirection direction)
        {
            ParameterName = parameterName;
            OracleDbType = oraType;
            Direction = direction;
        }

        public OracleDbType OracleDbType
        {
            get => _oracleDbType;
            set
            {
                _oracleDbType = value;
                _dbType = value == OracleDbType.Blob ? DbType.Binary
                    : value == OracleDbType.Clob ? DbType.String
                    : value == OracleDbType.Int16 ? DbType.Int16
                    : value == OracleDbType.Int64 ? DbType.Int64
                    : DbType.DateTime;
            }
        }

        /// <summary>Null until a type is set; the value's own type is used then.</summary>
        internal DbType? BoundType => _dbType;

        public override DbType DbType
        {
            get => _dbType ?? DbType.String;
            // Setting DbType here leaves OracleDbType unchanged, whereas ODP.NET keeps the two in
            // step.
            set => _dbType = value;
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            _dbType = null;
        }

        /// <summary>The name without Oracle's leading colon.</summary>
        internal string BareName => (ParameterName ?? string.Empty).TrimStart(':');
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> _items = new List<OracleParameter>();

        public override int Count => _items.Count;
        public override object SyncRoot => ((ICollection)_items).SyncRoot;

        public override int Add(object value)
        {
            _items.Add((OracleParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values)
            {
                Add(value);
            }
        }

        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as OracleParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as OracleParameter);

        public override int IndexOf(string parameterName)
        {
            var name = parameterName.TrimStart(':');
            return _items.FindIndex(p => string.Equals(p.BareName, name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) => _items.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => _items.Remove(value as OracleParameter);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = (OracleParameter)value;
    }
}
