using System;
using System.Collections.Generic;
using System.Reflection;
using VelvaTo.SQLite.Services;

namespace VelvaTo.SQLite.Utilities
{
    /// <summary>
    /// Helper class for Sentry integration - provides easy access to Sentry functionality
    /// </summary>
    public static class SentryHelper
    {
        /// <summary>
        /// Captures an exception to Sentry with complete programming context
        /// </summary>
        /// <param name="ex">The exception to capture</param>
        /// <param name="context">Additional context information (optional)</param>
        /// <param name="tags">Custom tags for categorization (optional)</param>
        public static void CaptureWithContext(Exception ex, object context = null, Dictionary<string, object> tags = null)
        {
            if (ex == null) return;
            
            var sentryService = SentryService.GetInstance();
            // When the tracker was never initialized the exception is dropped without reading the
            // context at all.
            if (!sentryService.IsInitialized) return;

            try
            {
                // Create programming context
                var contextDict = new Dictionary<string, object>();
                
                if (context != null)
                {
                    // Only public instance properties are read, so fields and private members of
                    // the context never reach the report.
                    var properties = context.GetType().GetProperties();
                    foreach (var prop in properties)
                    {
                        try
                        {
                            var value = prop.GetValue(context);
                            // A null value is stored as the text "null" so the key still appears
                            // in the report.
                            contextDict[prop.Name] = value ?? "null";
                        }
                        catch (Exception propEx)
                        {
                            // A getter that throws is recorded as text instead of aborting the
                            // whole capture, so the remaining properties are still sent.
                            contextDict[prop.Name] = $"Error getting value: {propEx.Message}";
                        }
                    }
                }

                // Capture to Sentry
                sentryService.CaptureException(ex, Sentry.SentryLevel.Error, tags, contextDict);

            }
            catch
            {
                // Never let Sentry integration break the application
            }
        }

        /// <summary>
        /// Adds a breadcrumb with programming context
        /// </summary>
        /// <param name="message">Breadcrumb message</param>
        /// <param name="context">Context object (optional)</param>
        /// <param name="category">Breadcrumb category</param>
        public static void AddBreadcrumb(string message, object context = null, string category = "context")
        {
            var sentryService = SentryService.GetInstance();
            // An empty or null message is not sent, and nothing is recorded when the tracker is
            // not initialized.
            if (!sentryService.IsInitialized || string.IsNullOrEmpty(message)) return;

            try
            {
                var data = new Dictionary<string, object>();
                
                if (context != null)
                {
                    var properties = context.GetType().GetProperties();
                    foreach (var prop in properties)
                    {
                        try
                        {
                            var value = prop.GetValue(context);
                            data[prop.Name] = value ?? "null";
                        }
                        catch (Exception propEx)
                        {
                            data[prop.Name] = $"Error getting value: {propEx.Message}";
                        }
                    }
                }

                // Breadcrumbs are always recorded at Info level, whatever the category.
                sentryService.AddBreadcrumb(message, category, data, Sentry.SentryLevel.Info);
            }
            catch
            {
                // Never let Sentry integration break the application
            }
        }
        
        /// <summary>
        /// Simple capture method for exceptions
        /// </summary>
        /// <param name="ex">Exception to capture</param>
        public static void Capture(Exception ex)
        {
            if (ex == null) return;
            
            var sentryService = SentryService.GetInstance();
            // Unlike the other methods, this one neither checks initialization nor catches errors,
            // so any failure from the service reaches the caller.
            sentryService.CaptureException(ex, Sentry.SentryLevel.Error, null, null);
        }
    }
}
