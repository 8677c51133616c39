using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.Oracle.Models
{
    /// <summary>
    /// Oracle connection settings: a data source (TNS name or connect descriptor), or host, port and
    /// service name to build one from; the user, password and the schema to switch to.
    /// </summary>
    public class ConfigParameters
    {
        public DatabaseTypeUniversal DatabaseType { get; set; } = DatabaseTypeUniversal.Oracle;
        public string Host { get; set; }
        public int Port { get; set; } = 1521;
        public string OracleServiceName { get; set; }
        public string DataSource { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Schema { get; set; }
    }
}
