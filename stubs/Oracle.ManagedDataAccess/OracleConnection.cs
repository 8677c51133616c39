// Stand-in for ODP.NET's OracleConnection, OracleConnectionStringBuilder, OracleTransaction and OracleException:
// there is no Oracle server here, so a connection opens the SQLite file named by the connection string's Data Source.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        // Oracle's one-row table, so "SELECT ... FROM DUAL" runs.
        private const string DualView = "CREATE TEMP VIEW IF NOT EXISTS DUAL AS SELECT 'X' AS DUMMY";

        private SQLiteConnection _inner;

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string Database => string.Empty;

        public override string DataSource => new OracleConnectionStringBuilder(ConnectionString).DataSource;

        /// <summary>
        /// This reports SQLite's version string, not an Oracle server version.
        /// </summary>
        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => _inner == null ? ConnectionState.Closed : _inner.State;

        internal OracleTransaction Transaction { get; set; }

        internal SQLiteConnection Inner => _inner ?? throw new InvalidOperationException("Connection must be open for this operation");

        public override void Open()
        {
            // Only Data Source is read, as a file path, and User Id, Password and Connection
            // Timeout have no effect; SQLite also creates a file that does not exist, where
            // ODP.NET would fail to connect.
            var file = new SQLiteConnectionStringBuilder { DataSource = DataSource };
            _inner = new SQLiteConnection(file.ConnectionString);
            try
            {
                _inner.Open();
                using (var command = new SQLiteCommand(DualView, _inner))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e) when (e is SQLiteException || e is ArgumentException)
            {
                Close();
                throw new OracleException(e);
            }
        }

        public override void Close()
        {
            _inner?.Dispose();
            _inner = null;
            Transaction = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new OracleCommand CreateCommand()
        {
            return new OracleCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        public new OracleTransaction BeginTransaction()
        {
            return (OracleTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level asked for is dropped and SQLite's default is used, while ODP.NET
            // honours ReadCommitted and Serializable.
            Transaction = new OracleTransaction(this, Inner.BeginTransaction());
            return Transaction;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }
    }

    public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder()
        {
        }

        public OracleConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get => TryGetValue("Data Source", out var value) ? Convert.ToString(value) : string.Empty;
            set => this["Data Source"] = value;
        }

        public string UserID
        {
            get => TryGetValue("User Id", out var value) ? Convert.ToString(value) : string.Empty;
            set => this["User Id"] = value;
        }

        public string Password
        {
            get => TryGetValue("Password", out var value) ? Convert.ToString(value) : string.Empty;
            set => this["Password"] = value;
        }

        public int ConnectionTimeout
        {
            get => TryGetValue("Connection Timeout", out var value) ? Convert.ToInt32(value) : 15;
            set => this["Connection Timeout"] = value;
        }
    }

    /// <summary>A local transaction; commands of the connection run inside it, as ODP.NET enlists them.</summary>
    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection _connection;
        private readonly SQLiteTransaction _inner;
        private bool _readOnly;

        internal OracleTransaction(OracleConnection connection, SQLiteTransaction inner)
        {
            _connection = connection;
            _inner = inner;
        }

        public override IsolationLevel IsolationLevel => _inner.IsolationLevel;

        protected override DbConnection DbConnection => _connection;

        /// <summary>SET TRANSACTION READ ONLY: the database refuses changes until the transaction ends.</summary>
        internal void SetReadOnly()
        {
            SetQueryOnly(true);
            _readOnly = true;
        }

        public override void Commit()
        {
            _inner.Commit();
            End();
        }

        public override void Rollback()
        {
            _inner.Rollback();
            End();
        }

        private void End()
        {
            if (_readOnly)
            {
                SetQueryOnly(false);
                _readOnly = false;
            }
            _connection.Transaction = null;
        }

        private void SetQueryOnly(bool on)
        {
            using (var command = new SQLiteCommand("PRAGMA query_only = " + (on ? "1" : "0"), _connection.Inner))
            {
                command.ExecuteNonQuery();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _connection.Transaction == this)
            {
                Rollback();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Raised for any error the database reports; the SQLite error is its inner exception.</summary>
    public sealed class OracleException : DbException
    {
        /// <summary>
        /// Unlike ODP.NET's OracleException, this one carries no Oracle error number or error list,
        /// only the SQLite message and the inner exception.
        /// </summary>
        internal OracleException(Exception inner) : base(inner.Message, inner)
        {
        }
    }
}
