/*
 * Sends exceptions and breadcrumbs to the shared SentryService singleton together with a snapshot
 * of an arbitrary context object. Both methods turn the context's public properties into a
 * name-to-value dictionary through reflection, putting a marker string in place of any property
 * that throws when read. Neither method throws back to its caller: exception capture falls back to
 * writing the message to the NLog logger, and breadcrumb failures are dropped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using NLog;
using VelvaTo.SQLServer.Services;

namespace VelvaTo.SQLServer.Extensions;

public static class SentryExtensions {
    public static void CaptureExceptionWithContext(this Logger logger, Exception ex, object context, 
        Dictionary<string, object> tags = null) {
        
        if (ex == null) {
            return;
        }

        var sentryService = SentryService.GetInstance();
        // When Sentry is not initialized the exception is still recorded locally, but only as its
        // message, without the stack trace.
        if (!sentryService.IsInitialized) {
            logger.Error(ex.Message);
            return;
        }
            
        try {
            var contextDict = new Dictionary<string, object>();

            if (context != null) {
                var properties = context.GetType().GetProperties();
                foreach (var property in properties) {
                    try {
                        var value = property.GetValue(context);
                        contextDict[property.Name] = value;
                    } catch {
                        contextDict[property.Name] = "[ERROR_READING_PROPERTY]";
                    }
                }
            }

            sentryService.CaptureException(ex, Sentry.SentryLevel.Error, tags, contextDict);

            // The message is also logged after a successful capture, so the local log gets every
            // non-null exception whichever branch runs.
            logger.Error(ex.Message);
        } catch {
            logger.Error(ex.Message);
        }
    }

    public static void AddBreadcrumbWithContext(this SentryService sentryService, string message, 
        object context, string category = "context") {
        
        // Breadcrumbs go only to Sentry, so when it is not initialized or no context is given
        // there is nothing to add.
        if (!sentryService.IsInitialized) {
            return;
        }
            
        if (context == null) {
            return;
        }
            
        try {
            var contextDict = new Dictionary<string, object>();
            var properties = context.GetType().GetProperties();
                
            foreach (var property in properties) {
                try {
                    var value = property.GetValue(context);
                    contextDict[property.Name] = value;
                } catch {
                    contextDict[property.Name] = "[ERROR_READING_PROPERTY]";
                }
            }
                
            sentryService.AddBreadcrumb(message, category, contextDict, Sentry.SentryLevel.Info);
        } catch {
        }
    }
}
