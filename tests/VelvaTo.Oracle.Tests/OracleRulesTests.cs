/*
 * Checks the Oracle connector's rules on one app at a time: config validation and persistence, the
 * settings store, the data API's guards, the API key gate, startup stopping for an app with no
 * catalogue entry, container registration and licence checking. Apps come from the OracleApp
 * helpers; tests that touch data create the UX_SD tables themselves and set SageControllers before
 * building controllers that use them. Only the web host test goes over HTTP, with a listener on a
 * free port that it stops in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Controllers;
using VelvaTo.Oracle.Controllers;
using VelvaTo.Oracle.Controllers.Web;
using VelvaTo.Oracle.Models;
using VelvaTo.Oracle.Utilities;
using Unity;
using Xunit;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.Oracle.Tests
{
    public class OracleRulesTests
    {
        /// <summary>
        /// A plain settings type for the store to serialise and read back.
        /// </summary>
        private class Preferences
        {
            public string Printer { get; set; }
        }

        [Fact]
        public void Engine_connects_only_a_complete_config_whose_database_opens()
        {
            // The Engine is built on a bare app so Initialize can be checked without a full start.
            var app = new SmartApp { _appName = OracleApp.AppName };
            app.Engine = new Engine(app);

            // A config with no username, one with no service name, and one whose DataSource is a
            // directory each fail in turn: the first two with 400, the last with 500.
            var noUser = OracleApp.Config();
            noUser.Username = null;
            Assert.Equal(HttpStatusCode.BadRequest, app.Engine.Initialize(noUser).Status);
            var noService = new ConfigParameters { Host = "db", Username = "u", Password = "p" };
            Assert.Equal(HttpStatusCode.BadRequest, app.Engine.Initialize(noService).Status);
            var unreachable = OracleApp.Config();
            unreachable.DataSource = AppDomain.CurrentDomain.BaseDirectory;
            Assert.Equal(HttpStatusCode.InternalServerError, app.Engine.Initialize(unreachable).Status);
            // After the failed attempts the engine stays unconnected.
            Assert.False(app.Engine.IsConnected);
        }

        [Fact]
        public void Saved_config_is_the_one_the_start_reads()
        {
            var config = new ConfigParameters { Host = "db1", OracleServiceName = "ORCL", Username = "app", Password = "pw", Schema = "APP" };
            // Saving writes the config to the ini file, which the start reads back through
            // ReadConfigParameters.
            ConfigController.SetLocalConfig(config);
            var ini = IniFileController.GetInstance();

            Assert.Equal("Oracle", ini.Read("DatabaseType"));
            var read = ConfigController.ReadConfigParameters(ini);
            Assert.Equal(new[] { "db1", "ORCL", "app", "pw", "APP" }, new[] { read.Host, read.OracleServiceName, read.Username, read.Password, read.Schema });
            // No port was given, so 1521 is the value read back.
            Assert.Equal(1521, read.Port);
        }

        [Fact]
        public void Settings_store_keeps_one_row_per_key_with_the_last_value()
        {
            var app = OracleApp.Start();
            Assert.True(((OracleUtility)app.DTO).CreateUXSDTables());
            var settings = new SettingsController(app);

            // Saving twice under the same type must overwrite, not add a second row.
            settings.SetLocalSetttings(new Preferences { Printer = "first" });
            settings.SetLocalSetttings(new Preferences { Printer = "second" });

            Assert.Equal("second", settings.GetLocalSettings<Preferences>().Printer);
            // SmartSettings ends with exactly one row.
            Assert.Equal(1L, Convert.ToInt64(app.DTO.ExecuteScalar("SELECT COUNT(*) FROM SmartSettings")));
        }

        [Fact]
        public void Data_api_refuses_unknown_tables_bad_filters_and_missing_rows()
        {
            var app = OracleApp.Start();
            var db = (OracleUtility)app.DTO;
            Assert.True(db.CreateUXSDTables());
            db.ExecuteCommand("CREATE TABLE UXItems (ID INTEGER PRIMARY KEY, Name VARCHAR2(50))");
            // Both names are listed, one containing a space.
            db.ExecuteCommand("INSERT INTO SdListaTabelas (bd_table_name) VALUES ('UXItems'), ('UX Items')");
            app.SageControllers = new SageControllers(app);
            var tables = OracleApp.WithRequest(new UXTablesController(app));

            // A table not listed answers 404, a filter carrying a second statement 400, a delete
            // of a missing id 404 and a patch of a missing row 400.
            Assert.Equal(HttpStatusCode.NotFound, tables.Get("UXOther").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, tables.Get("UXItems", "Name = 'a'; DROP TABLE UXItems").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, tables.Delete("UXItems", 42).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, tables.Patch("UXItems", JObject.Parse("{\"ID\":42,\"Name\":\"x\"}")).StatusCode);
            // A table name with extra SQL is refused by InsertReturningId before any insert.
            Assert.Throws<ArgumentException>(() => db.InsertReturningId("UXItems; DROP TABLE UXItems", new[] { new KeyValuePair<string, object>("Name", "x") }));
        }

        [Fact]
        public async System.Threading.Tasks.Task Web_api_host_reaches_the_data_routes_only_with_a_listed_key()
        {
            var app = OracleApp.Start();
            var db = (OracleUtility)app.DTO;
            Assert.True(db.CreateUXSDTables());
            db.ExecuteCommand("CREATE TABLE UXItems (ID INTEGER PRIMARY KEY, Name VARCHAR2(50))");
            db.ExecuteCommand("INSERT INTO SdListaTabelas (bd_table_name) VALUES ('UXItems')");
            app.SageControllers = new SageControllers(app);
            // Only TEST-KEY is accepted; the port is chosen free, and Shared.SmartApp is set so
            // the web host serves this app.
            app.xAPIKeys = new List<string> { "TEST-KEY" };
            app._apiPort = OracleApp.FreePort();
            Shared.SmartApp = app;

            var webApi = new WebAPIController(app);
            try
            {
                using (var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{app._apiPort}/") })
                {
                    // Without the x-api-key header the route answers 401; with the listed key it
                    // answers the empty table.
                    Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("UXTables?tableName=UXItems")).StatusCode);
                    http.DefaultRequestHeaders.Add("x-api-key", "TEST-KEY");
                    Assert.Empty(OracleApp.Ok(await http.GetAsync("UXTables?tableName=UXItems")));
                }
            }
            finally
            {
                // Stop runs in finally so the listener is released even when an assertion fails.
                webApi.Stop();
            }
        }

        [Fact]
        public void Start_stops_at_the_catalogue_for_an_app_without_an_entry()
        {
            // Unlisted App has no catalogue entry, so InitExtensibility must raise
            // ShutdownApplication and leave the app without licence settings, uninitialised and
            // with no usable database.
            var app = OracleApp.Start("Unlisted App");
            var shutdown = false;
            app.ShutdownApplication += (sender, e) => shutdown = true;

            app.InitExtensibility();

            Assert.True(shutdown);
            Assert.Null(app.LicenseSettings);
            Assert.False(app.IsInitialized);
            Assert.ThrowsAny<Exception>(() => app.DTO.ExecuteScalar("SELECT COUNT(*) FROM SdListaTabelas"));
        }

        [Fact]
        public void Init_leaves_the_running_app_in_the_container_even_where_the_start_stops()
        {
            var app = new SmartApp { Parameters = OracleApp.Config() };

            // Init runs with messages off; the start stops as above, yet the container must
            // already hold this app.
            app.Init(string.Empty, "Unlisted App", "1.0.0", true, canShowMessages: false);

            Assert.Same(app, UnityController.Container.Resolve<Interfaces.ISmartApp>());
        }

        [Fact]
        public void Licence_check_refuses_a_stored_key_the_licence_server_does_not_confirm()
        {
            var app = OracleApp.Start();
            var db = (OracleUtility)app.DTO;
            Assert.True(db.CreateUXSDTables());
            // The bad key is written straight into UX_SD_Registry under this app's name.
            db.ExecuteCommandCommandWithAffectedRows("INSERT INTO UX_SD_Registry (AppName, RegName, RegValue) VALUES (:a, :n, :v)", 15,
                db.CreateParameter(":a", app._appName, DbType.String), db.CreateParameter(":n", "LicenseKey", DbType.String),
                db.CreateParameter(":v", "NOT-A-LICENCE-KEY", DbType.String));
            // LicenseSettings come from the licence catalogue entry for this app's name.
            app.LicenseSettings = LicenseUtility.LicenseSettings.First(s => s.AppName == app._appName);
            var licensing = new LicensingController(app, false);

            // The key saved locally must be the one read back.
            licensing.SetLocalLicenseData(app._appName, new VelvaTo.Core.Models.License { Key = "NOT-A-LICENCE-KEY", Status = "expired" });
            Assert.Equal("NOT-A-LICENCE-KEY", licensing.GetLocalLicenseKey(app._appName));
            // GetSmartDigit runs the check; afterwards the licence is invalid, the stored status
            // stays expired and Verify refuses the key.
            licensing.GetSmartDigit(false, app._appName);

            Assert.False(licensing.IsValidLicense);
            Assert.Equal("expired", app.License.Status);
            Assert.False(licensing.Verify(app._appName, "NOT-A-LICENCE-KEY").Item1);
        }
    }
}
