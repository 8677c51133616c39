/*
 * Checks the saved configuration without any UI. It reads the provider name from the INI store,
 * builds that provider's parameters from further INI keys and passes them to the matching
 * control's static VerifyCore. A missing, unparsable or unhandled provider gives a NotFound
 * response, which callers treat like a failed verification.
 */
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Utilities;
using VelvaTo.DataProvider.Forms.UserControls;
using VelvaTo.Oracle.Controllers;
using VelvaTo.SQLite.Models;
using System;
using System.Net;

namespace VelvaTo.DataProvider
{
    public static class LocalConfigVerifier
    {
        public static SmartResponse Verify(string appName)
        {
            var iniFileController = IniFileController.GetInstance();
            // Enum.TryParse also accepts numeric strings, so a number that names no member parses
            // successfully and then falls through to the default NotFound case.
            bool sucessDatabaseType = Enum.TryParse(iniFileController.Read("DatabaseType"), out Enums.DatabaseTypeUniversal databaseType);
            if (!sucessDatabaseType)
            {
                return new SmartResponse() { Status = HttpStatusCode.NotFound };
            }

            switch (databaseType)
            {
                case Enums.DatabaseTypeUniversal.SQLite:
                    var configParametersSQLite = new ConfigParameters();
                    configParametersSQLite.DatabaseType = Enums.DatabaseTypeUniversal.SQLite;
                    configParametersSQLite.PathToDatabase = iniFileController.Read("PathToDatabase");
                    // SQLite needs only the database path; an empty or missing path is passed on
                    // as read, and VerifyCore decides the outcome.
                    return ConfigSQLite.VerifyCore(appName, configParametersSQLite);
                case Enums.DatabaseTypeUniversal.SQLServer:
                    var configParametersSQLServer = new VelvaTo.SQLServer.Models.ConfigParameters();
                    configParametersSQLServer.DatabaseType = Enums.DatabaseTypeUniversal.SQLServer;
                    configParametersSQLServer.Server = iniFileController.Read("Server");
                    configParametersSQLServer.Database = iniFileController.Read("Database");
                    // A missing or non-boolean UseWindowsAuth value leaves useWindowsAuth false,
                    // so SQL Server then uses the stored username and password.
                    bool.TryParse(iniFileController.Read("UseWindowsAuth"), out bool useWindowsAuth);
                    configParametersSQLServer.UseWindowsAuth = useWindowsAuth;
                    configParametersSQLServer.Username = iniFileController.Read("Username");
                    configParametersSQLServer.Password = iniFileController.Read("Password");
                    // Forced to false whatever the INI file holds, so a startup check from saved
                    // settings never asks for the database to be created.
                    configParametersSQLServer.AutoCreateDatabase = false;

                    return ConfigSQLServer.VerifyCore(appName, configParametersSQLServer);
                case Enums.DatabaseTypeUniversal.Oracle:
                    // Oracle parameters are read by a controller of their own instead of key by
                    // key here.
                    var configParameters = ConfigController.ReadConfigParameters(iniFileController);
                    return ConfigOracle.VerifyCore(appName, configParameters);
                default:
                    return new SmartResponse() { Status = HttpStatusCode.NotFound };
            }
        }
    }
}
