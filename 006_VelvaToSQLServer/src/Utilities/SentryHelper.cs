using VelvaTo.SQLServer.Services;
using System;
using System.Reflection;

namespace VelvaTo.SQLServer.Utilities
{
    /// <summary>
    /// Helper class para facilitar el uso de Sentry con contexto
    /// </summary>
    public static class SentryHelper
    {
        /// <summary>
        /// Captura un error con contexto completo desde un objeto
        /// </summary>
        public static void CaptureWithContext(Exception ex, object context = null, System.Collections.Generic.Dictionary<string, object> tags = null)
        {
            // A null exception is ignored, so callers can pass a caught value without checking it
            // first.
            if (ex == null) return;
            
            var sentryService = SentryService.GetInstance();
            // Nothing is collected or sent until the Sentry service has been initialized, so calls
            // made before startup are dropped.
            if (!sentryService.IsInitialized) return;
            
            try
            {
                // Convertir el contexto a un diccionario
                var extras = new System.Collections.Generic.Dictionary<string, object>();
                
                if (context != null)
                {
                    // Every public instance property of the context becomes an extra, so an
                    // anonymous object like new { OrderId = 5 } turns into the extra OrderId = 5.
                    var properties = context.GetType().GetProperties();
                    foreach (var prop in properties)
                    {
                        try
                        {
                            // An indexed property has no value without arguments and throws here;
                            // the catch keeps one bad property from losing the rest.
                            var value = prop.GetValue(context);
                            // A null value is stored as the text "null" so the key still appears
                            // in the report.
                            extras[prop.Name] = value ?? "null";
                        }
                        catch (Exception innerEx)
                        {
                            extras[prop.Name] = $"Error obteniendo valor: {innerEx.Message}";
                        }
                    }
                }
                
                // Capturar con Sentry
                sentryService.CaptureException(ex, Sentry.SentryLevel.Error, tags, extras);
            }
            catch
            {
                // Si falla, no hacer nada - no queremos interrumpir la aplicación
            }
        }
        
        /// <summary>
        /// Agrega un breadcrumb con contexto desde un objeto
        /// </summary>
        public static void AddBreadcrumb(string message, object context = null, string category = "context")
        {
            var sentryService = SentryService.GetInstance();
            // An empty message also skips the breadcrumb, and no context is read in that case.
            if (!sentryService.IsInitialized || string.IsNullOrEmpty(message)) return;
            
            try
            {
                var data = new System.Collections.Generic.Dictionary<string, object>();
                
                if (context != null)
                {
                    // Properties are read the same way as in CaptureWithContext, so a failing
                    // getter is recorded as text and does not abort the breadcrumb.
                    var properties = context.GetType().GetProperties();
                    foreach (var prop in properties)
                    {
                        try
                        {
                            var value = prop.GetValue(context);
                            data[prop.Name] = value ?? "null";
                        }
                        catch (Exception innerEx)
                        {
                            data[prop.Name] = $"Error obteniendo valor: {innerEx.Message}";
                        }
                    }
                }
                
                sentryService.AddBreadcrumb(message, category, data, Sentry.SentryLevel.Info);
            }
            catch
            {
                // Si falla, no hacer nada - no queremos interrumpir la aplicación
            }
        }
        
        /// <summary>
        /// Captura un error de forma básica (shortcut)
        /// </summary>
        public static void Capture(Exception ex)
        {
            // Unlike CaptureWithContext, this path neither checks IsInitialized nor catches errors
            // from the service.
            if (ex == null) return;
            
            SentryService.GetInstance().CaptureException(ex, Sentry.SentryLevel.Error, null, null);
        }
    }
}
