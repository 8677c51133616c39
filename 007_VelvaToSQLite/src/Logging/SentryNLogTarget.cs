/*
 * Passes NLog events to Sentry through the singleton SentryService and does nothing until that
 * service is initialised. Each event gets a data bag with the logger name, the level and every
 * property whose key the shared filter does not mark as sensitive. Events at or above
 * MinimumSentryLevel become Sentry events, as exceptions or messages. Lower events from Debug up
 * become breadcrumbs when CaptureBreadcrumbs is on, and Trace events below that are dropped.
 */
using System;
using System.Collections.Generic;
using NLog;
using NLog.Common;
using NLog.Targets;
using Sentry;
using VelvaTo.SQLite.Services;
using SentryDataFilter = VelvaTo.SQLServer.Logging.SentryDataFilter;

namespace VelvaTo.SQLite.Logging
{
    /// <summary>
    /// NLog target that reports events at or above MinimumSentryLevel to Sentry through this
    /// part's SentryService, and lower ones (from Debug) as breadcrumbs.
    /// </summary>
    [Target("Sentry")]
    public class SentryNLogTarget : TargetWithLayout
    {
        public LogLevel MinimumSentryLevel { get; set; } = LogLevel.Error;
        public bool CaptureBreadcrumbs { get; set; } = true;

        protected override void Write(LogEventInfo logEvent)
        {
            SentryService sentryService = SentryService.GetInstance();
            if (logEvent == null || !sentryService.IsInitialized)
                return;

            try
            {
                var level = ToSentryLevel(logEvent.Level);
                var data = new Dictionary<string, object> { { "LoggerName", logEvent.LoggerName }, { "LogLevel", logEvent.Level.ToString() } };
                foreach (var property in logEvent.Properties)
                {
                    if (!SentryDataFilter.IsSensitiveField(property.Key.ToString()))
                        data[property.Key.ToString()] = property.Value ?? "[null]";
                }

                if (logEvent.Level >= MinimumSentryLevel)
                {
                    // With an exception, the formatted message travels as extra context, since the
                    // exception is what gets captured.
                    if (logEvent.Exception != null)
                        sentryService.CaptureException(logEvent.Exception, level, new Dictionary<string, object> { { "log_message", logEvent.FormattedMessage }, { "LoggerName", logEvent.LoggerName } }, data);
                    else
                        sentryService.CaptureMessage(logEvent.FormattedMessage, level, data);
                }
                else if (CaptureBreadcrumbs && logEvent.Level >= LogLevel.Debug)
                {
                    // A null logger name puts the breadcrumb under the category "NLog".
                    sentryService.AddBreadcrumb(logEvent.FormattedMessage, logEvent.LoggerName ?? "NLog", data, level);
                }
            }
            catch (Exception ex)
            {
                // A Sentry failure must not stop the application's logging.
                InternalLogger.Warn(ex, "Sentry target failed");
            }
        }

        private static SentryLevel ToSentryLevel(LogLevel logLevel)
        {
            if (logLevel == LogLevel.Fatal) return SentryLevel.Fatal;
            if (logLevel == LogLevel.Error) return SentryLevel.Error;
            if (logLevel == LogLevel.Warn) return SentryLevel.Warning;
            if (logLevel == LogLevel.Info) return SentryLevel.Info;
            // Trace and Debug both map to Debug. Example: with MinimumSentryLevel set to Trace, a
            // Trace event is captured at Sentry level Debug.
            return SentryLevel.Debug;
        }
    }
}
