using System;
using System.Collections.Generic;
using System.Reflection;
using VelvaTo.SQLServer.Services;

namespace VelvaTo.Oracle.Utilities
{
    /// <summary>
    /// Helper class para simplificar captura de exceptions no Sentry com contexto.
    /// Automaticamente extrai propriedades do objeto de contexto e adiciona como Extra data.
    /// </summary>
    public static class SentryHelper
    {
        /// <summary>
        /// Captura uma exception no Sentry incluindo os valores das propriedades do objeto de contexto.
        /// </summary>
        /// <param name="ex">Exception a ser capturada</param>
        /// <param name="context">Objeto com os valores do contexto</param>
        /// <param name="tags">Tags opcionais (key-value pairs)</param>
        public static void CaptureWithContext(Exception ex, object context = null, Dictionary<string, object> tags = null)
        {
            // A null exception is dropped without reaching Sentry, so callers may pass a caught
            // value without checking it.
            if (ex == null) return;

            var sentryService = SentryService.GetInstance();
            // When Sentry was never initialized nothing is built or sent, so the helper is a no-op
            // in that state.
            if (!sentryService.IsInitialized) return;

            try
            {
                var extra = new Dictionary<string, object>();

                // Extrair propriedades do contexto
                if (context != null)
                {
                    // Only public instance properties are read; fields and non-public members of
                    // the context never reach Sentry.
                    var properties = context.GetType().GetProperties();
                    foreach (var prop in properties)
                    {
                        try
                        {
                            var value = prop.GetValue(context);
                            // A null property value is stored as the text "null", so every public
                            // property appears in the extra data, even when it is unset.
                            extra[prop.Name] = value ?? "null";
                        }
                        catch (Exception propEx)
                        {
                            // A getter that throws records its message under the property name
                            // instead of aborting the capture, so one bad property does not lose
                            // the whole report.
                            extra[prop.Name] = $"[Error reading property: {propEx.Message}]";
                        }
                    }
                }

                // Any failure from here or from the reflection above is swallowed, so reporting an
                // error can never raise a second exception in the caller.
                sentryService.CaptureException(ex, Sentry.SentryLevel.Error, tags, extra);
            }
            catch
            {
                // Se falhar ao capturar com contexto, não propagar exception (silencioso)
            }
        }

        /// <summary>
        /// Adiciona um breadcrumb no Sentry para tracing de operações.
        /// </summary>
        /// <param name="message">Mensagem do breadcrumb</param>
        /// <param name="context">Objeto com os valores do contexto</param>
        /// <param name="category">Categoria do breadcrumb (default: "context")</param>
        public static void AddBreadcrumb(string message, object context = null, string category = "context")
        {
            var sentryService = SentryService.GetInstance();
            // Empty or null messages are skipped, as is an uninitialized service, before any
            // reflection work is done.
            if (!sentryService.IsInitialized || string.IsNullOrEmpty(message)) return;

            try
            {
                var data = new Dictionary<string, object>();

                // Extrair propriedades do contexto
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
                            data[prop.Name] = $"[Error reading property: {propEx.Message}]";
                        }
                    }
                }

                // Breadcrumbs are always recorded at Info level regardless of the category passed
                // in.
                sentryService.AddBreadcrumb(message, category, data, Sentry.SentryLevel.Info);
            }
            catch
            {
                // Se falhar ao adicionar breadcrumb, não propagar exception (silencioso)
            }
        }

        /// <summary>
        /// Captura uma exception simples sem contexto adicional.
        /// </summary>
        /// <param name="ex">Exception a ser capturada</param>
        public static void Capture(Exception ex)
        {
            if (ex == null) return;

            var sentryService = SentryService.GetInstance();
            // Unlike the other two methods, this path neither checks IsInitialized nor catches
            // exceptions from CaptureException.
            sentryService.CaptureException(ex, Sentry.SentryLevel.Error, null, null);
        }
    }
}
