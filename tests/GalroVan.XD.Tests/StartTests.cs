/*
 * Runs the built XD service in a temporary folder of its own under mono-service, against a fresh
 * database created by XdApp.NewDatabase and named in an ini beside the exe. Output is collected
 * until the runner prints "Finish", then the process is killed. The test then checks the output,
 * every .log file in the folder, and rows the start wrote to the database. The finally block drops
 * the database and deletes the folder whether the asserts pass or not.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using VelvaTo.Core.Controllers;
using Xunit;

namespace GalroVan.XD.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The built service in a folder of its own with its ini beside it, run by mono-service until
        /// its runner prints "Finish" (or a minute passes). Under mono-service the runner's own Stop
        /// does not end the process (it waits for a signal), so the test ends it.
        /// </summary>
        [Fact]
        public void Mono_service_runs_Init_on_the_XD_company_and_stops_where_the_licence_check_refuses()
        {
            var database = XdApp.NewDatabase();
            // The database name also names the folder, so one run's files and data go together.
            var directory = Path.Combine(Path.GetTempPath(), database);
            try
            {
                Directory.CreateDirectory(directory);
                // The service's assemblies are in this test's output beside its own.
                var exe = Path.GetFileName(typeof(SelfHost.Program).Assembly.Location);
                // Copies every dll and every file whose name begins with the exe's file name, such
                // as its config.
                foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || Path.GetFileName(f).StartsWith(exe)))
                    File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
                XdApp.WriteIni(new IniFileController(Path.Combine(directory, XdApp.AppName + ".ini")), database, directory);

                // --no-daemon keeps the service in the foreground so its standard output can be
                // read. The lock file and the working directory both stay inside the folder.
                var start = new ProcessStartInfo("mono-service", $"--no-daemon -l:\"{directory}/service.lock\" -d:\"{directory}\" \"{directory}/{exe}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                var output = new StringBuilder();
                using (var finished = new ManualResetEventSlim())
                using (var process = Process.Start(start))
                {
                    process.OutputDataReceived += (sender, e) =>
                    {
                        lock (output) output.AppendLine(e.Data);
                        // A null line marks the end of the output stream, so the wait also ends if
                        // the process exits without printing "Finish".
                        if (e.Data == null || e.Data.Contains("Finish")) finished.Set();
                    };
                    process.BeginOutputReadLine();
                    // The result of the wait is not checked; the asserts below show whether
                    // "Finish" arrived.
                    finished.Wait(TimeSpan.FromMinutes(1));
                    // The runner waits for a signal instead of exiting, so the test ends the
                    // process itself.
                    if (!process.HasExited) process.Kill();
                    process.WaitForExit(10000);
                }

                Assert.Contains("Running config", output.ToString());
                Assert.Contains("Finish", output.ToString());
                var log = string.Join("\n", Directory.GetFiles(directory, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
                Assert.Contains("No active JaldaZo license for " + XdApp.AppName, log);
                Assert.Contains("InitXD Completed", log);
                // ExecuteScalar's count comes back as an object, so it is converted before the
                // comparison.
                Assert.True(Convert.ToInt64(XdApp.Execute(database, $"SELECT COUNT(*) FROM UX_SD_Logs WHERE Key1 = '{XdApp.AppName}' AND Value LIKE '%No active JaldaZo license%'")) > 0);
                Assert.Equal(XdApp.AppName, XdApp.Execute(database, "SELECT ProjectName FROM UX_SD_Projects WHERE ID = 6"));
            }
            finally
            {
                // IF EXISTS keeps the cleanup from throwing when the start never created the
                // database.
                XdApp.Execute(null, "DROP DATABASE IF EXISTS " + database);
                // An IOException while deleting is ignored so that it cannot hide the test's own
                // result.
                try { Directory.Delete(directory, true); } catch (IOException) { }
            }
        }
    }
}
