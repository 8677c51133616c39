/*
 * Starts a SmartApp in a new application domain whose entry assembly references this test
 * assembly, so the module search finds ProbeModule. The database path goes into the domain, and
 * the results come back out, as named values through SetData and GetData. After the domain is
 * unloaded, the test reads the SQLite file for the tables, the view and the log rows the start
 * made. The theory test starts on an empty or missing path and captures the status of the config
 * check from inside the LicenseExpired event.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using Unity;
using VelvaTo.Core.Models;
using VelvaTo.SQLite.Controllers;
using Xunit;
using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.SQLite.Tests
{
    /// <summary>
    /// A startup module: SmartApp looks for these in the assemblies its entry assembly references.
    /// </summary>
    public class ProbeModule : IStartupModule
    {
        /// <summary>
        /// Static, so the values the app passed in stay readable after the start; the constructor
        /// sets App.
        /// </summary>
        public static Core.Interfaces.ISmartApp App;
        public static StartupModule Parameters;

        public ProbeModule(Core.Interfaces.ISmartApp app) { App = app; }

        public bool Initialize(StartupModule moduleParameters)
        {
            // Keeps the parameters so Run can report their DatabaseType.
            Parameters = moduleParameters;
            return true;
        }
    }

    /// <summary>
    /// Runs the start in an application domain of its own whose entry assembly (a small program
    /// made here) references this assembly, as a program references its modules.
    /// </summary>
    public static class StartHost
    {
        public static void Run()
        {
            // This runs inside the new domain, so CurrentDomain is that domain and its data slots
            // are the ones the test reads.
            var domain = AppDomain.CurrentDomain;
            // The module assembly named is this test assembly, which holds ProbeModule.
            var app = SQLiteApp.Start((string)domain.GetData("db"), new StartupModule { Assembly = "VelvaTo.SQLite.Tests" });
            domain.SetData("IsValidConfig", app.IsValidConfig);
            // Stores null when the start left LicenseSettings unset.
            domain.SetData("LicenseAppName", app.LicenseSettings?.AppName);
            domain.SetData("IsValidLicense", app.IsValidLicense);
            domain.SetData("IsInitialized", app.IsInitialized);
            // Only booleans and strings are stored for the test to read. The check that the module
            // and Unity got this same app instance is therefore done here, by reference.
            domain.SetData("ModuleGotApp", ReferenceEquals(ProbeModule.App, app));
            domain.SetData("ModuleDatabaseType", ProbeModule.Parameters?.DatabaseType.ToString());
            domain.SetData("UnityGivesApp", ReferenceEquals(UnityController.Container.Resolve<Interfaces.ISmartApp>(), app));
        }

        /// <summary>
        /// Emits a console program whose Main only calls Run, and saves it as SQLiteStartHost.exe
        /// in the directory. It returns the full path of that file.
        /// </summary>
        public static string MakeProgram(string directory)
        {
            var name = new AssemblyName("SQLiteStartHost");
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, directory);
            var type = assembly.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Program", TypeAttributes.Public);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            var il = main.GetILGenerator();
            // Calling Run is what gives the emitted program its reference to this assembly.
            il.Emit(OpCodes.Call, typeof(StartHost).GetMethod(nameof(Run)));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            // The entry point is set before Save so the saved file is a runnable console program.
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name.Name + ".exe");
            return Path.Combine(directory, name.Name + ".exe");
        }
    }

    [Collection(nameof(SQLiteApp))]
    public class StartTests
    {
        [Fact]
        public void Start_on_a_SQLite_file_verifies_it_creates_the_tables_logs_to_it_refuses_the_licence_and_starts_the_modules()
        {
            var directory = SQLiteApp.NewDirectory();
            var db = SQLiteApp.CreateDatabase(directory);
            // The new domain reuses the current setup, so it loads the same assemblies from the
            // same base directory.
            var domain = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("db", db);

            // The emitted exe becomes the domain's entry assembly; its Main runs Run there, and
            // this call returns when Main does.
            domain.ExecuteAssembly(StartHost.MakeProgram(directory));

            Assert.True((bool)domain.GetData("IsValidConfig"));
            Assert.Equal(SQLiteApp.AppName, domain.GetData("LicenseAppName"));
            Assert.False((bool)domain.GetData("IsValidLicense"));
            Assert.False((bool)domain.GetData("IsInitialized"));
            Assert.True((bool)domain.GetData("ModuleGotApp"));
            Assert.Equal(nameof(DatabaseTypeUniversal.SQLite), domain.GetData("ModuleDatabaseType"));
            Assert.True((bool)domain.GetData("UnityGivesApp"));
            // The domain is unloaded before the file is read and its directory deleted.
            AppDomain.Unload(domain);

            // The start created seven tables whose names begin with UXSD, plus the view, log rows
            // mentioning the licence, and no settings rows.
            Assert.Equal(7L, SQLiteApp.Scalar(db, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'UXSD%'"));
            Assert.Equal(1L, SQLiteApp.Scalar(db, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'view' AND name = 'vUXProductionObject'"));
            Assert.True((long)SQLiteApp.Scalar(db, $"SELECT COUNT(*) FROM Logs WHERE ApplicationName = '{SQLiteApp.AppName}' AND Message LIKE '%licence%'") > 0);
            Assert.Equal(0L, SQLiteApp.Scalar(db, "SELECT COUNT(*) FROM settings"));
            Directory.Delete(directory, true);
        }

        [Theory]
        [InlineData("", HttpStatusCode.BadRequest)]
        [InlineData("missing.db", HttpStatusCode.NotFound)]
        public void Start_without_a_database_file_is_not_initialised_and_the_engine_answers_why(string fileName, HttpStatusCode expected)
        {
            var directory = SQLiteApp.NewDirectory();
            // The empty string tests a missing path; missing.db is a path to a file that does not
            // exist.
            var path = fileName.Length == 0 ? string.Empty : Path.Combine(directory, fileName);

            var app = new SmartApp();
            HttpStatusCode? answer = null;
            // The start raises LicenseExpired rather than returning the status, so the handler
            // calls Verify on the sender to capture it.
            EventHandler refused = (sender, e) => answer = ((ConfigController)sender).Verify(app.Parameters).Status;
            ConfigController.LicenseExpired += refused;
            try
            {
                SQLiteApp.Start(path, null, app);
            }
            finally
            {
                // Removed in finally so the static event keeps no handler from this test.
                ConfigController.LicenseExpired -= refused;
                Directory.Delete(directory, true);
            }

            // An empty path answers 400 and a missing file answers 404.
            Assert.Equal(expected, answer);
            Assert.False(app.IsValidConfig);
            Assert.False(app.IsInitialized);
        }
    }
}
