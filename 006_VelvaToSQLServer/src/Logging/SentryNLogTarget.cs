using System;
using Sentry;
using NLog;
using NLog.Config;
using NLog.Targets;
using VelvaTo.SQLServer.Services;
using System.Collections.Generic;

namespace VelvaTo.SQLServer.Logging
{
    /// <summary>
    /// Custom NLog target for Sentry.io that captures log events and sends them to Sentry
    /// if they meet the minimum level requirements.
    /// </summary>
    [Target("Sentry")]
    public class SentryNLogTarget : TargetWithLayout
    {
        /// <summary>
        /// Gets or sets the minimum log level that will be sent to Sentry
        /// If a log event has a lower level, it will only be added as a breadcrumb if capturing breadcrumbs is enabled
        /// </summary>
        public LogLevel MinimumSentryLevel { get; set; } = LogLevel.Error;

        /// <summary>
        /// Gets or sets whether log events below the MinimumSentryLevel should be added as breadcrumbs
        /// </summary>
        public bool CaptureBreadcrumbs { get; set; } = true;

        /// <summary>
        /// Writes a log event to Sentry.
        /// </summary>
        /// <param name="logEvent">The log event to write to Sentry</param>
        protected override void Write(LogEventInfo logEvent)
        {
            // Nothing is reported until the shared service has been initialized; events arriving
            // before then are dropped, not queued.
            if (logEvent == null)
                return;

            SentryService sentryService = SentryService.GetInstance();
            if (!sentryService.IsInitialized)
                return;

            // Log events at or above the minimum level are sent to Sentry as events
            if (logEvent.Level >= MinimumSentryLevel)
            {
                // At or above MinimumSentryLevel an event becomes a full report; below it, it can
                // only ever become a breadcrumb.
                CaptureLogEvent(logEvent, sentryService);
            }
            // Log events below the minimum level but at or above breadcrumb level are added as breadcrumbs
            else if (CaptureBreadcrumbs && logEvent.Level >= LogLevel.Debug)
            {
                // Trace is below Debug, so Trace entries are dropped even when breadcrumbs are
                // enabled.
                AddLogEventBreadcrumb(logEvent, sentryService);
            }
        }

        /// <summary>
        /// Captures a log event and sends it to Sentry.
        /// </summary>
        /// <param name="logEvent">The log event to capture</param>
        /// <param name="sentryService">The Sentry service instance</param>
        private void CaptureLogEvent(LogEventInfo logEvent, SentryService sentryService)
        {
            try
            {
                // Convert NLog level to Sentry level
                SentryLevel sentryLevel = ConvertLogLevelToSentryLevel(logEvent.Level);
                
                // Build custom data dictionary from log event properties
                Dictionary<string, object> customData = new Dictionary<string, object>
                {
                    { "LoggerName", logEvent.LoggerName },
                    { "LogLevel", logEvent.Level.ToString() }
                };

                // Add custom properties from the LogEventInfo
                if (logEvent.Properties != null && logEvent.Properties.Count > 0)
                {
                    foreach (var property in logEvent.Properties)
                    {
                        string key = property.Key.ToString();
                        // Properties whose names look sensitive are left out entirely, not stored
                        // as "[REDACTED]".
                        if (!SentryDataFilter.IsSensitiveField(key))
                        {
                            customData[key] = property.Value ?? "[null]";
                        }
                    }
                }

                // Build tags dictionary
                var tags = new Dictionary<string, object>
                {
                    { "log_message", logEvent.FormattedMessage },
                    { "LoggerName", logEvent.LoggerName },
                    { "timestamp", logEvent.TimeStamp }
                };

                // Exception events are sent with tags built from the exception; message-only
                // events carry no tags.
                if (logEvent.Exception != null)
                {
                    if (!string.IsNullOrEmpty(logEvent.Exception.Message))
                    {
                        tags["message"] = logEvent.Exception.Message;
                    }

                    foreach (var contextItem in SentryContextExtractor.ExtractContext(logEvent.Exception))
                    {
                        // Context keys are written after the base tags, so an extracted key with
                        // the same name as one of them replaces it.
                        tags[contextItem.Key] = contextItem.Value;
                    }

                    sentryService.CaptureException(logEvent.Exception, sentryLevel, tags, customData);
                }
                else
                {
                    // The formatted message is passed as is, without going through
                    // SentryDataFilter.
                    sentryService.CaptureMessage(logEvent.FormattedMessage, sentryLevel, customData);
                }
            }
            catch (Exception ex)
            {
                // Don't let Sentry failures impact the application
                LogManager.GetCurrentClassLogger().Error($"Failed to capture log event in Sentry: {ex.Message}");
            }
        }

        /// <summary>
        /// Adds a log event as a Sentry breadcrumb.
        /// </summary>
        /// <param name="logEvent">The log event to add as a breadcrumb</param>
        /// <param name="sentryService">The Sentry service instance</param>
        private void AddLogEventBreadcrumb(LogEventInfo logEvent, SentryService sentryService)
        {
            try
            {
                // Build custom data dictionary from log event properties
                var customData = new Dictionary<string, object>
                {
                    { "LoggerName", logEvent.LoggerName },
                    { "LogLevel", logEvent.Level.ToString() }
                };

                // Add custom properties from the LogEventInfo
                if (logEvent.Properties != null && logEvent.Properties.Count > 0)
                {
                    foreach (var property in logEvent.Properties)
                    {
                        string key = property.Key.ToString();
                        if (!SentryDataFilter.IsSensitiveField(key))
                        {
                            customData[key] = property.Value ?? "[null]";
                        }
                    }
                }

                // Convert NLog level to Sentry level
                SentryLevel sentryLevel = ConvertLogLevelToSentryLevel(logEvent.Level);

                // Add the breadcrumb
                sentryService.AddBreadcrumb(
                    logEvent.FormattedMessage,
                    logEvent.LoggerName ?? "NLog",
                    customData,
                    sentryLevel);
            }
            catch (Exception ex)
            {
                // Don't let Sentry failures impact the application
                LogManager.GetCurrentClassLogger().Warn($"Failed to add log event breadcrumb in Sentry: {ex.Message}");
            }
        }

        /// <summary>
        /// Converts an NLog log level to a Sentry log level.
        /// </summary>
        /// <param name="logLevel">NLog log level</param>
        /// <returns>Corresponding Sentry log level</returns>
        private SentryLevel ConvertLogLevelToSentryLevel(LogLevel logLevel)
        {
            // Trace and Debug both become Debug; any unlisted level, such as Off, falls through to
            // Info.
            if (logLevel == LogLevel.Fatal)
                return SentryLevel.Fatal;
            if (logLevel == LogLevel.Error)
                return SentryLevel.Error;
            if (logLevel == LogLevel.Warn)
                return SentryLevel.Warning;
            if (logLevel == LogLevel.Info)
                return SentryLevel.Info;
            if (logLevel == LogLevel.Debug || logLevel == LogLevel.Trace)
                return SentryLevel.Debug;

            return SentryLevel.Info; // Default fallback
        }
    }
}
