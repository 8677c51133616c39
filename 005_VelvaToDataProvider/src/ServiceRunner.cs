/*
 * Hosts the configuration and run delegates as a Windows service. OnStart names an event log
 * source from INI values, stores the start arguments and arms a two-second timer. When it fires,
 * the timer is stopped and RunServiceThread runs MethodConfig and then MethodRun on a dedicated
 * STA thread, waiting for both. The service then stops itself, and any failure is logged first.
 * RunServiceThread can also be called directly with isSimulation true, which skips every event log
 * write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace VelvaTo.DataProvider
{
    public partial class ServiceRunner : ServiceBase
    {
        /// <summary>
        /// Created only by the three-argument constructor, which OnStart relies on; the
        /// parameterless constructor leaves it null.
        /// </summary>
        private readonly System.Timers.Timer timerInitial;
        public Action<string[]> MethodConfig { get; set; }
        public Action<bool> MethodRun { get; set; }
        /// <summary>
        /// Writes go to the Application log under the source that ConfigEventLog assigns, so
        /// ConfigEventLog must run before the first write.
        /// </summary>
        private EventLog ServiceRunnerEventLog { get; set; } = new EventLog("Application");
        public string AssemblyName { get; set; }
        public Dictionary<string, string> CompanyInfo { get; set; }
        public string[] Args { get; set; }
        public bool IsSimulation { get; set; }

        public ServiceRunner()
        {
            InitializeComponent();
        }

        public ServiceRunner(string assemblyName, Action<string[]> methodConfig, Action<bool> methodRun) : this()
        {
            AssemblyName = assemblyName;
            MethodConfig = methodConfig;
            MethodRun = methodRun;

            // The 2000 ms delay lets OnStart return to the service control manager before the
            // long-running work begins on the timer's callback.
            timerInitial = new System.Timers.Timer(2000d);
        }

        private void ConfigEventLog()
        {
            var iniFileController = Core.Controllers.IniFileController.GetInstance();
            var database = iniFileController.Read("Database");
            var databaseType = iniFileController.Read("DatabaseType");

            // For example, assembly "App", Database "Main" and DatabaseType "SQLite" give the
            // source "App.Main - SQLite". Empty INI values still produce a name, such as "App. -
            // ".
            ServiceRunnerEventLog.Source = $"{AssemblyName}.{database} - {databaseType}";
            if (!EventLog.SourceExists(ServiceRunnerEventLog.Source))
            {
                EventLog.CreateEventSource(ServiceRunnerEventLog.Source, ServiceRunnerEventLog.Log);
            }
        }

        private void WriteToEventLog(string message, EventLogEntryType eventLogEntryType = EventLogEntryType.Information)
        {
            ServiceRunnerEventLog.WriteEntry(message, eventLogEntryType);
        }

        /// <summary>
        /// Runs the action on a new single-threaded-apartment thread, which Windows Forms UI
        /// requires, and returns a task that completes when the action ends or faults with its
        /// exception.
        /// </summary>
        public Task StartSTATask(Action action)
        {
            var tcs = new TaskCompletionSource<object>();
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(new object());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        public void RunServiceThread(
            bool runThread,
            string[] args,
            bool runForever,
            bool isSimulation)
        {
            IsSimulation = isSimulation;
            // Wait blocks the caller until configuration and run both finish, and an exception
            // from either is rethrown wrapped in an AggregateException.
            StartSTATask(() =>
            {
                if (!isSimulation)
                {
                    WriteToEventLog("Config start", EventLogEntryType.Information);
                }
                Console.WriteLine($"Running config");
                // Configuration always runs before the run method, and the run method is skipped
                // when runThread is false.
                MethodConfig(args);

                if (!isSimulation)
                {
                    WriteToEventLog("Config end", EventLogEntryType.Information);
                }
                if (runThread)
                {
                    Console.WriteLine($"Running method");
                    MethodRun(runForever);
                }
                Console.WriteLine($"Finish");
            }).Wait();
        }

        protected override void OnStart(string[] args)
        {
            ConfigEventLog();
            WriteToEventLog("Service OnStart start", EventLogEntryType.Information);
            Args = args;
            timerInitial.Enabled = true;
            timerInitial.Elapsed += new ElapsedEventHandler(TimerElapsed);
            timerInitial.Start();
            WriteToEventLog("Service OnStart end", EventLogEntryType.Information);
        }

        void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The timer would keep firing every two seconds, so it is stopped first to make the
            // start-up work run exactly once.
            timerInitial.Stop();
            timerInitial.Enabled = false;
            try
            {
                // The service path always runs the method, passes the stored start arguments, asks
                // it to run forever and writes to the event log; Stop follows only when MethodRun
                // returns.
                RunServiceThread(true, Args, true, false);
                Stop();
            }
            catch (Exception ex)
            {
                // The full exception text, including any inner exceptions from the
                // AggregateException, is logged before the service stops itself.
                WriteToEventLog(ex.ToString(), EventLogEntryType.Error);
                Stop();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
