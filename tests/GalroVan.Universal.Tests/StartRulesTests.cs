/*
 * Checks the rules the start depends on directly, without HTTP. It inspects the app the fixture's
 * start built, calls LocalConfigVerifier.Verify for each DatabaseType written to the ini, runs
 * ConsoleUtility.ReadCLISettings against a temporary exe config, and checks which assemblies each
 * provider's resolver exposes. The tests write to the same IniFileController singleton the fixture
 * configured, so each test sets every entry its check reads. The assembly-level CollectionBehavior
 * makes them run one at a time.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using VelvaTo.Core.Controllers;
using VelvaTo.DataProvider;
using VelvaTo.DataProvider.Utilities;
using Xunit;

namespace GalroVan.Universal.Tests
{
    /// <summary>
    /// The rules the start rests on: the provider the ini names, the command-line settings, what the
    /// start hands to the app and which controllers are served.
    /// </summary>
    [Collection(nameof(UniversalService))]
    public class StartRulesTests
    {
        private readonly UniversalService _service;
        /// <summary>
        /// The process-wide ini instance, the same one the fixture wrote before starting the app.
        /// </summary>
        private readonly IniFileController _ini = IniFileController.GetInstance();

        public StartRulesTests(UniversalService service)
        {
            _service = service;
        }

        [Fact]
        public void The_start_hands_the_ini_api_keys_and_displayErrors_to_the_app_it_starts()
        {
            // The fixture's ini named SQLite, so the start is expected to have produced the SQLite
            // app.
            var app = Assert.IsType<VelvaTo.SQLite.SmartApp>(_service.App);

            // The fixture wrote "KEY1;;KEY2;". Filtering out empty entries makes the check hold
            // whether or not the split keeps the empties.
            Assert.Equal(new[] { "KEY1", "KEY2" }, app.xAPIKeys.Where(k => !string.IsNullOrEmpty(k)).ToArray());
            Assert.False(app.displayErrors);
            Assert.True(app.IsValidConfig);
            // The config is valid but no licence is active, which is the licence gate the HTTP
            // tests run behind.
            Assert.False(app.IsValidLicense);
        }

        [Fact]
        public void SQLite_settings_are_verified_on_the_file_and_stored_under_the_providers_keys()
        {
            // A separate database file in the fixture's folder, created by opening a connection on
            // it.
            var db = UniversalService.CreateDatabase(_service.Directory, "verify.db");
            _ini.Write("DatabaseType", "SQLite");
            _ini.Write("PathToDatabase", db);

            var response = LocalConfigVerifier.Verify(UniversalService.AppName);

            Assert.Equal(HttpStatusCode.OK, response.Status);
            var app = Assert.IsType<VelvaTo.SQLite.SmartApp>(response.Data);
            Assert.Equal(UniversalService.AppName, app._appName);
            // A successful check stores the database path under the provider's Key1 entry.
            Assert.Equal(db, _ini.Read("Key1"));

            // A path with no file behind it must fail with NotFound and no app.
            _ini.Write("PathToDatabase", db + ".missing");
            response = LocalConfigVerifier.Verify(UniversalService.AppName);

            Assert.Equal(HttpStatusCode.NotFound, response.Status);
            Assert.Equal("SQLite database not found on location: " + db + ".missing", response.Message);
            Assert.Null(response.Data);
            // The failed check leaves Key1 with the path stored by the earlier success.
            Assert.Equal(db, _ini.Read("Key1"));
        }

        [Fact]
        public void SQLServer_settings_are_read_from_the_ini_and_the_engines_answer_comes_back_in_Message()
        {
            _ini.Write("DatabaseType", "SQLServer");
            // An empty server name makes the engine's own check refuse the settings.
            _ini.Write("Server", string.Empty);
            _ini.Write("Database", "Sales");

            var response = LocalConfigVerifier.Verify(UniversalService.AppName);

            Assert.Equal(HttpStatusCode.BadRequest, response.Status);
            // The engine's refusal comes back as BadRequest, with its text passed through in
            // Message.
            Assert.Equal("Please input your server name!", response.Message);
        }

        [Fact]
        public void Oracle_settings_are_read_by_the_providers_ConfigController_and_checked_by_its_engine()
        {
            _ini.Write("DatabaseType", "Oracle");
            _ini.Write("Host", "127.0.0.1");
            // Empty service name and data source, so the Oracle engine refuses before any
            // connection.
            _ini.Write("OracleServiceName", string.Empty);
            _ini.Write("DataSource", string.Empty);
            _ini.Write("Username", "app");
            _ini.Write("Password", "secret");

            var response = LocalConfigVerifier.Verify(UniversalService.AppName);

            Assert.Equal(HttpStatusCode.BadRequest, response.Status);
            // The text is the Oracle provider's own message, passed through unchanged.
            Assert.Equal("Service Name obrigatório.", response.Message);
            Assert.Null(response.Data);
        }

        /// <summary>
        /// One non-matching name and one numeric string, and neither selects a provider.
        /// </summary>
        [Theory]
        [InlineData("Access")]
        [InlineData("99")]
        public void A_DatabaseType_that_names_no_provider_answers_NotFound(string databaseType)
        {
            _ini.Write("DatabaseType", databaseType);

            var response = LocalConfigVerifier.Verify(UniversalService.AppName);

            Assert.Equal(HttpStatusCode.NotFound, response.Status);
            Assert.Null(response.Data);
        }

        [Fact]
        public void Command_line_settings_go_to_the_app_settings_the_service_name_only_into_an_empty_ini_entry()
        {
            var file = Path.Combine(_service.Directory, "settings.exe.config");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration/>");
            // The config is reopened from the file on each call, so each read sees what the
            // earlier calls saved.
            Configuration Open() => ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
            // The ServiceName entry is emptied first, because the command line writes it only into
            // an empty entry.
            _ini.Write("ServiceName", string.Empty);

            // Only arguments prefixed with -sp are parsed as comma-separated Key:Value pairs, so
            // the bare "OpenSettingsForm:1" leaves that flag false. MachineID appears twice, and
            // the later value 8 is the one kept. OpenSmartLabelForm with an empty value still sets
            // its flag.
            ConsoleUtility.ReadCLISettings(new[] { "-spMachineID:7,ServiceName:First", "OpenSettingsForm:1", "-spSageCompanyID:C9,SelfHostAPI:false,MachineID:8,OpenSmartLabelForm:" },
                Open(), out var openSettingsForm, out var openSmartLabelForm);
            // The ini entry now holds "First", so "Second" does not replace it.
            ConsoleUtility.ReadCLISettings(new[] { "-spServiceName:Second" }, Open(), out _, out _);

            var settings = Open().AppSettings.Settings;
            Assert.Equal(("8", "C9", "true"), (settings["MachineID"].Value, settings["SageCompanyID"].Value, settings["SelfHostAPI"].Value));
            Assert.Equal("First", _ini.Read("ServiceName"));
            Assert.Equal((false, true), (openSettingsForm, openSmartLabelForm));
        }

        [Fact]
        public void A_failing_setting_stops_the_parsing_and_the_flags_read_before_it_are_kept()
        {
            // With a null configuration, MachineID is the setting that fails and parsing stops
            // there. OpenSettingsForm, read before it, stays true, and OpenSmartLabelForm after it
            // is never read.
            ConsoleUtility.ReadCLISettings(new[] { "-spOpenSettingsForm:1,MachineID:7,OpenSmartLabelForm:1" }, null, out var openSettingsForm, out var openSmartLabelForm);

            Assert.Equal((true, false), (openSettingsForm, openSmartLabelForm));
        }

        [Fact]
        public void Only_the_running_providers_controllers_and_the_exes_own_are_served()
        {
            // Naming these types loads each provider assembly and the exe into the AppDomain, so
            // the resolvers have them all to choose from.
            var loaded = new[] { typeof(VelvaTo.SQLite.SmartApp), typeof(VelvaTo.SQLServer.SmartApp), typeof(VelvaTo.Oracle.SmartApp), typeof(SelfHost.Program) };

            // The SQLServer resolver, given the SQLite assembly, keeps SQLite. Called with no
            // argument on the next line, it keeps its own provider.
            var sqlite = new VelvaTo.SQLServer.Utilities.SiblingAssemblyExclusionResolver(loaded[0].Assembly).GetAssemblies().Select(a => a.GetName().Name).ToList();
            var sqlServer = new VelvaTo.SQLServer.Utilities.SiblingAssemblyExclusionResolver().GetAssemblies().Select(a => a.GetName().Name).ToList();
            var oracle = new VelvaTo.Oracle.Utilities.SiblingAssemblyExclusionResolver().GetAssemblies().Select(a => a.GetName().Name).ToList();

            // Only the exe and the three provider assemblies are kept for comparison; the
            // "VelvaTo.S" prefix covers both SQLite and SQLServer. Each resolver must expose the
            // exe and exactly one provider.
            Assert.Equal(new[] { UniversalService.AppName, "VelvaTo.SQLite" }, sqlite.Where(n => n == UniversalService.AppName || n.StartsWith("VelvaTo.S") || n == "VelvaTo.Oracle").OrderBy(n => n));
            Assert.Equal(new[] { UniversalService.AppName, "VelvaTo.SQLServer" }, sqlServer.Where(n => n == UniversalService.AppName || n.StartsWith("VelvaTo.S") || n == "VelvaTo.Oracle").OrderBy(n => n));
            Assert.Equal(new[] { UniversalService.AppName, "VelvaTo.Oracle" }, oracle.Where(n => n == UniversalService.AppName || n.StartsWith("VelvaTo.S") || n == "VelvaTo.Oracle").OrderBy(n => n));
        }
    }
}
