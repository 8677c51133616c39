/*
 * Covers the SQL Server provider's settings: saving them to the ini and reading them back into the
 * app, refusing incomplete connection settings in Engine.Initialize, and applying command-line
 * settings to an app configuration file. The first test writes to the process-wide ini singleton.
 */
using System.Configuration;
using System.IO;
using System.Net;
using VelvaTo.Core.Controllers;
using VelvaTo.SQLServer.Controllers;
using VelvaTo.SQLServer.Models;
using VelvaTo.SQLServer.Utilities;
using Xunit;

namespace VelvaTo.SQLServer.Tests
{
    /// <summary>
    /// Settings: the ini keys the provider shares with the data provider's start, the connection
    /// checks before any connection is tried, and the command-line settings.
    /// </summary>
    public class ConfigTests
    {
        [Fact]
        public void SavedSettingsAreReadBackUnderTheKeysTheStartReads()
        {
            // SetLocalConfig saves the connection and the service name, and the API settings are
            // written straight to the ini under the keys the start reads.
            var ini = IniFileController.GetInstance();
            ConfigController.SetLocalConfig(new ConfigParameters { Server = "127.0.0.1", Database = "Sales", Username = "sa", Password = "pw" }, "SalesService");
            ini.Write("SelfHostAPI", "true");
            ini.Write("APIPort", "5599");
            ini.Write("X-API-KEYS", "KEY1");

            var app = new SmartApp();
            // GetLocalConfig fills app.Parameters, the service name and the API settings from the
            // ini.
            new ConfigController(app).GetLocalConfig();

            // Saving the settings also records the database type as SQLServer.
            Assert.Equal("SQLServer", ini.Read("DatabaseType"));
            Assert.Equal("Sales", ini.Read("Database"));
            var parameters = (ConfigParameters)app.Parameters;
            // UseWindowsAuth comes back false because it was never set.
            Assert.Equal(("127.0.0.1", "Sales", "sa", "pw", false), (parameters.Server, parameters.Database, parameters.Username, parameters.Password, parameters.UseWindowsAuth));
            Assert.Equal("SalesService", app._serviceName);
            Assert.True(app.SelfHostAPI);
            // The stored text 5599 comes back as the int port.
            Assert.Equal(5599, app._apiPort);
            // A single-key X-API-KEYS value gives a list that contains KEY1.
            Assert.Contains("KEY1", app.xAPIKeys);
        }

        /// <summary>
        /// Each row leaves exactly one field unusable; a blank Database of one space counts as
        /// missing, as does a null Password.
        /// </summary>
        [Theory]
        [InlineData("", "Sales", "sa", "pw", "Please input your server name!")]
        [InlineData("srv", " ", "sa", "pw", "Please input your Database name!")]
        [InlineData("srv", "Sales", "", "pw", "Please provide Username to login!")]
        [InlineData("srv", "Sales", "sa", null, "Please provide Password to login!")]
        public void IncompleteSettingsAreRefusedBeforeConnecting(string server, string database, string user, string password, string message)
        {
            var app = new SmartApp();
            var result = new Engine(app).Initialize(new ConfigParameters { Server = server, Database = database, Username = user, Password = password });

            Assert.Equal(HttpStatusCode.BadRequest, result.Status);
            Assert.Equal(message, result.Data);
            // _fiscalNumber stays null after the refusal.
            Assert.Null(app._fiscalNumber);
        }

        [Fact]
        public void CommandLineSettingsAreSavedUntilAnOptionFails()
        {
            // A temporary file holding an empty configuration element; Open maps it afresh on each
            // call, so the assertions see what was saved to disk.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration/>");
            Configuration Open() => ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);

            // The text after SettingsApp= is a comma-separated list of key=value settings.
            ConsoleUtility.ReadCLISettings(new[] { "-x", "SettingsApp=EFUserName=sa,OpenSettingsForm=0,EFPassword=secret" }, Open(), out bool settings, out bool designer);

            Assert.True(settings);
            Assert.False(designer);
            var saved = Open().AppSettings.Settings;
            Assert.Equal("sa", saved["EFUserName"].Value);
            // EFPassword is saved as ENTERPASSWORDHERE, not as the value that was passed in.
            Assert.Equal("ENTERPASSWORDHERE", saved["EFPassword"].Value);

            // SageProduct=Unknown fails, so EFUserName=other after it is never saved and sa
            // remains, while OpenDesigner=1 before it still sets designer.
            ConsoleUtility.ReadCLISettings(new[] { "SettingsApp=OpenDesigner=1,SageProduct=Unknown,EFUserName=other" }, Open(), out settings, out designer);

            Assert.True(designer);
            Assert.Equal("sa", Open().AppSettings.Settings["EFUserName"].Value);
            File.Delete(file);
        }
    }
}
