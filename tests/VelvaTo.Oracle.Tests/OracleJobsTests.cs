/*
 * Runs the Oracle provider against a new database file per test, created by OracleApp.Start. The
 * first test covers the utility's schema creation and parameterised statements, the second the
 * table and view Web API controllers over a row inserted through them, and the third the licence
 * controller with no licence present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VelvaTo.Oracle.Controllers;
using VelvaTo.Oracle.Controllers.Web;
using VelvaTo.Oracle.Utilities;
using Xunit;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.Oracle.Tests
{
    public class OracleJobsTests
    {
        [Fact]
        public void OracleUtility_creates_its_schema_and_runs_its_statements()
        {
            var app = OracleApp.Start();
            Assert.True(app.Engine.IsConnected);
            var db = (OracleUtility)app.DTO;

            // The call is made twice and must succeed both times; the project row is then found by
            // the ID that LicenseUtility.GetAppID derives from the app name.
            Assert.True(db.CreateUXSDTables());
            Assert.True(db.CreateUXSDTables());
            // Oracle bind names carry a colon prefix, and the name given to CreateParameter
            // includes it.
            Assert.Equal(OracleApp.AppName, db.ExecuteCommandScalar("SELECT ProjectName FROM UX_SD_Projects WHERE ID = :id",
                db.CreateParameter(":id", LicenseUtility.GetAppID(OracleApp.AppName), System.Data.DbType.Int32)));

            db.ExecuteCommand("CREATE TABLE UXNotes (ID INTEGER PRIMARY KEY, Note VARCHAR2(50))");
            // InsertReturningId returns the new key, and Update and Delete each return 1 for the
            // single affected row; GetDataTable binds its trailing values to :v0, :v1 and so on,
            // so with the timeout 15 id fills :v0.
            var id = db.InsertReturningId("UXNotes", new[] { new KeyValuePair<string, object>("Note", "first") });
            Assert.Equal(1, db.Update("UXNotes", new[] { new KeyValuePair<string, object>("Note", "second") }, "ID", id));
            Assert.Equal("second", db.GetDataTable("SELECT Note FROM UXNotes WHERE ID = :v0", 15, id).Rows[0][0]);
            Assert.Equal(1, db.Delete("UXNotes", "ID", id));
            // Convert.ToInt64 keeps the assertion independent of the numeric type that COUNT(*)
            // returns.
            Assert.Equal(0L, Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM UXNotes")));
        }

        [Fact]
        public void Data_api_serves_the_listed_tables_and_views()
        {
            var app = OracleApp.Start();
            var db = (OracleUtility)app.DTO;
            Assert.True(db.CreateUXSDTables());
            db.ExecuteCommand("CREATE TABLE UXItems (ID INTEGER PRIMARY KEY, Name VARCHAR2(50), Qty INTEGER)");
            db.ExecuteCommand("CREATE VIEW UXStock AS SELECT ID, Name FROM UXItems WHERE Qty > 0");
            // The table and view are listed in SdListaTabelas and SdListaViews before
            // SageControllers is built.
            db.ExecuteCommand("INSERT INTO SdListaTabelas (bd_table_name) VALUES ('UXItems')");
            db.ExecuteCommand("INSERT INTO SdListaViews (bd_view_name) VALUES ('UXStock')");
            app.SageControllers = new SageControllers(app);
            // The web controllers are created without arguments, and Shared.SmartApp is set before
            // they are made.
            Shared.SmartApp = app;
            var tables = OracleApp.WithRequest(new UXTablesController());
            var views = OracleApp.WithRequest(new UXViewsController());

            // The POST answer carries the new row, and its ID is used by the patch and delete
            // below.
            var id = (long)OracleApp.Ok(tables.Post("UXItems", JObject.Parse("{\"Name\":\"Bolt\",\"Qty\":3}")))["ID"];
            Assert.Equal("Bolt", (string)OracleApp.Ok(views.Get("UXStock")).Single()["Name"]);

            // Setting Qty to 0 keeps the row in the table but drops it from UXStock, which selects
            // Qty > 0; the lower-case uxitems in the next Get still resolves to the table.
            OracleApp.Ok(tables.Patch("UXItems", JObject.Parse("{\"ID\":" + id + ",\"Qty\":0}")));
            Assert.Equal(0, (int)OracleApp.Ok(tables.Get("uxitems", "Name = 'Bolt'")).Single()["Qty"]);
            Assert.Empty(OracleApp.Ok(views.Get("UXStock")));

            // After the delete the table answers with an empty list.
            OracleApp.Ok(tables.Delete("UXItems", id));
            Assert.Empty(OracleApp.Ok(tables.Get("UXItems")));
        }

        [Fact]
        public void Licence_check_refuses_an_app_without_a_licence()
        {
            var app = OracleApp.Start();
            Assert.True(((OracleUtility)app.DTO).CreateUXSDTables());
            // The settings entry for this app name is chosen, and IsValidConfig is forced to true
            // so that the licence check alone decides.
            app.LicenseSettings = LicenseUtility.LicenseSettings.First(s => s.AppName == app._appName);
            app.IsValidConfig = true;
            var licensing = new LicensingController(app, false);

            // With no licence the check fails, leaving License null and the app not initialised.
            licensing.Init(true, false);
            Assert.False(licensing.IsValidLicense);
            Assert.Null(app.License);
            Assert.False(app.IsInitialized);
        }
    }
}
