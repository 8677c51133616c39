/*
 * Hosts caller-supplied work as a Windows service, handing configuration and execution to the
 * MethodConfig and MethodRun delegates. OnStart names the event log source from ini values, logs,
 * and arms a timer. When the timer fires, OnTimer disarms it, runs configuration and then the run
 * step on an STA thread, and stops the service once that work returns or throws. RunServiceThread
 * can also be called directly, where isSimulation skips event log writes. The four-argument
 * constructor is the one that creates the timer OnStart relies on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using VelvaTo.Core.Controllers;

namespace VelvaTo.SQLServer
{
    public class ServiceRunner : ServiceBase
    {

        #region Construtores

        Interfaces.ISmartApp _smartApp;

        private readonly System.Timers.Timer _timer;

        private IContainer components = null;

        public ServiceRunner()
        {
            InitializeComponent();
        }

        public ServiceRunner(string assemblyName, Action<string[]> methodConfig, Action<bool> methodRun, Interfaces.ISmartApp smartApp) : this()
        {
            _smartApp = smartApp;
            AssemblyName = assemblyName;
            MethodConfig = methodConfig;
            MethodRun = methodRun;
            // A 2000 ms interval lets OnStart return right after arming the timer, so the real
            // work begins about two seconds later on a timer thread.
            _timer = new System.Timers.Timer(2000); // 2 seconds   
        }
        #endregion

        #region Propriedades

        /// <summary>
        /// Configure do serviço
        /// </summary>
        public Action<string[]> MethodConfig { get; set; } = null;


        /// <summary>
        /// Execução do serviço
        /// </summary>
        public Action<bool> MethodRun { get; set; } = null;


        /// <summary>
        /// Nome da DLL
        /// </summary>
        public string AssemblyName { get; set; } = null;


        /// <summary>
        /// Entries go to the "VelvaTo.Service" log, but the Source is only set by SetLog, which
        /// must run before any write.
        /// </summary>
        private EventLog ServiceRunnerEventLog { get; set; } = new EventLog("VelvaTo.Service");

        /// <summary>
        /// Informações da empresa
        /// </summary>
        public Dictionary<string, string> CompanyInfo { get; set; } = null;


        public string[] Args { get; set; } = null;

        public bool IsSimulation { get; set; } = false;

        #endregion


        #region OnStart

        /// <summary>
        /// Builds the source as AssemblyName_code_slot from the ini file: assembly "Sync", code
        /// "A1" and slot "3" give "Sync_A1_3". It is registered under the log when missing.
        /// </summary>
        void SetLog()
        {
            var key = IniFileController.GetInstance();
            var SmartAppCode = key.Read(VelvaTo.Core.SmartConsts.IniKeyForAppCode);
            var SmartAppSlot = key.Read(VelvaTo.Core.SmartConsts.IniKeyForAppSlot);
            ServiceRunnerEventLog.Source = this.AssemblyName + "_" + SmartAppCode + "_" + SmartAppSlot;
            if (!EventLog.SourceExists(ServiceRunnerEventLog.Source))
            {
                EventLog.CreateEventSource(ServiceRunnerEventLog.Source, ServiceRunnerEventLog.Log);
            }
        }

        private void witeLog(string Message, EventLogEntryType eventLogEntryType = EventLogEntryType.Information)
        {
            ServiceRunnerEventLog.WriteEntry(Message, eventLogEntryType);
        }

        /// <summary>
        /// Runs the action on a new STA thread and exposes its end through a TaskCompletionSource.
        /// An exception is stored in the task, so Wait rethrows it wrapped in an
        /// AggregateException.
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

        /// <summary>
        /// Blocks the caller until configuration, and the run step when runThread is true, have
        /// finished. With runThread false it only configures.
        /// </summary>
        public void RunServiceThread(Boolean runThread, String[] args, bool runForever, bool isSimulation)
        {
            this.IsSimulation = isSimulation;
            StartSTATask(() =>
            {

                // Simulation skips event log writes, which would otherwise need a source set by
                // SetLog.
                if (!isSimulation)
                {
                    witeLog(VelvaTo.Core.SmartConsts.LogBeginServiceConfigure);
                }

                Console.WriteLine("Lendo Configuração...");

                // configure
                MethodConfig(args);


                if (!isSimulation)
                {
                    witeLog(VelvaTo.Core.SmartConsts.LogEndServiceConfigure);
                }

                // run
                if (runThread)
                {
                    Console.WriteLine("Iniciando Serviço...");
                    // With runForever true, Wait does not return until this delegate does.
                    MethodRun(runForever);

                }

                Console.WriteLine("");

            }).Wait();
        }

        protected override void OnStart(string[] args)
        {
            SetLog();
            witeLog(VelvaTo.Core.SmartConsts.LogServiceInitial, EventLogEntryType.Information);
            this.Args = args;
            _timer.Enabled = true;
            // The handler is attached each time OnStart runs.
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimer);
            _timer.Start();
            witeLog(VelvaTo.Core.SmartConsts.LogServiceFinish, EventLogEntryType.Information);
        }

        private void OnTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer resets itself by default, so it is stopped first; otherwise it would raise
            // Elapsed again every two seconds while the long run is still going.
            _timer.Stop();
            _timer.Enabled = false;
            try
            {
                RunServiceThread(true, Args, true, false);
                // Stopping the service after the work returns means a run step that exits ends the
                // service. An exception is written to the event log and the service is stopped
                // as well.
                this.Stop();
            }
            catch (Exception ex)
            {
                // ToString on the wrapping exception also prints the inner exception thrown by the
                // work.
                witeLog(ex.ToString(), EventLogEntryType.Error);
                this.Stop();
            }
        }
        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion
    }
}
