/*
 * Carries one named, typed value for RunSqlCommand, which copies Key, DbType and Value onto a
 * parameter of its SqlCommand.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelvaTo.SQLServer.Repositories
{
    public class SQLParameter
    {
        private string _key;
        private object _value;
        private System.Data.SqlDbType _dbType;

        public string Key { get => _key; set => _key = value; }
        public object Value { get => _value; set => _value = value; }
        public System.Data.SqlDbType DbType { get => _dbType; set => _dbType = value; }
    }
}
