/*
 * Wraps the Sentry SDK behind one shared instance, so the rest of the program can report
 * exceptions, messages, breadcrumbs and context without calling the SDK itself. GetInstance
 * returns that instance, and Initialize must succeed with a SentryConfiguration before anything is
 * sent. Until then, or when the configuration is disabled or has no DSN, every reporting method
 * returns without doing anything. Before sending, each event passes through FilterSentryEvent,
 * which drops or downgrades unobserved-task and AppDomain exceptions whose stack traces show no
 * frame from the program's own assemblies, and sanitizes exception text. The reporting methods
 * catch their own errors, so reporting never throws into the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using Sentry;
using Sentry.Protocol;
using VelvaTo.SQLServer.Logging;

namespace VelvaTo.SQLServer.Services
{
    /// <summary>
    /// Service centralisé pour la gestion de Sentry.io
    /// Singleton thread-safe
    /// </summary>
    public class SentryService : IDisposable
    {
        // ======================== Singleton ========================
        private static SentryService _instance;
        /// <summary>
        /// This lock guards both the lazy creation in GetInstance and the whole body of Initialize,
        /// so two threads can neither build two instances nor initialize the SDK twice.
        /// </summary>
        private static readonly object _lock = new object();
        private static readonly bool _disposed = false;

        // ======================== Propriétés ========================
        public SentryConfiguration Config { get; private set; }
        public bool IsInitialized
        {
            // This needs both a successful SDK init and Enabled on the stored config object.
            // Because Enabled has a public setter, setting it to false after init turns every
            // capture method into a no-op, and setting it back re-enables them.
            get { return _initialized && (Config?.Enabled ?? false); }
        }

        // ======================== Variables privées ========================
        private SentryConfiguration _config;
        /// <summary>
        /// Holds the handle returned by SentrySdk.Init; Dispose disposes it to shut the SDK down.
        /// </summary>
        private IDisposable _sentrySdk;
        /// <summary>
        /// Becomes true only after SentrySdk.Init returns, and goes back to false if the rest of
        /// initialization throws or Dispose runs.
        /// </summary>
        private bool _initialized = false;
        
        // Constantes pour tracking des exceptions
        private const string UNOBSERVED_TASK_EXCEPTION = "UnobservedTaskException";
        /// <summary>
        /// These mechanism type strings are compared in HasMechanismType with the mechanism
        /// attached to each captured exception, or with the exception's "mechanismType" Data entry.
        /// </summary>
        private const string APPDOMAIN_EXCEPTION = "AppDomain.UnhandledException";
        private const string SMART = "Smart";

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public SentryService() { }

        /// <summary>
        /// Retourne l'instance unique du service
        /// </summary>
        public static SentryService GetInstance()
        {
            // Double-checked locking: this first test skips the lock once the instance exists, and
            // the second test inside the lock stops two threads that both saw null from each
            // creating one.
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = new SentryService();
                }
            }
            return _instance;
        }

        /// <summary>
        /// Initialise Sentry avec la configuration fournie
        /// </summary>
        public void Initialize(SentryConfiguration config)
        {
            lock (_lock)
            {
                // Initialize is one-shot only after a success. If an earlier call left
                // _initialized false (disabled, empty DSN or a thrown error), a later call runs
                // again and replaces the stored configuration.
                if (_initialized)
                {
                    return;
                }

                // The configuration is stored even when Sentry ends up disabled, so callers can
                // still read Config.
                _config = config ?? throw new ArgumentNullException(nameof(config));
                Config = config;

                // With a null or empty DSN, or Enabled false, the SDK is never started and
                // IsInitialized stays false.
                if (!_config.Enabled || string.IsNullOrEmpty(_config.Dsn))
                {
                    _initialized = false;
                    return;
                }

                // SampleRate feeds TracesSampleRate. SetBeforeSend registers FilterSentryEvent to
                // run on each event before it is sent, and a null return there discards the event.
                try
                {
                    // Configuration Sentry
                    var options = new SentryOptions
                    {
                        Dsn = _config.Dsn,
                        Environment = _config.Environment,
                        Release = _config.Release,
                        TracesSampleRate = (float)_config.SampleRate,
                        ServerName = _config.ServerName,
                        Debug = false, // Désactiver le mode debug en production
                        DiagnosticLevel = SentryLevel.Warning,
                        AutoSessionTracking = true,
                        IsGlobalModeEnabled = true
                    };
                    
                    // Ajouter un filtre avant l'envoi pour nettoyer les données
                    options.SetBeforeSend((sentryEvent, hint) => FilterSentryEvent(sentryEvent));

                    // Initialiser le SDK Sentry
                    _sentrySdk = SentrySdk.Init(options);
                    // This is set before the scope tags are applied, so an exception raised while
                    // configuring the scope reaches the catch below, which clears it again.
                    _initialized = true;

                    // Configurer le scope global avec les tags
                    SentrySdk.ConfigureScope(scope =>
                    {
                        // Tags set on the global scope go with every later event. Null config
                        // values become "Unknown", so each tag is always present.
                        scope.SetTag("project", _config.ProjectName ?? "Unknown");
                        scope.SetTag("machine", _config.MachineId ?? "Unknown");
                        scope.SetTag("sage_product", _config.SageProduct ?? "Unknown");
                        scope.SetTag("sage_company", _config.SageCompanyId ?? "Unknown");
                        scope.SetTag("environment", _config.Environment ?? "Unknown");
                        
                        // A user is attached only when UserId is non-empty. Configurations built
                        // through SentryConfiguration.Create always have one, either the Windows
                        // account name or "Unknown".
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
                    // After a swallowed failure the service stays uninitialized: all reporting
                    // calls silently skip, and a later Initialize call may try again.
                    _initialized = false;
                    // Ne pas propager l'exception pour éviter de crasher l'application
                }
            }
        }

        /// <summary>
        /// Filtre les événements Sentry pour ne capturer que ceux de VelvaTo
        /// </summary>
        private SentryEvent FilterSentryEvent(SentryEvent sentryEvent)
        {
            // Steps run in a fixed order: drop filtered unobserved-task events, downgrade filtered
            // AppDomain events, then sanitize the message text of whatever remains.
            if (sentryEvent == null)
                return null;

            // Vérifier si l'événement provient d'une UnobservedTaskException
            if (IsUnobservedTaskEvent(sentryEvent))
            {
                // Vérifier si l'exception provient de Smart
                if (!IsSmartException(sentryEvent.Exception))
                {
                    // Unobserved-task exceptions whose readable frames include none from the
                    // program's assemblies never reach Sentry.
                    return null; // Ignorer cet événement
                }
            }

            // Vérifier si l'événement provient de .NET
            if (HasMechanismType(sentryEvent, APPDOMAIN_EXCEPTION))
            {
                // AppDomain unhandled exceptions judged foreign are still sent, but at Warning
                // level and tagged valvatia_ignore=true.
                if (!IsSmartException(sentryEvent.Exception))
                {
                    // Transformer en WARNING au lieu d'ERROR pour les événements .NET non-Smart
                    sentryEvent.Level = SentryLevel.Warning;
                    sentryEvent.SetTag("valvatia_ignore", "true");
                }
            }

            // Nettoyer les exceptions pour masquer les informations sensibles
            if (sentryEvent.SentryExceptions != null)
            {
                // Only each serialized exception's Value string is sanitized. The original
                // Exception object on the event is left unchanged.
                foreach (var sentryException in sentryEvent.SentryExceptions)
                {
                    if (!string.IsNullOrEmpty(sentryException.Value))
                    {
                        sentryException.Value = SentryDataFilter.SanitizeExceptionMessage(sentryException.Value);
                    }
                }
            }
            
            return sentryEvent;
        }
        
        /// <summary>
        /// Vérifie si l'événement provient de .NET (UnobservedTaskException)
        /// </summary>
        private static bool IsUnobservedTaskEvent(SentryEvent sentryEvent)
        {
            return HasMechanismType(sentryEvent, UNOBSERVED_TASK_EXCEPTION);
        }
        
        /// <summary>
        /// Vérifie si un événement Sentry a un type de mécanisme spécifique
        /// </summary>
        private static bool HasMechanismType(SentryEvent sentryEvent, string mechanismType)
        {
            // Any exception entry whose Mechanism.Type matches returns true at once. Entries with
            // another mechanism or none are passed over. For example, mechanisms "generic" then
            // "AppDomain.UnhandledException" return true on the second entry.
            if (sentryEvent.SentryExceptions != null)
            {
                foreach (var sentryException in sentryEvent.SentryExceptions)
                {
                    // D'abord vérifier le Mechanism (meilleure pratique)
                    if (sentryException.Mechanism != null)
                    {
                        if (sentryException.Mechanism.Type == mechanismType)
                        {
                            return true;
                        }
                        continue; // Continue pour vérifier les autres sentryException
                    }
                }
            }

            // Fallback: vérifier Exception.Data
            var e = sentryEvent.Exception;
            if (e != null)
            {
                // When no entry matched, the fallback reads only the top-level exception's Data. A
                // missing entry or a non-string value gives null, and Equals(null) is false.
                var mechanismTypeFromData = e.Data["mechanismType"] as string;
                return mechanismType.Equals(mechanismTypeFromData);
            }

            return false;
        }
        
        /// <summary>
        /// Vérifie si l'exception provient de VelvaTo en analysant la stack trace
        /// </summary>
        private static bool IsSmartException(Exception exception)
        {
            // A null exception is treated as the program's own, so its event is kept rather than
            // dropped or downgraded.
            if (exception == null)
                return true; // Capturer même les exceptions null
                
            try
            {
                var exceptionsToCheck = new List<Exception>();
                
                // Flatten unwraps nested aggregates so every leaf inner exception is inspected.
                // The aggregate itself is added afterwards so its own frames are checked too.
                if (exception is AggregateException aggregateException)
                {
                    exceptionsToCheck.AddRange(aggregateException.Flatten().InnerExceptions);
                }
                
                exceptionsToCheck.Add(exception);
                bool hasReadableFrame = false;
                
                foreach (var exceptionToCheck in exceptionsToCheck)
                {
                    Exception currentException = exceptionToCheck;
                    
                    // Each candidate's InnerException chain is also walked, so a matching frame
                    // anywhere in the chain is enough.
                    while (currentException != null)
                    {
                        // The false argument skips file and line information. Only the method of
                        // each frame is needed here.
                        StackTrace exceptionStackTrace = new StackTrace(currentException, false);
                        var frames = exceptionStackTrace.GetFrames();
                        
                        if (frames != null)
                        {
                            foreach (var frame in frames)
                            {
                                var method = frame.GetMethod();
                                var declaringType = method?.DeclaringType;
                                
                                if (declaringType == null)
                                    continue; // Ignorer les frames sans assembly
                                
                                // A frame counts as readable only once its declaring type is
                                // known.
                                hasReadableFrame = true;
                                
                                // The match below is a case-insensitive prefix test on the
                                // assembly's simple name. So "velvato.core" qualifies, but a name
                                // without the trailing dot does not.
                                var assemblyName = declaringType.Assembly.GetName().Name;
                                
                                // Vérifier si provient de VelvaTo (assemblies SQLServer, Core, etc.)
                                if (assemblyName != null && assemblyName.StartsWith("VelvaTo.", StringComparison.OrdinalIgnoreCase))
                                {
                                    return true;
                                }
                            }
                        }
                        
                        currentException = currentException.InnerException;
                    }
                }

                // If no frame was readable, the origin cannot be judged and the exception is kept.
                // If frames were readable but none matched, false lets FilterSentryEvent drop or
                // downgrade the event.
                return !hasReadableFrame;
            }
            catch
            {
                // Any failure while analysing frames also keeps the event.
                return true; // Capturer en cas d'erreur d'analyse
            }
        }

        /// <summary>
        /// Capture une exception
        /// </summary>
        public void CaptureException(Exception ex, SentryLevel level = SentryLevel.Error, 
            Dictionary<string, object> tags = null, Dictionary<string, object> extra = null)
        {
            // Null exceptions are ignored, as is any call made before a successful Initialize.
            if (_disposed || !IsInitialized || ex == null)
                return;

            try
            {
                // The callback configures a scope that applies only to this capture, so these
                // tags, level and extras do not carry over to later events.
                var eventId = SentrySdk.CaptureException(ex, scope =>
                {
                    if (scope == null)
                    {
                        return;
                    }
                    
                    scope.Level = level;

                    // Ajouter les tags personnalisés
                    if (tags != null)
                    {
                        foreach (var tag in tags)
                        {
                            // Tag values are turned into text with ToString, and a null value
                            // gives a null tag value.
                            scope.SetTag(tag.Key, tag.Value?.ToString());
                        }
                    }

                    // Ajouter les données extra (filtrées)
                    if (extra != null)
                    {
                        // FilterDictionary receives a new dictionary holding the caller's entries,
                        // not the caller's own dictionary.
                        var filteredExtra = SentryDataFilter.FilterDictionary(new Dictionary<string, object>(extra));
                        foreach (var e in filteredExtra)
                        {
                            scope.SetExtra(e.Key, e.Value);
                        }
                    }
                });
            }
            catch (Exception)
            {
                // Silencieux en cas d'erreur pour ne pas affecter l'application
            }
        }

        /// <summary>
        /// Capture un message
        /// </summary>
        public void CaptureMessage(string message, SentryLevel level = SentryLevel.Info, 
            Dictionary<string, object> tags = null)
        {
            // A null or empty message is dropped. The message text is sanitized before sending,
            // but tag values are not.
            if (_disposed || !IsInitialized || string.IsNullOrEmpty(message))
                return;

            try
            {
                var eventId = SentrySdk.CaptureMessage(SentryDataFilter.SanitizeExceptionMessage(message), scope =>
                {
                    if (scope == null)
                    {
                        return;
                    }
                    // Ajouter les tags personnalisés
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
                // Silencieux en cas d'erreur
            }
        }

        /// <summary>
        /// Ajoute un breadcrumb (fil d'Ariane)
        /// </summary>
        public void AddBreadcrumb(string message, string category = "default", 
            Dictionary<string, object> data = null, SentryLevel level = SentryLevel.Info)
        {
            if (_disposed || !IsInitialized)
                return;

            try
            {
                // Breadcrumbs are recorded on the current scope and travel with later events; they
                // are not sent on their own.
                var filteredMessage = SentryDataFilter.SanitizeExceptionMessage(message);
                // Data values are flattened to strings because the SDK call takes string-keyed,
                // string-valued data.
                var stringData = data != null ? ConvertToStringDictionary(data) : null;
                
                // Convertir SentryLevel en BreadcrumbLevel
                BreadcrumbLevel breadcrumbLevel = ConvertToBreadcrumbLevel(level);
                
                SentrySdk.AddBreadcrumb(
                    message: filteredMessage,
                    category: category,
                    type: null,
                    data: stringData,
                    level: breadcrumbLevel
                );
            }
            catch (Exception)
            {
                // Silencieux en cas d'erreur
            }
        }
        

        /// <summary>
        /// Ajoute un contexte
        /// </summary>
        public void SetContext(string key, Dictionary<string, object> context)
        {
            // A null or empty key, or a null context, is ignored.
            if (_disposed || !IsInitialized || string.IsNullOrEmpty(key) || context == null)
                return;

            try
            {
                // Values are filtered first and only then converted to strings.
                var filteredContext = SentryDataFilter.FilterDictionary(new Dictionary<string, object>(context));
                var stringContext = ConvertToStringDictionary(filteredContext);
                
                SentrySdk.ConfigureScope(scope =>
                {
                    if (scope != null)
                    {
                        // This writes to the global scope, so the context goes with every later
                        // event. It also replaces any earlier context stored under the same key.
                        scope.Contexts[key] = stringContext;
                    }
                });
            }
            catch (Exception)
            {
                // Silencieux en cas d'erreur
            }
        }

        /// <summary>
        /// Flush les événements en attente
        /// </summary>
        public void Flush(TimeSpan? timeout = null)
        {
            if (!IsInitialized)
                return;

            try
            {
                // With no timeout given the wait lasts up to two seconds, and the calling thread
                // blocks on FlushAsync until it finishes.
                var timeoutValue = timeout ?? TimeSpan.FromSeconds(2);
                SentrySdk.FlushAsync(timeoutValue).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // Silencieux en cas d'erreur
            }
        }

        /// <summary>
        /// Convertit un Dictionary<string, object> en Dictionary<string, string>
        /// </summary>
        private Dictionary<string, string> ConvertToStringDictionary(Dictionary<string, object> dictionary)
        {
            var result = new Dictionary<string, string>();
            
            // A null input gives an empty dictionary rather than null.
            if (dictionary == null)
                return result;
            
            foreach (var kvp in dictionary)
            {
                result[kvp.Key] = kvp.Value?.ToString();
            }
            
            return result;
        }
        
        /// <summary>
        /// Convertit SentryLevel en BreadcrumbLevel
        /// </summary>
        private BreadcrumbLevel ConvertToBreadcrumbLevel(SentryLevel level)
        {
            // Fatal collapses into Error, and any level not listed falls back to Info.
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

        // ======================== IDisposable ========================
        public void Dispose()
        {
            // Flush runs first, only while still initialized, so queued events get up to two
            // seconds to go out before the SDK handle is disposed. The instance stays in
            // _instance, so GetInstance still returns it, and Initialize can run again because
            // _initialized is false.
            try
            {
                Flush();
                _sentrySdk?.Dispose();
                _initialized = false;
            }
            catch
            {
                // Silencieux lors du dispose
            }
        }
    }
}
