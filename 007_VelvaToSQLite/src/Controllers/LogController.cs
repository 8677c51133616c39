/*
 * Configures NLog so log events go to a SQLite Logs table, a daily text file, Sentry and, for
 * fatal events, a message box. It also deletes old log rows on a timer and sends unhandled
 * exceptions into the application logger. The constructor starts the timer and reads the Sentry
 * settings from the executable's config file. SetupNLog replaces LogManager.Configuration with an
 * empty one, so it has to run before DoConfigNLogWriteToDatabase and DoConfigNLogWriteToFile,
 * which add their targets to that configuration. Calling it afterwards discards those targets.
 */
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;
using NLog.Windows.Forms;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.Interfaces;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Data.SQLite;
using SmartSettings.Common;
using System.Timers;
using System.Linq;
using VelvaTo.Core;
using System.Globalization;
using VelvaTo.SQLite.Logging;
using VelvaTo.SQLite.Services;

namespace VelvaTo.SQLite.Controllers
{
    public class LogController
    {
        private readonly ISmartApp _smartApp;
        /// <summary>
        /// Static, so every LogController instance and the static file setup share these targets,
        /// and a later configuration call replaces the reference held here.
        /// </summary>
        private static DatabaseTarget _databaseTarget;
        private static MessageBoxTarget _messageBoxTarget;
        private static FileTarget _fileTarget;
        private const string _jsonLayout = "{\"LogDate\":\"${date}\",\"MachineName\":\"${machinename}\",\"Level\":\"${level}\",\"Message\":\"${message}\",\"Username\":\"${username}\",\"Logger\":\"${logger}\",\"Callsite\":\"${callsite}\",\"Exception\":\"${exception}\"StackTrace\":\"${stacktrace}\"}";

        public LogController(ISmartApp smartApp)
        {
            _smartApp = smartApp;    
            DisableEnableDeleteOldLogsTimerScheduler();
            DoConfigSentry();
        }

        /// <summary>
        /// The database target builds its correlation-id layout from this name, and both exception
        /// handlers set this property to DefaultPropertyValue before logging, so renaming it
        /// changes both places.
        /// </summary>
        public static string DefaultProperty = "CorrelationId";
        public static string DefaultPropertyValue = "N/A";

        /// <summary>
        /// The interval comes from LogTableRetention.CheckInterval when the instance is built. The
        /// timer only runs if DisableEnableDeleteOldLogsTimerScheduler finds retention enabled.
        /// </summary>
        private System.Timers.Timer _DeleteOldLogsTimer = new System.Timers.Timer(LogTableRetention.CheckInterval.TotalMilliseconds);
        private System.Timers.Timer DeleteOldLogsTimer { get => _DeleteOldLogsTimer; set => _DeleteOldLogsTimer = value; }
        /// <summary>
        /// When LogTableRetention.TimerEnabled is false the timer is never started or subscribed,
        /// and old rows are deleted only through explicit calls to DeleteOldLogsIfDue or
        /// DeleteOldLogs.
        /// </summary>
        private void DisableEnableDeleteOldLogsTimerScheduler()
        {
            if (LogTableRetention.TimerEnabled)
            {
                DeleteOldLogsTimer.Enabled = true;
                DeleteOldLogsTimer.Elapsed += new ElapsedEventHandler(DeleteOldLogsTimerElapsed);
                DeleteOldLogsTimer.Start();
            }
        }


        /// <summary>
        /// Any exception from reading or parsing the settings is caught and logged as an error, and
        /// in that case SentryService is never initialized.
        /// </summary>
        private void DoConfigSentry()
        {
           try
            {
                //scope for configured configs
                Configuration configConfiguration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                // A missing or empty SentryDSN stops the setup here, leaving Sentry uninitialized
                // with only an info message.
                var sentryDQn = configConfiguration.AppSettings.Settings["SentryDSN"]?.Value;
               if (string.IsNullOrEmpty(sentryDQn))
                {
                    _smartApp.Logger.Info("Sentry DSN not found! Sentry error logging is not available.");
                    return;
                }

                // The fallback applies only when the key is absent; a key present with an empty
                // value keeps the empty string.
                var environment = configConfiguration.AppSettings.Settings["SentryEnvironment"]?.Value ?? "production";
                var sentryEnabledStr = configConfiguration.AppSettings.Settings["SentryEnabled"]?.Value;
                // A missing or empty SentryEnabled means enabled. Text other than "true" or
                // "false" (case-insensitive) makes bool.Parse throw, which lands in the catch
                // below.
                var sentryEnabled = string.IsNullOrEmpty(sentryEnabledStr) || bool.Parse(sentryEnabledStr);
                var sampleRateStr = configConfiguration.AppSettings.Settings["SentrySampleRate"]?.Value;
                // Parsed with the invariant culture, so "0.25" means a quarter on every machine
                // locale. Without the key the rate is 0.1.
                var sampleRate = string.IsNullOrEmpty(sampleRateStr) ? 0.1 : double.Parse(sampleRateStr, CultureInfo.InvariantCulture);

                //scope for variables required
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                // GetEntryAssembly can be null when the code is hosted from unmanaged code, so the
                // application's own name is used then.
                var appName = entryAssembly != null ? entryAssembly.GetName().Name : _smartApp._appName;
                SentryConfiguration sentryConfiguration = SentryConfiguration.Create(sentryDQn, appName, environment, GetAppVersion(), sampleRate, sentryEnabled, null, null, null,null, null);

                // The configuration is handed to the process-wide SentryService singleton; the
                // NLog Sentry target added later is a separate object.
                SentryService.GetInstance().Initialize(sentryConfiguration);

                _smartApp.Logger.Info((string.Format("Sentry error logging configured! Options: {0}", sentryConfiguration.ToString())));

            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error(string.Format("Sentry error handling initialization failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Prefers the version set on the application object. Otherwise it reads the file version
        /// of this assembly and returns "unknown" when that is null or the lookup throws.
        /// </summary>
        private string GetAppVersion()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                return !string.IsNullOrEmpty(_smartApp._appVersion) ? _smartApp._appVersion : FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion?.ToString() ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }


        public static void SetupNLog()
        {
            // Assigning a new, empty configuration drops every target and rule registered before,
            // including those from DoConfigNLogWriteToDatabase and DoConfigNLogWriteToFile.
            var config = new LoggingConfiguration(); //New = clean logging
            LogManager.Configuration = config;
        }


        /// <summary>
        /// Adds the SQLite database target for levels from LogTableRetention.MinLevel up to Fatal,
        /// a Sentry target for Error and above and, when displayErrors is set, a message box for
        /// Fatal only, all for every logger name. It then reconfigures loggers that already exist.
        /// </summary>
        public void DoConfigNLogWriteToDatabase(string connectionString)
        {
            //create target
            _databaseTarget = new DatabaseTarget()
            {
                Name = "dbTarget",
                DBProvider = "System.Data.SQLite.SQLiteConnection, System.Data.SQLite",
                ConnectionString = connectionString,

                CommandText = @"insert into [Logs] 
                ([ApplicationName], [LogJson], [Message], [Username], [Logger], [Callsite], [Exception], [StackTrace], [Elapsed], [ApplicationVersion], [CorrelationId])
                values (@applicationName, @logJson, @message, @username, @logger, @callSite, @exception, @stackTrace, @elapsed, @applicationVersion, @correlationId);"
            };


            //-------------------------------------------------------------MAIN-------------------------------------------------------------
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@applicationName", _smartApp._appName ?? ""));
            // The layout text is built from DefaultProperty, so with the default it reads
            // "${CorrelationId}".
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@correlationId", "${" + DefaultProperty + "}"));
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@message", "${message}"));
            // Only application name, correlation id, message and application version carry values.
            // The remaining columns are written as empty strings for every row.
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@username", ""));
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@logger", ""));
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@callSite", ""));
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@exception", ""));
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@logJson", ""));
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@stackTrace", ""));
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@elapsed", ""));
            // Application name and version are fixed text captured now, so changing them on
            // _smartApp later does not affect rows written afterwards.
            _databaseTarget.Parameters.Add(new DatabaseParameterInfo("@applicationVersion", _smartApp._appVersion ?? ""));

            if (_smartApp.displayErrors)
            {
                _messageBoxTarget = new MessageBoxTarget()
                {
                    Layout = "${message}",
                    Caption = _smartApp._appName + ": Error"
                };
                // Only Fatal events raise a message box; errors below Fatal reach the database and
                // Sentry but are never shown.
                LogManager.Configuration.AddRule(LogLevel.Fatal, LogLevel.Fatal, _messageBoxTarget, "*");
            }

            var sentryTarget = new SentryNLogTarget()
            {
                Name = "sentryTarget",
                MinimumSentryLevel = LogLevel.Error,
                CaptureBreadcrumbs = true
            };

            LogManager.Configuration.AddTarget("sentryTarget", sentryTarget);
            // Matches every logger from Error upwards.
            var sentryRule = new LoggingRule("*", LogLevel.Error, sentryTarget);
            LogManager.Configuration.LoggingRules.Add(sentryRule);

            //apply config on all rules
            LogManager.Configuration.AddRule(LogTableRetention.MinLevel, LogLevel.Fatal, _databaseTarget, "*");

            // Loggers created before this call keep their old rule set until reconfigured, so
            // without this they would not write to the new targets.
            LogManager.ReconfigExistingLoggers();
        }


        /// <summary>
        /// Writes every level from every logger to a text file under Logs relative to the current
        /// working directory, one file per day from ${shortdate}.
        /// </summary>
        public static void DoConfigNLogWriteToFile()
        {
            // CreateDirectory does nothing if the folder already exists, so repeated calls are
            // harmless.
            DirectoryInfo directoryInfo = Directory.CreateDirectory("Logs/");

            _fileTarget = new FileTarget();
            _fileTarget.Layout = "${message}";
            _fileTarget.FileName = "Logs/${shortdate}.txt";
            // Keeps at most 100 archive files. A file is archived once it passes 104857600 bytes
            // or a month has passed.
            _fileTarget.MaxArchiveFiles = 100;
            _fileTarget.ArchiveAboveSize = 104857600; //100MB
            _fileTarget.ArchiveEvery = FileArchivePeriod.Month;

            LogManager.Configuration.AddRuleForAllLevels(_fileTarget, "*");

            LogManager.ReconfigExistingLoggers();
        }


        /// <summary>
        /// Each call adds another subscription, so calling it twice logs every unhandled exception
        /// twice.
        /// </summary>
        public void RegisterExceptionHandlers()
        {
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException); //Catch form thread exception
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException); //Catch unhandled non-form exception
        }


        /// <summary>
        /// Delete old entries in Log table
        /// </summary>
        /// <returns>True if optimization ran</returns>
        public bool DeleteOldLogsIfDue()
        {
            try
            {
                // DeleteOldLogs is passed as the action and RunIfDue decides whether it runs; the
                // returned bool is passed through. DeleteOldLogs catches its own exceptions, so
                // this catch only sees failures raised by RunIfDue itself.
                return LogTableRetention.RunIfDue(new Action(DeleteOldLogs), _smartApp.Logger);
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Warn(ex, "Failed to optimize Log table: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The row count or result from DeleteExpiredRows is discarded. A failure is logged as an
        /// error with its first inner message and stack trace instead of being rethrown.
        /// </summary>
        public void DeleteOldLogs()
        {
            try
            {
                _ = LogTableRetention.DeleteExpiredRows(_smartApp.DTO, LogTableDialect.Sqlite, _smartApp.Logger);
            }
            catch (Exception ex)
            {
                string errorMessage = "Error: " + ex.Message + ". Inner: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". Stacktrace: " + ex.StackTrace + ".";
                _smartApp.Logger.Error(errorMessage);
            }
        }


        /// <summary>
        /// Registers an error message to the centralized logging system
        /// </summary>
        /// <param name="ex">The exception/error message to be logged</param>
        public void RegisterError(Exception ex)
        {
            // A null ex or a failing logger throws inside this try, and the exception is swallowed
            // so error reporting never raises errors of its own.
            try
            {
                var methodInfo = MethodBase.GetCurrentMethod();
                // Joins the first and second inner messages with "; ". Example: outer "A", inner
                // "B", its inner "C" gives "Inner: B; C"; with no inner exception the part after
                // "Inner: " is empty.
                var innerException = (ex.InnerException != null ? ex.InnerException.Message : string.Empty) +
                (ex.InnerException?.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.InnerException.Message) ? "; " + ex.InnerException.InnerException.Message : string.Empty);

                // GetCurrentMethod refers to this method, so the prefix always reads
                // "LogController.RegisterError() - " whatever threw the exception.
                string errorMessage = methodInfo.DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name + "() - " + ex.Message
                    + ". Inner: " + innerException + ". Stacktrace: " + ex.StackTrace + ".";

                _smartApp.Logger.Error(errorMessage);
            }
            catch (Exception)
            {
                //no event log, so do nothing
            }
        }

        /// <summary>
        /// Stops the timer while the deletion runs so the next tick cannot start a second run
        /// during a slow one. Restarting afterwards makes the next check come a full interval after
        /// this run ends.
        /// </summary>
        private void DeleteOldLogsTimerElapsed(object sender, ElapsedEventArgs e)
        {
            DeleteOldLogsTimer.Stop();
            DeleteOldLogsTimer.Enabled = false;

            var result = DeleteOldLogsIfDue();

            DeleteOldLogsTimer.Enabled = true;
            DeleteOldLogsTimer.Start();
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Exceptions whose text contains this exact message are ignored entirely: nothing is
            // logged.
            if (!e.Exception.ToString().Contains("The highlights return nothing on call menu of grid control."))
            {
                // Resets the correlation property so this entry carries "N/A" rather than a value
                // left over from earlier logging.
                _smartApp.Logger.SetProperty(DefaultProperty, DefaultPropertyValue);

                var ex = e.Exception;
                var errorMessage = "Error: " + ex.Message + ". Inner: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". Stacktrace: " + ex.StackTrace + ".";

                // Exceptions that ExceptionOriginUtility counts as the application's own are
                // logged as errors, so they reach Sentry and the database; the rest go out as
                // warnings, below Sentry's Error threshold.
                if (VelvaTo.Core.Utilities.ExceptionOriginUtility.IsOwnException(ex))
                {
                    _smartApp.Logger.Error(errorMessage, "Application_ThreadException()");                    
                }
                else
                {
                    _smartApp.Logger.Warn("ThreadException from 3rd party component - logged as warning only: " + errorMessage);
                }
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The as-cast yields null when the thrown object is not an Exception.
            var ex = e.ExceptionObject as Exception;

            // Uses the same message filter, property reset and own-versus-third-party split as the
            // thread-exception handler.
            if (!ex.ToString().Contains("The highlights return nothing on call menu of grid control."))
            {
                _smartApp.Logger.SetProperty(DefaultProperty, DefaultPropertyValue);

                var errorMessage = "Error: " + ex.Message + ". Inner: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". Stacktrace: " + ex.StackTrace + ".";

                if (VelvaTo.Core.Utilities.ExceptionOriginUtility.IsOwnException(ex))
                {
                    _smartApp.Logger.Error(errorMessage, "CurrentDomain_UnhandledException()");
                }
                else
                {
                    _smartApp.Logger.Warn("UnhandledException from 3rd party component - logged as warning only: " + errorMessage);
                }
            }
        }
    }
}
