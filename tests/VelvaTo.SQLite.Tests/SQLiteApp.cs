using System;
using System.Data.SQLite;
using System.IO;
using System.Net.Http;
using System.Web.Http;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Models;
using VelvaTo.SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelvaTo.SQLite.Tests
{
    /// <summary>
    /// A SQLite file made for the tests, the app's ini pointing at it (Key1), and one SmartApp
    /// started on it. The licence check refuses (no licence server), so the controllers the app
    /// builds past the licence gate are built here the same way.
    /// </summary>
    public sealed class SQLiteApp : IDisposable
    {
        public const string AppName = "SmartCashless API v2";

        public SQLiteApp()
        {
            Directory = NewDirectory();
            DbPath = CreateDatabase(Directory);
            App = Start(DbPath);

            Execute(@"CREATE TABLE uxItems (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Qty INTEGER);
                      CREATE TABLE uxNoId (Code TEXT PRIMARY KEY, Name TEXT);
                      CREATE VIEW uxItemNames AS SELECT ID, Name FROM uxItems;");
            App.SageControllers = new Controllers.SageControllers(App);
            Shared.SmartApp = App;
        }

        public string Directory { get; }
        public string DbPath { get; }
        public SmartApp App { get; }

        public static string NewDirectory()
        {
            var directory = Path.Combine(Path.GetTempPath(), "sqlite-tests-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(directory);
            return directory;
        }

        public static string CreateDatabase(string directory)
        {
            var path = Path.Combine(directory, "app.db");
            using (var connection = new SQLiteConnection("Data Source=" + path)) connection.Open();
            return path;
        }

        /// <summary>Points the ini at the path and starts the app as the service does (no dialogs).</summary>
        public static SmartApp Start(string pathToDatabase, StartupModule moduleParameters = null, SmartApp app = null)
        {
            IniFileController.GetInstance().Write("Key1", pathToDatabase);
            app = app ?? new SmartApp();
            app.Init(new SmartAppInitParameters(string.Empty, AppName, "1.0.0", false, canShowMessages: false, moduleParameters: moduleParameters));
            return app;
        }

        public object Scalar(string sql) => Scalar(DbPath, sql);

        public static object Scalar(string dbPath, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + dbPath))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public void Execute(string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + DbPath))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>A Web API controller as Web API builds it: parameterless, with its request.</summary>
        public static T Controller<T>() where T : ApiController, new()
        {
            var request = new HttpRequestMessage();
            request.SetConfiguration(new HttpConfiguration());
            return new T { Request = request };
        }

        public void Dispose()
        {
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition(nameof(SQLiteApp))]
    public class SQLiteAppCollection : ICollectionFixture<SQLiteApp>
    {
    }
}
