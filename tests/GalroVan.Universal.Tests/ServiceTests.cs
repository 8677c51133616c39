/*
 * Runs the built exe in its own process through the ServiceFolder fixture, either as a service or
 * for the OpenAPI export, and checks what the run leaves behind: console output, the ini beside
 * the exe, the exe's app config and the SQLite database the ini points to. The constructor deletes
 * the ini before each test, so every test writes the ini it needs before calling RunService or
 * Run. One test also calls the hosted Web API while the service runs, through the whileRunning
 * callback.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.SQLite.Utilities;
using Xunit;

namespace GalroVan.Universal.Tests
{
    /// <summary>
    /// The exe in a process of its own: the service under mono-service and the OpenAPI export.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceFolder>
    {
        private readonly ServiceFolder _folder;

        public ServiceTests(ServiceFolder folder)
        {
            _folder = folder;
            // The fixture and its folder are shared across tests; only the ini is reset, and each
            // test names its own database file.
            File.Delete(folder.IniPath);
        }

        [Fact]
        public void The_service_on_a_SQLite_ini_verifies_it_starts_the_app_the_licence_is_refused_and_the_run_returns()
        {
            var db = UniversalService.CreateDatabase(_folder.Directory, "service.db");
            // Two keys are enough to select the SQLite provider and its file.
            File.WriteAllLines(_folder.IniPath, new[] { "DatabaseType=SQLite", "PathToDatabase=" + db });

            var output = _folder.RunService();

            // Carriage returns are stripped so the three steps match as consecutive lines whatever
            // the line ending.
            Assert.Contains("Running config\nRunning method\nFinish", output.Replace("\r", ""));
            var ini = new IniFileController(_folder.IniPath);
            // The run stores the database path under Key1.
            Assert.Equal(db, ini.Read("Key1"));
            // The Logs table exists only after the provider has started on this database.
            Assert.Equal(1L, UniversalService.Scalar(db, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'Logs'"));
            // The expected refusal is rebuilt from the same Global strings, joined by single
            // spaces.
            var refusal = Global.InfoVerifyLicenseAddon + " " + UniversalService.AppName + " " + Global.InfoLicense;
            Assert.Equal(1L, UniversalService.Scalar(db, $"SELECT COUNT(*) FROM Logs WHERE ApplicationName = '{UniversalService.AppName}' AND Message = '{refusal}'"));
        }

        [Fact]
        public void With_the_last_licence_stored_for_the_exe_the_service_hosts_its_Web_API_behind_the_module_gate_and_the_API_key()
        {
            var db = UniversalService.CreateDatabase(_folder.Directory, "licensed.db");
            // The key and the last licence received, kept as 007's LicensingController keeps them.
            var license = JsonConvert.SerializeObject(new License { Key = "L-1", Status = "active", Productname = UniversalService.AppName, ProductID = 18 });
            // The schema script and both settings rows run in one batch; the licence row holds the
            // JSON as UTF-8 bytes in Base64, beside the row holding its key.
            UniversalService.Scalar(db, SQLUtility.AppTablesSchema + $@"INSERT INTO settings VALUES ('{UniversalService.AppName}', '{Global.Key2LicenseKey}', 'L-1'),
                ('{UniversalService.AppName}', '{Global.Key2LicenseData}', '{Convert.ToBase64String(Encoding.UTF8.GetBytes(license))}');");
            // Port 0 gets a free port from the operating system, released so the service can bind
            // it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Key20 carries the port the requests below go to, and ApiNamespaces lists KEY1, the
            // key the API accepts.
            File.WriteAllLines(_folder.IniPath, new[] { "DatabaseType=SQLite", "PathToDatabase=" + db, "Key19=true", "Key20=" + port, "ApiNamespaces=KEY1" });
            HttpStatusCode Get(string apiKey)
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("x-api-key", apiKey);
                    return client.GetAsync($"http://127.0.0.1:{port}/v2/Framework/LicenseKey").Result.StatusCode;
                }
            }
            var answers = new HttpStatusCode[0];

            // The callback runs once "Running method" appears, so both requests reach a service
            // already hosting; if that line never comes the array stays empty.
            _folder.RunService(until: "Running method", whileRunning: () => answers = new[] { Get("KEY1"), Get("KEY2") });

            // KEY1 is let through, KEY2 is refused with 401.
            Assert.Equal(new[] { HttpStatusCode.OK, HttpStatusCode.Unauthorized }, answers);
        }

        [Fact]
        public void The_service_without_a_DatabaseType_stops_at_NotFound_before_any_provider()
        {
            var db = UniversalService.CreateDatabase(_folder.Directory, "untouched.db");
            File.WriteAllLines(_folder.IniPath, new[] { "PathToDatabase=" + db });

            var output = _folder.RunService();

            Assert.Contains("Finish", output);
            // Without DatabaseType the run still reaches Finish but stores no Key1 and creates no
            // table, leaving the database empty.
            Assert.Null(new IniFileController(_folder.IniPath).Read("Key1"));
            Assert.Equal(0L, UniversalService.Scalar(db, "SELECT COUNT(*) FROM sqlite_master"));
        }

        [Fact]
        public void Command_line_settings_are_saved_where_ConsoleUtility_writes_them_and_read_back_by_the_run()
        {
            var db = UniversalService.CreateDatabase(_folder.Directory, "settings.db");
            File.WriteAllLines(_folder.IniPath, new[] { "DatabaseType=SQLite", "PathToDatabase=" + db });

            // The -sp argument carries comma-separated Name:Value pairs.
            _folder.RunService("-spMachineID:M-7,SageCompanyID:C1,ServiceName:CashlessSvc,SelfHostAPI:no");

            // Opens the exe's own .config file as a mapped configuration to read the app settings
            // the run saved.
            var settings = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = _folder.ExeConfigPath }, ConfigurationUserLevel.None).AppSettings.Settings;
            Assert.Equal(("M-7", "C1", "true"), (settings["MachineID"]?.Value, settings["SageCompanyID"]?.Value, settings["SelfHostAPI"]?.Value));
            var ini = new IniFileController(_folder.IniPath);
            // ServiceName is saved to the ini and not to the app settings.
            Assert.Equal("CashlessSvc", ini.Read("ServiceName"));
            // The provider's start copies the exe's app settings into the ini it reads.
            Assert.Equal(("M-7", "C1", "true"), (ini.Read("MachineID"), ini.Read("SageCompanyID"), ini.Read("SelfHostAPI")));
        }

        [Fact]
        public void The_export_writes_the_Swagger_document_of_the_exe_and_its_provider_and_prints_its_path()
        {
            // The relative file name resolves against the exe's folder, and the full path is what
            // gets printed.
            var result = _folder.Run("--export-openapi out.json");

            var path = Path.Combine(_folder.Directory, "out.json");
            Assert.Equal(0, result.Code);
            Assert.Equal("OpenApi: " + path, result.Out.Trim());
            var document = JObject.Parse(File.ReadAllText(path));
            Assert.Equal("2.0", (string)document["swagger"]);
            Assert.Equal(UniversalService.AppName, (string)document["info"]["title"]);
            // The document holds paths from the exe's own controllers and from its provider's
            // together.
            var paths = ((JObject)document["paths"]).Properties().Select(p => p.Name).ToList();
            Assert.Contains("/App/Health", paths);
            Assert.Contains("/SmartCashless/PerformTransaction", paths);
            Assert.Contains("/UXTables", paths);
            Assert.Contains("/v2/Framework/LicenseKey", paths);
            Assert.Equal("Gets a json list of the items in the View", (string)document["paths"]["/UXViews"]["get"]["summary"]);
        }

        [Fact]
        public void The_export_into_a_missing_folder_fails_with_exit_code_1_and_the_error_on_stderr()
        {
            // The switch matches in any case; the missing subfolder makes the write fail, and
            // nothing is printed to stdout.
            var result = _folder.Run("--EXPORT-OPENAPI missing/out.json");

            Assert.Equal(1, result.Code);
            Assert.Equal(string.Empty, result.Out);
            Assert.StartsWith("OpenApi export failed: System.IO.DirectoryNotFoundException", result.Error);
        }
    }
}
