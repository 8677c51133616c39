/*
 * Wraps the Sentry SDK as a process-wide service. GetInstance hands out a shared instance,
 * Initialize sets up the SDK once from a SentryConfiguration, and the capture, breadcrumb and
 * context methods then forward data to the SDK's global scope. Each outgoing event passes through
 * SanitizeEvent, which drops unhandled exceptions that never touched this program's own
 * assemblies, downgrades such unobserved task exceptions and scrubs exception messages through
 * SentryDataFilter. The capture, breadcrumb, context and flush methods do nothing until
 * initialization succeeds with reporting enabled, and each swallows its own errors. Dispose
 * flushes pending events before releasing the SDK.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sentry;
using VelvaTo.SQLite.Logging;
using SentryDataFilter = VelvaTo.SQLServer.Logging.SentryDataFilter;

namespace VelvaTo.SQLite.Services
{
    public class SentryService : IDisposable
    {
        /// <summary>
        /// Shared instance created lazily by GetInstance; _lock also serialises Initialize.
        /// </summary>
        private static SentryService _instance;
        private static readonly object _lock = new object();
        private SentryConfiguration _config;
        /// <summary>
        /// Handle returned by SentrySdk.Init; disposing it shuts the SDK down, which Dispose does
        /// after a flush.
        /// </summary>
        private IDisposable _sentryClient;
        private bool _isInitialized = false;
        private static readonly bool IS_TEST_MODE = false;
        private const string UnobservedTaskExceptionHandlerName = "UnobservedTaskException";
        private const string UnhandledExceptionHandlerName = "AppDomain.UnhandledException";
        /// <summary>
        /// Frames whose declaring assembly name starts with this prefix, compared
        /// case-insensitively, count as this program's own code in ShouldCaptureException.
        /// </summary>
        private const string OwnAssemblyPrefix = "Smart";

        public SentryService()
        {
        }

        public SentryConfiguration Config => _config;

        /// <summary>
        /// Needs both a successful Initialize and Enabled still true. Since _config holds the
        /// caller's object, setting Enabled to false on it later turns every capture method into a
        /// no-op without re-initializing.
        /// </summary>
        public bool IsInitialized => _isInitialized && _config?.Enabled == true;

        /// <summary>
        /// Double-checked locking: the unlocked null test skips the lock once the instance exists,
        /// and the second test inside the lock stops two threads that both saw null from creating
        /// two instances.
        /// </summary>
        public static SentryService GetInstance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new SentryService();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// The first successful call wins; later calls return at once and ignore their config. A
        /// null config throws only while the service is not yet initialized. A disabled config or
        /// empty DSN is still stored in Config but leaves the service uninitialized, so a later
        /// call with a usable config can still set it up.
        /// </summary>
        public void Initialize(SentryConfiguration config)
        {
            lock (_lock)
            {
                if (_isInitialized)
                {
                    return;
                }

                _config = config ?? throw new ArgumentNullException(nameof(config));

                if (!_config.Enabled || string.IsNullOrEmpty(_config.Dsn))
                {
                    _isInitialized = false;
                    return;
                }

                try
                {
                    var options = new SentryOptions
                    {
                        Dsn = _config.Dsn,
                        Environment = _config.Environment,
                        Release = _config.Release,
                        TracesSampleRate = _config.SampleRate,
                        ServerName = _config.ServerName,
                        Debug = false,
                        DiagnosticLevel = SentryLevel.Warning,
                        AutoSessionTracking = true,
                        IsGlobalModeEnabled = true
                    };

                    // Registered before Init so every event, including those the SDK captures on
                    // its own, goes through SanitizeEvent.
                    options.SetBeforeSend(SanitizeEvent);

                    _sentryClient = SentrySdk.Init(options);
                    // Set before the scope tags are written, so if ConfigureScope throws, the
                    // catch below resets it to false.
                    _isInitialized = true;

                    // Tags go on the global scope and so travel with every later event. Missing
                    // values are sent as "unknown" or "Unknown" rather than left empty.
                    SentrySdk.ConfigureScope(scope =>
                    {
                        scope.SetTag("project", _config.ProjectName ?? "unknown");
                        scope.SetTag("machine", _config.MachineId ?? "unknown");
                        scope.SetTag("sage_product", _config.SageProduct ?? "Unknown");
                        scope.SetTag("company_id", _config.SageCompanyId ?? "Unknown");
                        scope.SetTag("environment", _config.Environment ?? "unknown");

                        if (!string.IsNullOrEmpty(_config.UserId))
                        {
                            scope.User = new SentryUser
                            {
                                Id = _config.UserId,
                                IpAddress = "{{auto}}"
                            };
                        }
                    });
                }
                catch (Exception)
                {
                    // Silently fail to not disrupt application startup
                    _isInitialized = false;
                }
            }
        }

        /// <summary>
        /// Runs as the SDK's before-send hook, where returning null discards the event. Unhandled
        /// AppDomain exceptions are dropped when ShouldCaptureException finds no frame from this
        /// program. Unobserved task exceptions in that case are still sent, but as warnings tagged
        /// unhandled=false. Each exception text on a surviving event is passed through
        /// SentryDataFilter.
        /// </summary>
        private SentryEvent SanitizeEvent(SentryEvent sentryEvent, SentryHint hint)
        {
            if (sentryEvent == null)
            {
                return null;
            }

            // Check unhandled exceptions by mechanism type or handler
            if (HasMechanismType(sentryEvent, UnhandledExceptionHandlerName))
            {
                if (!ShouldCaptureException(sentryEvent.Exception))
                {
                    return null;
                }
            }

            if (HasMechanismType(sentryEvent, UnobservedTaskExceptionHandlerName))
            {
                if (!ShouldCaptureException(sentryEvent.Exception))
                {
                    // For UnobservedTaskException from framework, mark as handled
                    sentryEvent.Level = SentryLevel.Warning;
                    sentryEvent.SetTag("unhandled", "false");
                }
            }

            // Sanitize exception message
            if (sentryEvent.SentryExceptions != null)
            {
                foreach (var exception in sentryEvent.SentryExceptions)
                {
                    if (!string.IsNullOrEmpty(exception.Value))
                    {
                        exception.Value = SentryDataFilter.SanitizeExceptionMessage(exception.Value);
                    }
                }
            }

            return sentryEvent;
        }

        /// <summary>
        /// Delegates directly to HasHandlerMatch.
        /// </summary>
        private static bool HasMechanismType(SentryEvent sentryEvent, string mechanismType)
        {
            return HasHandlerMatch(sentryEvent, mechanismType);
        }

        /// <summary>
        /// Matches first on the mechanism type of any SentryException in the event. Failing that,
        /// it compares the string stored under "handled" in the original exception's Data, where a
        /// missing or non-string entry gives null and so no match. With no exception at all the
        /// result is false.
        /// </summary>
        private static bool HasHandlerMatch(SentryEvent ev, string handlerName)
        {
            if (ev.SentryExceptions != null)
            {
                foreach (var ex in ev.SentryExceptions)
                {
                    if (ex.Mechanism != null && ex.Mechanism.Type == handlerName)
                    {
                        return true;
                    }
                }
            }

            var exception = ev.Exception;
            if (exception != null)
            {
                var handled = exception.Data["handled"] as string;
                return handlerName.Equals(handled);
            }

            return false;
        }

        /// <summary>
        /// Decides whether an exception involves this program's code. A null exception returns
        /// true. For an AggregateException the flattened inner exceptions are checked as well as
        /// the aggregate itself, and each is followed down its InnerException chain. The first
        /// frame from an assembly whose name starts with OwnAssemblyPrefix returns true. If frames
        /// were readable but none matched, the result is false; if no frame had a declaring type,
        /// the origin is unknown and it returns true. Any error while inspecting also returns true,
        /// so doubtful events are kept.
        /// </summary>
        private static bool ShouldCaptureException(Exception ex)
        {
            if (ex == null)
            {
                return true;
            }

            try
            {
                var exceptions = new List<Exception>();
                var aggregateException = ex as AggregateException;
                if (aggregateException != null)
                {
                    exceptions.AddRange(aggregateException.Flatten().InnerExceptions);
                }

                exceptions.Add(ex);

                var hasReadableFrame = false;

                foreach (var currentException in exceptions)
                {
                    for (var scopeException = currentException;
                        scopeException != null;
                        scopeException = scopeException.InnerException)
                    {
                        // Passing false skips file and line lookup; only methods and their
                        // declaring types are needed here.
                        var frames = new StackTrace(scopeException, false).GetFrames();

                        if (frames != null)
                        {
                            foreach (var frame in frames)
                            {
                                var method = frame.GetMethod();
                                var declaringType = method?.DeclaringType;

                                if (declaringType == null)
                                {
                                    continue;
                                }

                                hasReadableFrame = true;

                                var assemblyName =
                                    declaringType.Assembly.GetName().Name;
                                if (assemblyName != null &&
                                    assemblyName.StartsWith(OwnAssemblyPrefix, StringComparison.OrdinalIgnoreCase))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return !hasReadableFrame;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Null exceptions are ignored. The scope callback sets the level and turns each tag value
        /// into a string, so a null value gives a null tag. Extra data is sent only after
        /// SentryDataFilter has filtered a copy of the caller's dictionary.
        /// </summary>
        public void CaptureException(Exception ex, SentryLevel level = SentryLevel.Error,
            Dictionary<string, object> tags = null, Dictionary<string, object> extra = null)
        {
            if (IS_TEST_MODE || !IsInitialized || ex == null)
            {
                return;
            }

            try
            {
                SentrySdk.CaptureException(ex, scope =>
                {
                    if (scope == null)
                    {
                        return;
                    }

                    scope.Level = level;

                    if (tags != null)
                    {
                        foreach (var tag in tags)
                        {
                            scope.SetTag(tag.Key, tag.Value?.ToString());
                        }
                    }

                    if (extra != null)
                    {
                        var filteredExtra = SentryDataFilter.FilterDictionary(
                            new Dictionary<string, object>(extra));
                        foreach (var extraItem in filteredExtra)
                        {
                            scope.SetExtra(extraItem.Key, extraItem.Value);
                        }
                    }
                });
            }
            catch (Exception)
            {
                // Silently fail
            }
        }

        /// <summary>
        /// Null or empty messages are skipped. The text goes through the same sanitizer as
        /// exception messages before sending, and the level is passed to the SDK as an argument
        /// rather than set on the scope.
        /// </summary>
        public void CaptureMessage(string message, SentryLevel level = SentryLevel.Info,
            Dictionary<string, object> tags = null)
        {
            if (IS_TEST_MODE || !IsInitialized || string.IsNullOrEmpty(message))
            {
                return;
            }

            try
            {
                var sanitizedMessage = SentryDataFilter.SanitizeExceptionMessage(message);
                
                SentrySdk.CaptureMessage(sanitizedMessage, scope =>
                {
                    if (scope == null)
                    {
                        return;
                    }

                    if (tags != null)
                    {
                        foreach (var tag in tags)
                        {
                            scope.SetTag(tag.Key, tag.Value?.ToString());
                        }
                    }
                }, level);
            }
            catch (Exception)
            {
                // Silently fail
            }
        }

        /// <summary>
        /// Data values are turned into strings, and the level is mapped onto the SDK's breadcrumb
        /// levels; any error along the way is swallowed.
        /// </summary>
        public void AddBreadcrumb(string message, string category = "default",
            Dictionary<string, object> data = null, SentryLevel level = SentryLevel.Info)
        {
            if (IS_TEST_MODE || !IsInitialized)
            {
                return;
            }

            try
            {
                var sanitizedMessage = SentryDataFilter.SanitizeExceptionMessage(message);
                var payload = data != null ? ToStringDictionary(data) : null;
                var sentryLevel = MapBreadcrumbLevel(level);
                // The null argument is the breadcrumb type, left unset.
                SentrySdk.AddBreadcrumb(sanitizedMessage, category, null, payload, sentryLevel);
            }
            catch (Exception)
            {
                // Silently fail
            }
        }

        /// <summary>
        /// Filters a copy of the context, turns its values into strings and stores it under key on
        /// the global scope. This replaces anything held before under the same key, and the context
        /// then rides on all later events.
        /// </summary>
        public void SetContext(string key, Dictionary<string, object> context)
        {
            if (IS_TEST_MODE || !IsInitialized || string.IsNullOrEmpty(key) || context == null)
            {
                return;
            }

            try
            {
                var filteredContext = SentryDataFilter.FilterDictionary(
                    new Dictionary<string, object>(context));
                var contextPayload = ToStringDictionary(filteredContext);

                SentrySdk.ConfigureScope(scope =>
                {
                    if (scope != null)
                    {
                        scope.Contexts[key] = contextPayload;
                    }
                });
            }
            catch (Exception)
            {
                // Silently fail
            }
        }

        /// <summary>
        /// Blocks the calling thread until queued events are sent or the timeout passes, two
        /// seconds by default.
        /// </summary>
        public void Flush(TimeSpan? timeout = null)
        {
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                var timeoutValue = timeout ?? TimeSpan.FromSeconds(2);
                SentrySdk.FlushAsync(timeoutValue).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // Silently fail
            }
        }

        /// <summary>
        /// A null input gives an empty dictionary; null values stay as null strings rather than
        /// being dropped.
        /// </summary>
        private Dictionary<string, string> ToStringDictionary(Dictionary<string, object> inputValues)
        {
            var result = new Dictionary<string, string>();
            if (inputValues == null) return result;

            foreach (var kvp in inputValues)
            {
                result[kvp.Key] = kvp.Value?.ToString();
            }
            return result;
        }

        /// <summary>
        /// Fatal is reported as Error, and any level not listed falls back to Info.
        /// </summary>
        private BreadcrumbLevel MapBreadcrumbLevel(SentryLevel level)
        {
            switch (level)
            {
                case SentryLevel.Error:
                case SentryLevel.Fatal:
                    return BreadcrumbLevel.Error;
                case SentryLevel.Warning:
                    return BreadcrumbLevel.Warning;
                case SentryLevel.Info:
                    return BreadcrumbLevel.Info;
                case SentryLevel.Debug:
                    return BreadcrumbLevel.Debug;
                default:
                    return BreadcrumbLevel.Info;
            }
        }

        /// <summary>
        /// Flush runs before the client is disposed so that events still queued are sent first.
        /// Clearing _isInitialized makes later capture calls no-ops and lets Initialize run again
        /// on the same instance.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Flush();
                _sentryClient?.Dispose();
                _isInitialized = false;
            }
            catch
            {
                // Silently fail during disposal
            }
        }
    }
}
