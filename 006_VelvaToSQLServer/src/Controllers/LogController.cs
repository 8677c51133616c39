/*
 * Configures NLog output for the application and reacts to failures. SetupNLog installs an empty
 * LoggingConfiguration. The DoConfig methods then add rules to it: either a SQL Server Logs table
 * with an optional fatal-error message box and a Sentry target, or a daily text file. The
 * constructor reads Sentry settings from the assembly's config file and, when retention is
 * enabled, starts a timer that purges expired log rows. Registered handlers turn unhandled
 * UI-thread and AppDomain exceptions into Error or Warn entries, depending on whether the
 * exception appears to come from this application's own code.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Windows.Forms;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Windows.Forms;
using VelvaTo.Core.Models.Tables;
using VelvaTo.Core.Models.ViewModels;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Logging;
using VelvaTo.SQLServer.Services;
using VelvaTo.SQLServer.Utilities;
using VelvaTo.SQLServer.Views.Component;

namespace VelvaTo.SQLServer.Controllers
{
    public class LogController
    {
        private readonly ISmartApp _smartApp;
        /// <summary>
        /// These targets are static, so every LogController instance shares them, and each DoConfig
        /// call replaces the earlier reference.
        /// </summary>
        private static DatabaseTarget _databaseTarget;
        private static MessageBoxTarget _messageBoxTarget;
        private static FileTarget _fileTarget;
        private const string JsonLayout = "{\"LogDate\":\"${date}\",\"MachineName\":\"${machinename}\",\"Level\":\"${level}\",\"Message\":\"${message}\",\"Username\":\"${username}\",\"Logger\":\"${logger}\",\"Callsite\":\"${callsite}\",\"Exception\":\"${exception}\"StackTrace\":\"${stacktrace}\"}";
        public static string DefaultProperty = "Email";
        public static string DefaultPropertyValue = "donotreply@noreply.example";

        /// <summary>
        /// The cleanup timer and Sentry both start as soon as the controller exists, before any
        /// DoConfig call has added targets.
        /// </summary>
        public LogController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
            InitDeleteOldLog();
            InitializeSentry();
        }

        private void InitializeSentry()
        {
            try
            {
                // OpenExeConfiguration with a path opens that path plus ".config", so these
                // settings come from the executing assembly's own config file.
                var config = System.Configuration.ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                var dsnSetting = config.AppSettings.Settings["SentryDSN"];
                string dsn = dsnSetting == null ? null : dsnSetting.Value;
                // A missing or empty SentryDSN leaves Sentry uninitialized and only writes an Info
                // entry.
                if (string.IsNullOrEmpty(dsn))
                {
                    _smartApp.Logger.Info("Sentry is disabled - no DSN configured");
                    return;
                }

                var environment = config.AppSettings.Settings["SentryEnvironment"]?.Value ?? "production";
                var sentryDebug = config.AppSettings.Settings["SentryDebug"]?.Value;
                bool debug = string.IsNullOrEmpty(sentryDebug) || bool.Parse(sentryDebug);

                var sampleRateStr = config.AppSettings.Settings["SentrySampleRate"]?.Value;
                // The sample rate defaults to 0.1. Invariant culture makes "0.25" parse the same
                // on machines that use a decimal comma. A malformed value throws, as does a
                // non-boolean SentryDebug, and the catch below leaves Sentry uninitialized.
                double sampleRate = string.IsNullOrEmpty(sampleRateStr) ? 0.1 :
                    double.Parse(sampleRateStr, System.Globalization.CultureInfo.InvariantCulture);

                var entryAssembly = Assembly.GetEntryAssembly();
                // Assembly.GetEntryAssembly can be null when the process was not started from a
                // managed exe, so the app name is used as the project name instead.
                var projectName = entryAssembly != null ? entryAssembly.GetName().Name : _smartApp._appName;

                var sentryConfig = SentryConfiguration.Create(
                    dsn: dsn,
                    projectName: projectName,
                    environment: environment,
                    release: GetApplicationVersion(),
                    sampleRate: sampleRate
                );

                SentryService.GetInstance().Initialize(sentryConfig);
                _smartApp.Logger.Info($"Sentry configured successfully. Configuration: {sentryConfig.ToString()}");
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the failure does not propagate to the
                // constructor.
                _smartApp.Logger.Error($"Failed to initialize Sentry: {ex.Message}");
            }
        }

        private string GetApplicationVersion()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // The release is chosen in order: the app's own version string, then the executing
                // assembly's file version, then "1.0.0". "1.0.0" is also returned if reading the
                // version info throws.
                return !string.IsNullOrEmpty(_smartApp._appVersion) ? _smartApp._appVersion : FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion?.ToString() ?? "1.0.0";
            }
            catch
            {
                return "1.0.0";
            }
        }

        public static void SetupNLog()
        {
            // Replaces whatever configuration NLog already loaded with an empty one. Call this
            // before the DoConfig methods, because they add rules to LogManager.Configuration.
            LogManager.Configuration = new LoggingConfiguration();
        }

        /// <summary>
        /// The interval comes from LogTableRetention.CheckInterval. The field initializer runs
        /// before the constructor body, so the timer exists by the time InitDeleteOldLog is called.
        /// </summary>
        private System.Timers.Timer _deleteOldLogsTimer = new System.Timers.Timer(LogTableRetention.CheckInterval.TotalMilliseconds);
        private System.Timers.Timer DeleteOldLogsTimer { get { return _deleteOldLogsTimer; } set { _deleteOldLogsTimer = value; } }
        private void InitDeleteOldLog()
        {
            if (LogTableRetention.TimerEnabled)
            {
                // The handler is attached only when retention is enabled; otherwise the timer is
                // created but never started.
                DeleteOldLogsTimer.Enabled = true;
                DeleteOldLogsTimer.Elapsed += DeleteOldLogsTimer_Elapsed;
                this.DeleteOldLogsTimer.Start();
            }
        }

        private void DeleteOldLogsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping the timer during the purge keeps a slow delete from overlapping the next
            // tick. DeleteOldLogsIfDue catches its own exceptions, so the timer is restarted even
            // when the purge fails.
            DeleteOldLogsTimer.Stop();
            DeleteOldLogsTimer.Enabled = false;
            bool deleted = DeleteOldLogsIfDue();
            DeleteOldLogsTimer.Enabled = true;
            this.DeleteOldLogsTimer.Start();
        }

        /// <summary>
        /// Builds a database target that inserts one Logs row per event, plus a fatal message box
        /// when displayErrors is set, plus a Sentry target. Rules go into LogManager.Configuration,
        /// so SetupNLog must have run first. Each call adds another set of rules alongside any
        /// added by an earlier call.
        /// </summary>
        public void DoConfigNLogWriteToDatabase(string connectionString)
        {
            _databaseTarget = new DatabaseTarget();
            _databaseTarget.Name = "DatabaseTarget";
            _databaseTarget.DBProvider = "System.Data.SqlClient";
            _databaseTarget.ConnectionString = connectionString;
            _databaseTarget.CommandText = "INSERT INTO Logs( LogDate, ApplicationName, Level, Message, Username, Logger, Callsite, Exception, StackTrace ) VALUES( @LogDate, @ApplicationName, @Level, @Message, @Username, @Logger, @Callsite, @Exception, @StackTrace );";

            // Each parameter is bound by its Name to the @ placeholder of the same name.
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo() { Name = "@LogDate", Layout = "${date:format=s}" });
            // The application name is used as a literal layout, fixed at the moment this method
            // runs.
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo() { Name = "@ApplicationName", Layout = _smartApp._appName ?? "" });
            // Reads the event property named by DefaultProperty, for example
            // ${event-properties:Email}, which the exception handlers set before they log.
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo() { Name = "@Username", Layout = "${event-properties:" + DefaultProperty + "}" });
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo() { Name = "@Level", Layout = "${level}" });
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo() { Name = "@Message", Layout = "${message}" });
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo() { Name = "@Logger", Layout = "" });
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo() { Name = "@Callsite", Layout = "" });
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo() { Name = "@StackTrace", Layout = "" });
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo() { Name = "@Exception", Layout = "${exception}" });

            if (_smartApp.displayErrors)
            {
                _messageBoxTarget = new MessageBoxTarget()
                {
                    Layout = "${level} - ${message} ${callsite}",
                    Caption = _smartApp._appName + " : Critical error on local machine"
                };
                // Only Fatal events reach the message box, and its caption carries the app name.
                LogManager.Configuration.AddRule(LogLevel.Fatal, LogLevel.Fatal, _messageBoxTarget, "*");
            }

            // Through the rule below, Sentry receives Error and Fatal events, with breadcrumb
            // capture switched on for the target.
            var sentryTarget = new SentryNLogTarget
            {
                Name = "SentryTarget",
                MinimumSentryLevel = LogLevel.Error,
                CaptureBreadcrumbs = true
            };
            LogManager.Configuration.AddTarget("SentryTarget", sentryTarget);
            var rule = new LoggingRule("*", LogLevel.Error, sentryTarget);
            LogManager.Configuration.LoggingRules.Add(rule);

            // The database rule covers LogTableRetention.MinLevel through Fatal, so the retention
            // settings also decide which levels are stored.
            LogManager.Configuration.AddRule(LogTableRetention.MinLevel, LogLevel.Fatal, _databaseTarget, "*");
            // Loggers obtained before this call keep their old targets until
            // ReconfigExistingLoggers refreshes them.
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Static and independent of the database setup, but it still needs SetupNLog first because
        /// it adds to LogManager.Configuration.
        /// </summary>
        public static void DoConfigNLogWriteToFile()
        {
            // The relative Logs/ folder resolves against the current working directory, and
            // CreateDirectory does nothing if the folder already exists.
            System.IO.Directory.CreateDirectory("Logs/");

            _fileTarget = new FileTarget();
            _fileTarget.Layout = "${level} - ${message} ${callsite}";
            // ${shortdate} starts a new file each day. The size limit below equals 100 × 1024 ×
            // 1024 bytes.
            _fileTarget.FileName = "Logs/log-${shortdate}.txt";
            _fileTarget.MaxArchiveFiles = 100;                      //100 Files
            _fileTarget.ArchiveAboveSize = 104857600;               //104857600 - 100Megabytes 
            _fileTarget.ArchiveEvery = FileArchivePeriod.Month;
            // Every level from every logger goes to the file.
            LogManager.Configuration.AddRuleForAllLevels(_fileTarget, "*");
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Application.ThreadException receives exceptions thrown on Windows Forms UI threads, and
        /// AppDomain.UnhandledException receives the rest. Calling this twice subscribes twice, so
        /// each exception would be logged twice.
        /// </summary>
        public void RegisterExceptionHandlers()
        {
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Returns whatever LogTableRetention.RunIfDue reports, passing DeleteOldLogs as the work
        /// to run. Any exception that escapes is logged as a warning and reported as false.
        /// </summary>
        public bool DeleteOldLogsIfDue()
        {
            try
            {
                return LogTableRetention.RunIfDue(DeleteOldLogs, _smartApp.Logger);
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Warn(ex, "Failed to delete old logs: " + ex.Message);
                return false;
            }
        }

        public void DeleteOldLogs()
        {
            try
            {
                // Deletion uses the SQL Server dialect through the app's DTO. Any failure is
                // logged at Error level with the first inner message and the stack trace, and is
                // not rethrown, so callers never see it.
                int deletedRows = LogTableRetention.DeleteExpiredRows(_smartApp.DTO, LogTableDialect.SqlServer, _smartApp.Logger);
            }
            catch (Exception ex)
            {
                var errorMsg = $"Message: {ex.Message} Inner: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)} StackTrace: {ex.StackTrace}.";
                _smartApp.Logger.Error(errorMsg);
            }
        }

        /// <summary>
        /// Logs an exception at Error level without throwing. The inner text covers two levels: an
        /// inner message "A" whose own inner message is "B" gives "A -&gt; B", and an empty
        /// second-level message drops the arrow. GetCurrentMethod names this method, so the text
        /// starts "LogController.RegisterError Error: ...".
        /// </summary>
        public void RegisterError(Exception ex)
        {
            try
            {
                var method = MethodBase.GetCurrentMethod();
                var innerMessage = (ex.InnerException != null
                    ? ex.InnerException.Message + (ex.InnerException.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.InnerException.Message) ? " -> " + ex.InnerException.InnerException.Message : string.Empty)
                    : string.Empty) ?? "";
                var errorMsg = method.DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name + " Error: " + ex.Message + " Inner: " + innerMessage + " StackTrace: " + ex.StackTrace + ".";
                _smartApp.Logger.Error(errorMsg);
            }
            catch (Exception)
            {
            }
        }

        private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Exceptions whose text mentions "Thread was being aborted" are ignored entirely.
            if (!e.Exception.ToString().Contains("Thread was being aborted"))
            {
                // Sets the event property that the database target's @Username parameter reads, so
                // these rows carry DefaultPropertyValue.
                _smartApp.Logger.SetProperty(DefaultProperty, DefaultPropertyValue);
                var ex = e.Exception;
                var errorMsg = $"Message: {ex.Message} Inner: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)} StackTrace: {ex.StackTrace}.";
                
                // Only send to Sentry if it's likely our code
                if (ExceptionOriginUtility.IsOwnException(ex))
                {
                    _smartApp.Logger.Error(errorMsg, "Unhandled Exception - NOT INTERCEPTED");
                }
                else
                {
                    // Error entries reach the Sentry rule, which starts at Error. Warn entries do
                    // not, and they reach the database only if LogTableRetention.MinLevel admits
                    // Warn.
                    _smartApp.Logger.Warn("DISCARDED (External library) " + errorMsg);
                }
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Uses the same filtering, property and levels as Application_ThreadException, for
            // exceptions that no Windows Forms handler caught.
            if (!(e.ExceptionObject as Exception).ToString().Contains("Thread was being aborted"))
            {
                _smartApp.Logger.SetProperty(DefaultProperty, DefaultPropertyValue);
                var ex = e.ExceptionObject as Exception;
                var errorMsg = $"Message: {ex.Message} Inner: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)} StackTrace: {ex.StackTrace}.";

                // Only send to Sentry if it's likely our code
                if (ExceptionOriginUtility.IsOwnException(ex))
                {
                    _smartApp.Logger.Error(errorMsg, "Unhandled Exception");
                }
                else
                {
                    // External library - log locally only, don't send to Sentry
                    _smartApp.Logger.Warn("DISCARDED (External library) Occured " + errorMsg);
                }
            }
        }
    }
}
