/*
 * Holds one set of SQL Server connection settings, with the ini key names as constants. The five
 * connection keys are the same strings ConfigSQLServer.LoadInfo reads.
 */
using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.SQLServer.Models
{
    /// <summary>
    /// SQL Server connection settings, and the ini key names under which they and the service
    /// settings are kept.
    /// </summary>
    public class ConfigParameters
    {
        public const string COLUMN_DATABASETYPE = "DatabaseType";
        public const string COLUMN_SERVER = "Server";
        public const string COLUMN_DATABASE = "Database";
        public const string COLUMN_USERNAME = "Username";
        public const string COLUMN_PASSWORD = "Password";
        public const string COLUMN_USEWINDOWSAUTH = "UseWindowsAuth";
        public const string COLUMN_MACHINEID = "MachineID";
        public const string COLUMN_SERVICENAME = "ServiceName";
        public const string COLUMN_SERVICEDEPENDENCIES = "ServiceDependencies";
        public const string COLUMN_SELFHOSTAPI = "SelfHostAPI";
        public const string COLUMN_APIPORT = "APIPort";
        public const string COLUMN_APIPROTOCOL = "APIProtocol";
        public const string COLUMN_APIKEY = "X-API-KEYS";
        public const string COLUMN_DEBUG = "Debug";

        /// <summary>
        /// Defaults to SQLServer, so a ConfigParameters built without setting this still counts as
        /// SQL Server.
        /// </summary>
        public DatabaseTypeUniversal DatabaseType { get; set; } = DatabaseTypeUniversal.SQLServer;
        public string Server { get; set; }
        public string Database { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool UseWindowsAuth { get; set; }
        /// <summary>
        /// ConfigSQLServer.GetParameters does not set this, so settings from that panel carry
        /// false.
        /// </summary>
        public bool AutoCreateDatabase { get; set; }
    }
}
