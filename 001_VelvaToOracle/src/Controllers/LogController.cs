/*
 * Sets up NLog output for the application and keeps the log table trimmed. The constructor starts
 * a retention timer whose ticks go through DeleteOldLogsIfDue to LogTableRetention, and it reads
 * the Sentry settings from the app config. Callers run SetupNLog first, because it installs the
 * empty LoggingConfiguration that DoConfigNLogWriteToDatabase and DoConfigNLogWriteToFile then add
 * targets and rules to. The targets and the ProcessHash property name and value are static, so
 * every instance shares them. RegisterExceptionHandlers sends unhandled UI-thread and AppDomain
 * exceptions to the logger, as errors or warnings depending on where they came from.
 */
using VelvaTo.Core.Utilities;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Oracle.Logging;
using VelvaTo.SQLServer.Logging;
using VelvaTo.SQLServer.Services;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using NLog.Windows.Forms;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;
using System.Configuration;
using System.Globalization;

namespace VelvaTo.Oracle.Controllers
{
    public class LogController
    {
        private ISmartApp _smartApp;

        public LogController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
            // The timer must exist before DeleteOldLogsTimerInitializer runs, because that method
            // works through the DeleteOldLogsTimer property; the interval is CheckInterval
            // converted to milliseconds.
            _deleteOldLogsTimer = new System.Timers.Timer(LogTableRetention.CheckInterval.TotalMilliseconds);

            DeleteOldLogsTimerInitializer();
            SentryLoggingServiceInit();
        }

        /// <summary>
        /// The exception handlers set this as a logger property, and the database target's Key2 is
        /// built from it, giving "ProcessHash=default;" with these values.
        /// </summary>
        public static string DefaultProperty = "ProcessHash";
        public static string DefaultPropertyValue = "default";

        private static Target _wrapper;
        private static MessageBoxTarget _messageBoxTarget;
        private static FileTarget _fileTarget;
        /// <summary>
        /// NLog fills in each ${...} renderer per event, and the database, message box and file
        /// targets all use this same layout.
        /// </summary>
        private const string Layout = "{\"LogDate\":\"${date}\",\"MachineName\":\"${machinename}\",\"Level\":\"${level}\",\"Message\":\"${message}\",\"Username\":\"${username}\",\"Logger\":\"${logger}\",\"Callsite\":\"${callsite}\",\"Exception\":\"${exception}\",\"StackTrace\":\"${stacktrace}\"}";

        private System.Timers.Timer _deleteOldLogsTimer;
        private System.Timers.Timer DeleteOldLogsTimer { get => _deleteOldLogsTimer; set => _deleteOldLogsTimer = value; }

        private void DeleteOldLogsTimerInitializer()
        {
            // When retention is disabled the timer is created but never started, so nothing is
            // deleted automatically; DeleteOldLogsIfDue can still be called directly.
            if (LogTableRetention.TimerEnabled)
            {
                DeleteOldLogsTimer.Enabled = true;
                DeleteOldLogsTimer.Elapsed += new ElapsedEventHandler(ElapsedEventHandler);
                DeleteOldLogsTimer.Start();
            }
        }

        private void SentryLoggingServiceInit()
        {
            try
            {
                // OpenExeConfiguration with a path reads the .config file of that assembly, which
                // is not necessarily the host process's config.
                var configs = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                var dsnString = configs.AppSettings.Settings["SentryDSN"]?.Value;

                // Without a DSN, Sentry stays uninitialized, although DoConfigNLogWriteToDatabase
                // still adds its Sentry target.
                if (string.IsNullOrEmpty(dsnString))
                {
                    _smartApp.Logger.Info("SentryDSN is not found in the appSettings. Sentry will not be configured.");
                    return;
                }

                var environment = configs.AppSettings.Settings["SentryEnvironment"]?.Value ?? "PROD";
                var captureUnhandledExceptionsString = configs.AppSettings.Settings["SentryCaptureUnhandledExceptions"]?.Value;
                // A missing or empty value means true; any other text goes through bool.Parse, so
                // a value such as "yes" throws and the catch below leaves Sentry uninitialized.
                var captureUnhandledExceptions = string.IsNullOrEmpty(captureUnhandledExceptionsString) || bool.Parse(captureUnhandledExceptionsString);
                var tracesSampleRateString = configs.AppSettings.Settings["SentryTracesSampleRate"]?.Value;
                // A missing value means 0.1; the invariant culture reads "0.25" as 0.25 even where
                // the system uses a decimal comma.
                var tracesSampleRate = string.IsNullOrEmpty(tracesSampleRateString) ? 0.1 : double.Parse(tracesSampleRateString, CultureInfo.InvariantCulture);

                // GetEntryAssembly can return null, and in that case the application's configured
                // name is used.
                string name = Assembly.GetEntryAssembly() is { } assembly ? assembly.GetName().Name : _smartApp._appName;

                var sentryConfig = SentryConfiguration.Create(dsnString, name, environment, GetAppVersion(), tracesSampleRate, captureUnhandledExceptions);

                SentryService.GetInstance().Initialize(sentryConfig);
                _smartApp.Logger.Info($"Sentry logging service initialized: {sentryConfig.ToString()}.");
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error($"Error initializing Sentry logging service: {ex.Message}.");
            }
        }

        private string GetAppVersion()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                // The version set on the app comes first, then the executing assembly's file
                // version, then an empty string; any exception also returns an empty string, so
                // Sentry setup goes on.
                return !string.IsNullOrEmpty(_smartApp._appVersion) ? _smartApp._appVersion : FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion?.ToString() ?? "";
            }
            catch
            {
                return "";
            }
        }

        public static void SetupNLog()
        {
            // Replaces any existing configuration and drops the targets added before it; the
            // DoConfig methods add to LogManager.Configuration, so this must run before them.
            LogManager.Configuration = new LoggingConfiguration();
        }

        public void DoConfigNLogWriteToDatabase()
        {
            // The async wrapper lets logging calls return without waiting on the database; once
            // 10000 events are queued, overflow is discarded instead of blocking the caller.
            _wrapper = new AsyncTargetWrapper
            {
                WrappedTarget = new UxSdLogsTarget(_smartApp.DTO)
                {
                    Key1 = _smartApp._appName,
                    Key2 = DefaultProperty + "=" + DefaultPropertyValue + ";",
                    Layout = Layout
                },
                QueueLimit = 10000,
                OverflowAction = AsyncTargetWrapperOverflowAction.Discard,
                Name = "UxSDLogsTarget"
            };

            // Fatal events show a message box only when displayErrors is set.
            if (_smartApp.displayErrors)
            {
                _messageBoxTarget = new MessageBoxTarget
                {
                    Layout = Layout,
                    Caption = _smartApp._appName + " error message"
                };

                LogManager.Configuration.AddRule(LogLevel.Fatal, LogLevel.Fatal, _messageBoxTarget, "*");
            }

            var sentryTarget = new SentryNLogTarget
            {
                Name = "SentryLogsTarget",
                MinimumSentryLevel = NLog.LogLevel.Error,
                CaptureBreadcrumbs = true
            };

            LogManager.Configuration.AddTarget("SentryLogsTarget", sentryTarget);

            // Matches every logger at Error level and above.
            var sentryRule = new LoggingRule("*", LogLevel.Error, sentryTarget);

            LogManager.Configuration.LoggingRules.Add(sentryRule);

            // Database logging starts at the retention's configured minimum level;
            // ReconfigExistingLoggers makes loggers created before this call pick up the new
            // rules.
            LogManager.Configuration.AddRule(LogTableRetention.MinLevel, LogLevel.Fatal, _wrapper, "*");
            LogManager.ReconfigExistingLoggers();
        }

        public static void DoConfigNLogWriteToFile()
        {
            // Write to file
            DirectoryInfo fileInfo = Directory.CreateDirectory(@"Logs");
            // Files go under Logs relative to the current working directory, one file per level,
            // for example Logs\Error_smartfw.log; 104857600 bytes is 100 × 1024 × 1024.
            _fileTarget = new FileTarget();
            _fileTarget.Layout = Layout;
            _fileTarget.FileName = @"Logs\${level}_smartfw.log";
            _fileTarget.MaxArchiveFiles = 100;
            _fileTarget.ArchiveAboveSize = 104857600; // archive files greater than 100 MB
            // A file is archived when it passes that size or when a new month starts, and at most
            // 100 archives are kept.
            _fileTarget.ArchiveEvery = NLog.Targets.FileArchivePeriod.Month;
            LogManager.Configuration.AddRuleForAllLevels(_fileTarget, "*");
            LogManager.ReconfigExistingLoggers();
        }

        public void RegisterExceptionHandlers()
        {
            // Thread-abort exceptions are skipped; the others are logged as errors only when
            // ExceptionOriginUtility attributes them to the application's own code, and as
            // warnings otherwise.
            Application.ThreadException += delegate (object sender, System.Threading.ThreadExceptionEventArgs args)
            {
                if (!args.Exception.ToString().Contains("Thread was being aborted"))
                {
                    _smartApp.Logger.SetProperty(DefaultProperty, DefaultPropertyValue);
                    var ex = args.Exception;
                    // With no inner exception this gives, for example, "Message: Boom | Inner
                    // Exception:  | StackTrace: ... | ".
                    var message = "Message: " + ex.Message + " | Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + " | StackTrace: " + ex.StackTrace + " | ";

                    if (ExceptionOriginUtility.IsOwnException(ex))
                    {
                        _smartApp.Logger.Error(message, "Unhandled exception on the UI thread");
                    }
                    else
                    {
                        _smartApp.Logger.Warn("NOT originated from our code. Error: " + message);
                    }
                }
            };

            // Handles exceptions from other threads the same way as the UI-thread handler;
            // ExceptionObject is cast because the event types it as object.
            AppDomain.CurrentDomain.UnhandledException += delegate (object sender, UnhandledExceptionEventArgs args)
            {
                if (!(args.ExceptionObject as Exception).ToString().Contains("Thread was being aborted"))
                {
                    _smartApp.Logger.SetProperty(DefaultProperty, DefaultPropertyValue);
                    var ex = args.ExceptionObject as Exception;
                    var message = "Message: " + ex.Message + " | Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + " | StackTrace: " + ex.StackTrace + " | ";

                    if (ExceptionOriginUtility.IsOwnException(ex))
                    {
                        _smartApp.Logger.Error(message, "Unhandled exception in the application domain");
                    }
                    else
                    {
                        _smartApp.Logger.Warn("NOT originated from our code. Error: " + message);
                    }
                }
            };
        }

        /// <summary>
        /// If due, deletes old logs
        /// </summary>
        public bool DeleteOldLogsIfDue()
        {
            try
            {
                // RunIfDue decides whether a deletion is due and returns its result; if RunIfDue
                // itself throws, the exception is logged as a warning and false is returned.
                return LogTableRetention.RunIfDue(() => DeleteOldLogs(), _smartApp.Logger);
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Warn(ex, "Log table retention run itself failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the expired log rows; a failure is logged as an error.
        /// </summary>
        public void DeleteOldLogs()
        {
            try
            {
                // Failures are caught and logged here, so they do not propagate to RunIfDue or the
                // timer handler.
                int deleted = LogTableRetention.DeleteExpiredRows(_smartApp.DTO,
                    LogTableDialect.Oracle, _smartApp.Logger);
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error("DELETE-OLD-LOGS failed (NO rows were removed this run): " + ex.Message +
                    (ex.InnerException == null ? string.Empty : " --- Inner exception: " + ex.InnerException.Message) +
                    " --- StackTrace: " + ex.StackTrace + " | ");
            }
        }

        public void RegisterError(Exception ex)
        {
            // Any exception thrown while building or writing the message is swallowed, so
            // recording an error never throws to the caller.
            try
            {
                var method = MethodBase.GetCurrentMethod();
                // With an inner message "A" whose own inner message is "B" this gives "A -> B"; an
                // empty or missing second level leaves "A", and no inner exception gives an empty
                // string.
                var message = ex.InnerException == null ? string.Empty : ex.InnerException.Message + (ex.InnerException.InnerException == null || string.IsNullOrEmpty(ex.InnerException.InnerException.Message) ? string.Empty : " -> " + ex.InnerException.InnerException.Message);
                // The prefix comes from GetCurrentMethod inside this method, so it reads
                // LogController.RegisterError.
                string logMessage = method.DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name + ":  --- " + ex.Message + " --- Inner exception: " + message + " --- StackTrace: " + ex.StackTrace + " | ";
                _smartApp.Logger.Error(logMessage);
            }
            catch (Exception)
            {
            }
        }

        private void ElapsedEventHandler(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer while the deletion runs keeps a slow run from overlapping the
            // next tick; restarting it afterwards makes each interval count from the end of the
            // previous run.
            DeleteOldLogsTimer.Stop();
            DeleteOldLogsTimer.Enabled = false;
            DeleteOldLogsIfDue();
            DeleteOldLogsTimer.Enabled = true;
            DeleteOldLogsTimer.Start();
        }
    }
}
