using System;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;

namespace VelvaTo.SQLServer.Logging
{
    /// <summary>
    /// Utility class for extracting rich context from exceptions for Sentry reporting.
    /// </summary>
    public static class SentryContextExtractor
    {
        /// <summary>
        /// Extracts detailed context from an exception for Sentry.
        /// </summary>
        /// <param name="exception">Exception to extract context from.</param>
        /// <returns>Dictionary with context information.</returns>
        public static Dictionary<string, object> ExtractContext(Exception exception)
        {
            // An empty dictionary, not null, so callers can enumerate the result without a null
            // check.
            var context = new Dictionary<string, object>();
            
            if (exception == null)
                return context;
            
            try
            {
                // Basic exception information
                context["exceptionType"] = exception.GetType().Name;
                context["message"] = exception.Message;
                
                // Stack trace information
                var stackTrace = new StackTrace(exception, true);
                // Frame 0 of an exception's trace is the frame where it was thrown, so the method,
                // file and line below describe the throw site.
                if (stackTrace.FrameCount > 0)
                {
                    var firstFrame = stackTrace.GetFrame(0);
                    
                    if (firstFrame != null)
                    {
                        var method = firstFrame.GetMethod();
                        
                        if (method != null)
                        {
                            // For a method with no declaring type (such as a dynamic method), this
                            // yields ".Name" and className is null.
                            context["methodName"] = $"{method.DeclaringType?.Name}.{method.Name}";
                            context["className"] = method.DeclaringType?.FullName;
                            
                            // Get parameter types
                            var parameters = method.GetParameters();
                            if (parameters.Length > 0)
                            {
                                // Each entry is "Type name", e.g. "Int32 id, String name"; generic
                                // types show their short form such as "List`1".
                                var paramTypes = string.Join(", ", 
                                    parameters.Select(p => $"{p.ParameterType.Name} {p.Name}"));
                                context["parameters"] = paramTypes;
                            }
                        }
                        
                        // File and line information
                        var fileName = firstFrame.GetFileName();
                        // File and line are only present when symbol files are available at run
                        // time; without them both keys are left out.
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            context["fileName"] = fileName;
                            
                            int lineNumber = firstFrame.GetFileLineNumber();
                            // Zero means no line was recorded for the frame, so the key is omitted
                            // rather than stored as 0.
                            if (lineNumber > 0)
                                context["lineNumber"] = lineNumber;
                        }
                    }
                }
                
                // Inner exception information
                if (exception.InnerException != null)
                {
                    context["innerExceptionType"] = exception.InnerException.GetType().Name;
                    context["innerExceptionMessage"] = exception.InnerException.Message;
                }
                
                // Add exception data
                if (exception.Data != null)
                {
                    if (exception.Data.Count > 0)
                    {
                        var dataDict = new Dictionary<string, object>();
                        // Values are copied as they are, so a non-string value reaches the report
                        // unchanged; keys are flattened with ToString.
                        foreach (var key in exception.Data.Keys)
                        {
                            try
                            {
                                dataDict[key.ToString()] = exception.Data[key];
                            }
                            catch
                            {
                                // Reaching this still calls key.ToString(), so a key whose
                                // ToString throws escapes to the outer catch and ends extraction.
                                dataDict[key.ToString()] = "[Unable to convert data]";
                            }
                        }
                        context["exceptionData"] = dataDict;
                    }
                }
            }
            catch (Exception ex)
            {
                // Don't let context extraction failures mask the original exception
                context["contextExtractionError"] = ex.Message;
            }
            
            // On an extraction failure the keys gathered before the failure are kept alongside
            // contextExtractionError.
            return context;
        }
        
        /// <summary>
        /// Attaches additional context to an exception for Sentry reporting.
        /// </summary>
        /// <param name="ex">Exception to attach context to.</param>
        /// <param name="key">Context key.</param>
        /// <param name="value">Context value.</param>
        /// <returns>The exception with added context.</returns>
        public static Exception AddSentryContext(this Exception ex, string key, object value)
        {
            // A null exception or empty key is a no-op; the same exception is still returned so
            // calls can be chained.
            if (ex != null && !string.IsNullOrEmpty(key))
            {
                try
                {
                    // Null is stored as the text "[null]", so the key still shows up in the
                    // extracted exceptionData.
                    ex.Data[key] = value ?? "[null]";
                }
                catch
                {
                    // Ignore if we can't attach context for any reason
                }
            }
            
            return ex;
        }
    }
}
