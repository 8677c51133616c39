/*
 * Hosts a job as a Windows service. OnStart names an event log source from values read through
 * IniFileController, then arms a two-second timer. The timer's first tick runs the MethodConfig
 * and MethodRun delegates on an STA thread and stops the service when they return or throw.
 * RunServiceThread can also be called directly; with isSimulation set it skips event log writes,
 * so it works without a registered source. Service runs must use the four-argument constructor,
 * because only it creates the timer that OnStart enables.
 */
namespace VelvaTo.XD
{
    using VelvaTo.Core.Controllers;
    using VelvaTo.XD.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;


    public class ServiceRunner : ServiceBase
    {

        #region "Variables"

        ISmartApp SmartApp;
        /// <summary>
        /// Runs the job once per OnStart: TimerElapsed stops the timer on its first tick, before
        /// starting the job.
        /// </summary>
        readonly System.Timers.Timer timerInitial;

        #endregion





        #region "Public Properties"

        public Action<string[]> MethodConfig { get; set; }
        public Action<bool> MethodRun { get; set; }
        public string AssemblyName { get; set; }
        public Dictionary<string, string> CompanyInfo { get; set; }
        public string[] Args { get; set; }
        public bool IsSimulation { get; set; }

        #endregion


        #region "Internal Properties"

        /// <summary>
        /// Entries go to the Application log. ConfigEventLog must set Source before WriteToEventLog
        /// is used, which is why RunServiceThread skips logging in simulation mode.
        /// </summary>
        EventLog ServiceRunnerEventLog { get; set; } = new EventLog("Application");

        #endregion








        #region "Constructors"

        public ServiceRunner()
        {
            InitializeComponent();
        }


        public ServiceRunner(string assemblyName, Action<string[]> methodConfig, Action<bool> methodRun, ISmartApp smartApp) : this()
        {
            this.SmartApp = smartApp;
            this.AssemblyName = assemblyName;
            this.MethodConfig = methodConfig;
            this.MethodRun = methodRun;
            this.timerInitial = new System.Timers.Timer(2 * 1000); // Every 2 seconds
        }

        #endregion







        #region "Internal Functions"

        private void ConfigEventLog()
        {
            IniFileController fileController = IniFileController.GetInstance();

            // The source joins the assembly name with the SageProduct and SageCompanyID ini
            // values, so each product and company pair logs under its own source.
            ServiceRunnerEventLog.Source = $"{this.AssemblyName}.{fileController.Read("SageProduct")} - {fileController.Read("SageCompanyID")}";

            if (!EventLog.SourceExists(ServiceRunnerEventLog.Source))
            {
                //An event log source should not be created and immediately used. 
                //There is a latency time to enable the source, it should be created 
                //prior to executing the application that uses the source.
                EventLog.CreateEventSource(ServiceRunnerEventLog.Source, ServiceRunnerEventLog.Log);
            }
        }

        private void WriteToEventLog(string message, EventLogEntryType eventLogEntryType = EventLogEntryType.Information)
        {
            ServiceRunnerEventLog.WriteEntry(message, eventLogEntryType);
        }


        /// <summary>
        /// Runs the action on a new single-threaded apartment thread and exposes the outcome as a
        /// Task. On success the task completes; on failure it holds the thrown exception, which
        /// Wait rethrows wrapped in an AggregateException.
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

        #endregion



        #region "Program Start And Stop"

        public void RunServiceThread(bool runThread, string[] args, bool runForever, bool isSimulation)
        {
            this.IsSimulation = isSimulation;
            // Wait blocks the caller until config finishes and then, when runThread is true, the
            // run delegate; config always runs first.
            StartSTATask(() =>
            {
                if (isSimulation == false) WriteToEventLog("Config start", EventLogEntryType.Information);
                Console.WriteLine("Running config");
                this.MethodConfig(args);
                if (isSimulation == false) WriteToEventLog("Config end", EventLogEntryType.Information);

                if (runThread == true)
                {
                    Console.WriteLine("Running method");
                    this.MethodRun(runForever);
                }

                Console.WriteLine("Finish");
            }).Wait();
        }

        protected override void OnStart(string[] args)
        {
            ConfigEventLog();
            WriteToEventLog("Service OnStart start", EventLogEntryType.Information);

            this.Args = args;

            //Start brain
            timerInitial.Enabled = true;
            timerInitial.Elapsed += new ElapsedEventHandler(this.TimerElapsed);
            timerInitial.Start();

            WriteToEventLog("Service OnStart end", EventLogEntryType.Information);
        }

        /// <summary>
        /// Stopping the timer first keeps later ticks from starting the job again while
        /// RunServiceThread blocks this thread. Either way the service then stops itself, and a
        /// failure is logged with the full exception text, including the AggregateException from
        /// the task wait.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            this.timerInitial.Stop();
            this.timerInitial.Enabled = false;

            try
            {
                // Passes runForever as true and simulation as false, so event log entries are
                // written around config.
                RunServiceThread(true, this.Args, true, false);

                Stop();
            }
            catch (Exception ex)
            {
                WriteToEventLog(ex.ToString(), EventLogEntryType.Error);
                Stop();
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region private void InitializeComponent()

        private IContainer components = null;



        private void InitializeComponent()
        {
        }
        #endregion

        #endregion
    }
}
