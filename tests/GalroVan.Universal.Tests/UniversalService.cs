using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using GalroVan.Universal.SelfHost;
using VelvaTo.Core.Controllers;
using VelvaTo.SQLServer.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalroVan.Universal.Tests
{
    /// <summary>
    /// The service's start run in this process as the service runs it (Program.Config on an ini
    /// naming a SQLite file), and an in-memory Web API over the controllers the service serves.
    /// </summary>
    public sealed class UniversalService : IDisposable
    {
        public const string AppName = "SmartCashless API v2";

        public UniversalService()
        {
            Directory = NewDirectory();
            DbPath = CreateDatabase(Directory);
            var ini = IniFileController.GetInstance();
            ini.Write("DatabaseType", "SQLite");
            ini.Write("PathToDatabase", DbPath);
            ini.Write("ApiNamespaces", "KEY1;;KEY2;");
            Program.Config(new string[0]);
            App = Shared.SmartApp;

            var configuration = new HttpConfiguration();
            configuration.Services.Replace(typeof(IAssembliesResolver), new SiblingAssemblyExclusionResolver(typeof(VelvaTo.SQLite.SmartApp).Assembly));
            configuration.MapHttpAttributeRoutes();
            configuration.EnsureInitialized();
            Client = new HttpClient(new HttpServer(configuration)) { BaseAddress = new Uri("http://localhost/") };
        }

        public string Directory { get; }
        public string DbPath { get; }
        public VelvaTo.Core.Interfaces.ISmartApp App { get; }
        public HttpClient Client { get; }

        public static string NewDirectory()
        {
            var directory = Path.Combine(Path.GetTempPath(), "universal-tests-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(directory);
            return directory;
        }

        public static string CreateDatabase(string directory, string name = "app.db")
        {
            var path = Path.Combine(directory, name);
            using (var connection = new SQLiteConnection("Data Source=" + path)) connection.Open();
            return path;
        }

        public static object Scalar(string dbPath, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + dbPath))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            Client.Dispose();
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition(nameof(UniversalService))]
    public class UniversalServiceCollection : ICollectionFixture<UniversalService>
    {
    }

    /// <summary>
    /// A folder holding the service as it is built (the test output holds the exe and what it needs),
    /// where the exe runs in a process of its own with its ini beside it.
    /// </summary>
    public sealed class ServiceFolder : IDisposable
    {
        public const string Exe = "SmartCashless API v2.exe";

        public ServiceFolder()
        {
            Directory = UniversalService.NewDirectory();
            foreach (var file in new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).GetFiles())
            {
                if (file.Name.StartsWith(Path.GetFileNameWithoutExtension(Exe)) || file.Extension == ".config")
                    file.CopyTo(Path.Combine(Directory, file.Name));
                else
                    Process.Start("ln", $"-s \"{file.FullName}\" \"{Path.Combine(Directory, file.Name)}\"").WaitForExit();
            }
        }

        public string Directory { get; }
        public string IniPath => Path.Combine(Directory, "SmartCashless API v2.ini");
        public string ExeConfigPath => Path.Combine(Directory, Exe + ".config");

        /// <summary>
        /// Runs mono-service's program on the exe (its shell wrapper splits the name at the space) and
        /// ends the process once the runner prints <paramref name="until"/> ("Finish"; with
        /// <paramref name="whileRunning"/> called first), or after a minute: under mono-service
        /// the service's Stop() only calls OnStop, the host waits for a signal.
        /// </summary>
        public string RunService(string arguments = "", string until = "Finish", Action whileRunning = null)
        {
            var monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            // mono-service will not start while its lock file names a process (a killed run leaves it).
            var lockFile = Path.Combine(Directory, "lock");
            File.Delete(lockFile);
            var start = new ProcessStartInfo("mono", $"\"{monoService}\" -l:\"{lockFile}\" \"{Path.Combine(Directory, Exe)}\" {arguments}")
            {
                WorkingDirectory = Directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                var output = new System.Text.StringBuilder();
                var finished = new ManualResetEventSlim();
                process.OutputDataReceived += (sender, e) =>
                {
                    lock (output) output.AppendLine(e.Data);
                    if (e.Data == until) finished.Set();
                };
                process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                try
                {
                    if (finished.Wait(TimeSpan.FromMinutes(1))) whileRunning?.Invoke();
                }
                finally
                {
                    if (!process.HasExited) process.Kill();
                    process.WaitForExit();
                }
                lock (output) return output.ToString();
            }
        }

        /// <summary>Runs the exe with plain mono: exit code, standard output and error.</summary>
        public (int Code, string Out, string Error) Run(string arguments)
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(Directory, Exe)}\" {arguments}")
            {
                WorkingDirectory = Directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }

        public void Dispose()
        {
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }
}
