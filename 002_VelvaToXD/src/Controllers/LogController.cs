/*
 * Sets up NLog logging for the application and routes unhandled exceptions and log-table cleanup
 * through the app's logger. SetupNLog installs an empty configuration, and
 * DoConfigNLogWriteToDatabase and DoConfigNLogWriteToFile then add targets and rules to it, so
 * SetupNLog must run first. RegisterExceptionHandlers sends WinForms thread exceptions and
 * AppDomain unhandled exceptions to SmartApp.Logger, logging them as Error or Warn by where they
 * came from. A timer calls DeleteOldLogsIfDue, which asks LogTableRetention whether cleanup is due
 * before DeleteOldLogs removes expired rows.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using NLog.Windows.Forms;
using VelvaTo.Core.Models.LogsModels;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Logging;
using VelvaTo.XD.Utilities;
using System;
using System.Reflection;
using System.Windows.Forms;

namespace VelvaTo.XD.Controllers
{
    public class LogController
    {
        /// <summary>
        /// Name of the event property that the database target's Key2 reads through
        /// ${event-properties:...}. The exception handlers set it to DefaultPropertyValue before
        /// logging.
        /// </summary>
        public static string DefaultProperty = "Key2";
        public static string DefaultPropertyValue = "NLog";

        private ISmartApp SmartApp;

        // NLog Targets
        private static Target dbTarget;
        private static MessageBoxTarget msgBoxtarget;
        private static FileTarget fileTarget;

        /// <summary>
        /// The database, message box and file targets share this JSON-shaped layout, so every
        /// record carries the same fields.
        /// </summary>
        private const string Layout = "{\"LogDate\":\"${date}\",\"MachineName\":\"${machinename}\",\"Level\":\"${level}\",\"Message\":\"${message}\",\"Username\":\"${username}\",\"Logger\":\"${logger}\",\"Callsite\":\"${callsite}\",\"Exception\":\"${exception}\",\"StackTrace\":\"${stacktrace}\"}";

        private System.Timers.Timer DeleteOldLogsTimer { get; set; }

        /// <summary>
        /// Returns without touching the timer when LogTableRetention.TimerEnabled is false.
        /// </summary>
        private void InitTimer()
        {
            if (!VelvaTo.Core.Utilities.LogTableRetention.TimerEnabled)
                return;

            DeleteOldLogsTimer.Enabled = true;
            // Stopping the timer before cleanup keeps a slow run from overlapping the next tick.
            // It is restarted afterwards in every case, because DeleteOldLogsIfDue catches its own
            // exceptions.
            DeleteOldLogsTimer.Elapsed += (sender, e) =>
            {
                DeleteOldLogsTimer.Stop();
                DeleteOldLogsTimer.Enabled = false;
                DeleteOldLogsIfDue();

                //Re-enables the timer
                DeleteOldLogsTimer.Enabled = true;
                DeleteOldLogsTimer.Start();
            };

            //Initial run
            DeleteOldLogsTimer.Start();
        }

        /// <summary>
        /// Replaces any existing configuration with an empty one that the DoConfig methods later
        /// add rules to.
        /// </summary>
        public static void SetupNLog()
        {
            // Step 1. Create configuration object
            LoggingConfiguration config = new LoggingConfiguration();
            LogManager.Configuration = config;
        }

        /// <summary>
        /// AsyncTargetWrapper queues writes so the calling thread does not wait on the database.
        /// Key2 is resolved per event from the property named by DefaultProperty.
        /// </summary>
        public void DoConfigNLogWriteToDatabase()
        {
            dbTarget = new AsyncTargetWrapper(new UxSdLogsTarget(new SQLUtility(this.SmartApp))
            {
                Key1 = SmartApp._appName,
                Key2 = "${event-properties:" + DefaultProperty + "}",
                Layout = Layout
            })
            {
                Name = "db"
            };


            // The message box rule covers all levels, but it is added only when displayErrors is
            // set.
            if (SmartApp.displayErrors)
            {

                msgBoxtarget = new MessageBoxTarget
                {
                    Layout = Layout,
                    Caption = SmartApp._appName + " - ${level}"
                };

                LogManager.Configuration.AddRuleForAllLevels(msgBoxtarget);
            }

            // The database rule covers every logger name from the retention MinLevel up to Fatal.
            // ReconfigExistingLoggers applies the new rules to loggers that already exist.
            LogManager.Configuration.AddRule(Core.Utilities.LogTableRetention.MinLevel, LogLevel.Fatal, dbTarget, "*");
            LogManager.ReconfigExistingLoggers();

        }
        /// <summary>
        /// ${shortdate} gives one file per day. A file larger than 104857600 bytes (100 MB) is
        /// archived, archiving also happens monthly, and at most 100 archives are kept.
        /// </summary>
        public static void DoConfigNLogWriteToFile()
        {
            System.IO.Directory.CreateDirectory(@"C:/SmartAPPs/logs");
            fileTarget = new FileTarget
            {
                Layout = Layout,
                FileName = @"C:/SmartAPPs/logs/AppLog.${shortdate}.log",
                MaxArchiveFiles = 100,
                ArchiveAboveSize = 104857600, // this is the size in bytes (104857600 equals 100 MB)
                ArchiveEvery = FileArchivePeriod.Month
            };
            LogManager.Configuration.AddRuleForAllLevels(fileTarget, "*");
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Both handlers skip exceptions whose text mentions NLog.Targets, so a failing target is
        /// not asked to log its own failure. Exceptions that IsOwnException accepts go out as
        /// Error, and all others as Warn.
        /// </summary>
        public void RegisterExceptionHandlers()
        {
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler((sender, eventArgs) =>
            {
                if (!eventArgs.Exception.ToString().Contains("NLog.Targets"))
                {
                    SmartApp.Logger.Properties[DefaultProperty] = DefaultPropertyValue;
                    var ex = eventArgs.Exception;
                    var log = $"Message: {ex.Message}. InnerException: {ex.InnerException?.Message}. StackTrace: {ex.StackTrace}.";
                    if (Core.Utilities.ExceptionOriginUtility.IsOwnException(ex))
                    {
                        SmartApp.Logger.Error(log, "Application on thread exception");
                    }
                    else
                    {
                        SmartApp.Logger.Warn($"Exception from another component (no JaldaZo code in the stack trace). {log}");
                    }
                }
            });
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler((sender, eventArgs) =>
            {
                if (!(eventArgs.ExceptionObject as Exception).ToString().Contains("NLog.Targets"))
                {
                    SmartApp.Logger.Properties[DefaultProperty] = DefaultPropertyValue;
                    var ex = eventArgs.ExceptionObject as Exception;
                    var log = $"Message: {ex.Message}. InnerException: {ex.InnerException?.Message}. StackTrace: {ex.StackTrace}.";
                    if (Core.Utilities.ExceptionOriginUtility.IsOwnException(ex))
                    {
                        SmartApp.Logger.Error(log, "Current Domain On UnhandledException Exception");
                    }
                    else
                    {
                        SmartApp.Logger.Warn($"Unhandled exception from another component (no JaldaZo code in the stack trace). {log}");
                    }
                }
            });
        }

        public LogController(ISmartApp SmartApp)
        {
            this.SmartApp = SmartApp;
        }

        /// <summary>
        /// Returns the result of RunIfDue. Any exception is logged as a warning and reported as
        /// false, so the timer handler never sees a throw.
        /// </summary>
        public bool DeleteOldLogsIfDue()
        {
            try
            {
                return Core.Utilities.LogTableRetention.RunIfDue(DeleteOldLogs, SmartApp.Logger);
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Warn(ex, "Log cleanup failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes expired rows through SmartApp.DTO using the MySQL dialect. Failures are logged
        /// as Error and are not rethrown.
        /// </summary>
        public void DeleteOldLogs()
        {
            try
            {
                Core.Utilities.LogTableRetention.DeleteExpiredRows(SmartApp.DTO, LogTableDialect.MySql, SmartApp.Logger);
            }
            catch (Exception e)
            {
                var mex = $"Message: {e.Message}. InnerException: {e.InnerException?.Message}. StackTrace: {e.StackTrace}.";
                SmartApp.Logger.Error(mex);
            }
        }

        /// <summary>
        /// The inner message appends the second-level inner message after ". " when that message is
        /// not empty. For example, an outer exception "A" with inner "B" wrapping "C" gives
        /// "InnerException: B. C". GetCurrentMethod here names RegisterError itself. Errors raised
        /// while logging are swallowed.
        /// </summary>
        public void RegisterError(Exception ex)
        {
            try
            {
                var methodInfo = MethodBase.GetCurrentMethod();
                var iEMessage = ex.InnerException == null ? string.Empty : ex.InnerException.Message + (ex.InnerException.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.InnerException.Message) ? ". " + ex.InnerException.InnerException.Message : string.Empty);
                var errormessage = $"{methodInfo.DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name} Message: {ex.Message}. InnerException: {iEMessage}. StackTrace: {ex.StackTrace}.";
                SmartApp.Logger.Error(errormessage);
            }
            catch (Exception)
            {

            }

        }
    }
}
