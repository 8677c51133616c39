/*
 * Sends HTTP requests through HttpWebRequest and returns the reply as raw text, a live response,
 * or an object deserialized from it, in synchronous out-parameter and asynchronous tuple-returning
 * forms. Every request method builds the URL as URI plus '?' plus Parameters, adds the caller's
 * headers and then reads the whole reply as text. The EXECUTE methods also apply content type,
 * method, timeout, optional TLS settings and an optional body. The overloads without userAgent
 * forward to the full ones with an empty agent. The typed variants choose XML or JSON from the
 * reply's Content-Type. Request failures come back as false or null with ErrorType set to the
 * WebExceptionStatus name or 'Exception', and WebExceptions pass through LogWebException so
 * transient network failures are logged as warnings. A non-default security protocol is written to
 * ServicePointManager, where it holds for every later request in the process.
 */
using Newtonsoft.Json;
using VelvaTo.Core.Converters;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Interfaces;
using VelvaTo.XD.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace VelvaTo.XD.Utilities
{
    /// <summary>
    /// Static helper with no fields of its own. Each method creates its own HttpWebRequest, so the
    /// only state shared between calls is the SmartApp logger and the process-wide
    /// ServicePointManager settings that the EXECUTE methods may overwrite.
    /// </summary>
    public class HTTPUtility
    {
        /// <summary>
        /// Read from UnityController on every access rather than cached, so logging follows
        /// whichever app instance is current. When it is null, each log call below is skipped
        /// through the null-conditional operator or the Debug == true test.
        /// </summary>
        public static ISmartApp SmartApp => UnityController.SmartApp;

        /// <summary>
        /// Logs a WebException at the appropriate level. Transient network failures (timeouts,
        /// connection refused, DNS, socket closure) are logged as warnings to avoid flooding
        /// the error log with network blips outside our control.
        /// </summary>
        internal static void LogWebException(WebException ex, string errorMessage)
        {
            // Only the exception status decides the level; the message and any server response
            // play no part. An HTTP 500 reply has status ProtocolError, so it is logged as an
            // error.
            if (IsTransientNetworkFailure(ex))
                SmartApp?.Logger.Warn(ex, errorMessage);
            else
                SmartApp?.Logger.Error(ex, errorMessage);
        }

        /// <summary>
        /// Any status not listed here, including ProtocolError for 4xx/5xx replies, TrustFailure
        /// and SecureChannelFailure, gives false and is therefore logged as an error.
        /// </summary>
        internal static bool IsTransientNetworkFailure(WebException ex) =>
            ex.Status == WebExceptionStatus.Timeout ||
            ex.Status == WebExceptionStatus.ConnectFailure ||
            ex.Status == WebExceptionStatus.NameResolutionFailure ||
            ex.Status == WebExceptionStatus.ConnectionClosed ||
            ex.Status == WebExceptionStatus.KeepAliveFailure ||
            ex.Status == WebExceptionStatus.ReceiveFailure ||
            ex.Status == WebExceptionStatus.SendFailure;



        /// <summary>
        /// Sends a plain GET. On success it returns true with the raw body in Object and empty
        /// error strings. On a WebException it returns false, with ErrorType set to the status name
        /// and Object holding the server's error body when there was one. Headers must be non-null
        /// because Any() is called on it. Only WebException is caught, so other exceptions reach
        /// the caller.
        /// </summary>
        public static bool GET(
            string URI, string Parameters,
            Dictionary<string, string> Headers,
            out string Object, out string ErrorType, out string ErrorDescription)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = $"?{Parameters}";
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create($"{URI}{Parameters}");
                // The request advertises gzip and deflate, and the reply is inflated
                // transparently, so ReadToEnd below sees decoded text.
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // Headers.Add throws ArgumentException for restricted headers such as Content-Type
                // or User-Agent, which can only be set through properties. That exception is not a
                // WebException, so it leaves this method.
                if (Headers.Any())
                    foreach (var header in Headers)
                        httpWebRequest.Headers.Add(header.Key, header.Value);

                // Logs only when Debug is exactly true. A null SmartApp makes the comparison
                // false.
                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact($"HTTPUtility.GET. URI: {URI}. Parameters: {Parameters}. Headers: {JsonConvert.SerializeObject(Headers)}."));

                // GetResponse throws WebException for error status codes, so reaching the reader
                // means the server answered with success. The nested usings release the connection
                // for reuse.
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (Stream stream = httpResponse.GetResponseStream())
                    {
                        using (var dataReader = new StreamReader(stream))
                        {
                            // The whole body is buffered into one string. It is decoded as UTF-8
                            // unless a byte-order mark says otherwise.
                            Object = dataReader.ReadToEnd();
                            ErrorType = string.Empty;
                            ErrorDescription = string.Empty;
                            return true;
                        }
                    }
                }
            }
            catch (WebException webException)
            {
                // Object is cleared first, so it stays null when the failure has no server reply,
                // such as a timeout or a DNS failure.
                Object = null;
                ErrorType = webException.Status.ToString();
                ErrorDescription = webException.Message;
                var errorMessage = string.Empty;
                // Response is non-null only when the server actually answered, typically with
                // status ProtocolError. Its body is read so the caller can inspect the server's
                // error payload.
                if (webException.Response is HttpWebResponse httpResponse)
                {
                    HttpStatusCode httpStatusCode = httpResponse.StatusCode;
                    string statusDescription = httpResponse.StatusDescription;
                    using (Stream stream = httpResponse.GetResponseStream())
                    {
                        using (var dataReader = new StreamReader(stream))
                            Object = dataReader.ReadToEnd();
                    }
                    // Replaces the exception message with the HTTP status. HttpStatusCode formats
                    // as its enum name, so a 401 with description 'Unauthorized' gives
                    // 'Unauthorized - Unauthorized'.
                    ErrorDescription = $"{httpStatusCode} - {statusDescription}";
                }
                LogWebException(webException, errorMessage);
                return false;
            }
        }

        /// <summary>
        /// Returns the open HttpWebResponse on success, and null on any WebException, including
        /// HTTP error statuses. The caller owns the returned response and must dispose it to free
        /// the connection. On failure no error body is read here.
        /// </summary>
        public static HttpWebResponse GETHttpWebResponse(
            string URI, string Parameters,
            Dictionary<string, string> Headers)
        {
            // Starts as null so that the catch path falls through to return null.
            HttpWebResponse httpResponse = null;

            try
            {

                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = $"?{Parameters}";
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create($"{URI}{Parameters}");
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                if (Headers.Any())
                    foreach (var header in Headers)
                        httpWebRequest.Headers.Add(header.Key, header.Value);

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact($"HTTPUtility.GET. URI: {URI}. Parameters: {Parameters}. Headers: {JsonConvert.SerializeObject(Headers)}."));

                // Not wrapped in a using, because the response goes to the caller still open.
                httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException ex)
            {
                // InnerException is optional, so its message is replaced by an empty string when
                // it is absent.
                var errorMessage = $"HTTPUtility.GETHttpWebResponse ErrorWebException: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                LogWebException(ex, errorMessage);
            }

            return httpResponse;
        }

        /// <summary>
        /// Perform HTTP or HTTPS Request
        /// </summary>
        /// <param name="URI">URI (endereço da API)</param>
        /// <param name="Parameters">Parâmetros na URI</param>
        /// <param name="Method">Método da Requisição</param>
        /// <param name="Body">Corpo da mensagem (em JSON)</param>
        /// <param name="Headers">Cabeçalhos</param>
        /// <param name="Object">Objeto retornado na resposta (desserializado)</param>
        /// <param name="ErrorType">Tipo do Erro</param>
        /// <param name="ErrorDescription">Descrição do Erro</param>
        /// <param name="ContentType">Tipo do conteúdo (application/json)</param>
        /// <param name="TimeOut">Timeout da requisição</param>
        /// <param name="securityProtocolType">Protocolo de Segurança da Serviço (TLS, TLS 1.1, TLS 1.2, TLS 1.3)</param>
        /// <returns>Retorna true, em caso de sucesso</returns>
        public static bool EXECUTE<T>(
            string URI, string Parameters, string Method,
            string Body, Dictionary<string, string> Headers,
            out T Object, out string ErrorType, out string ErrorDescription,
            string ContentType = "application/json", int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // Forwards with an empty userAgent, which the full overload treats as 'leave
            // User-Agent unset'.
            return EXECUTE<T>(URI, Parameters, Method, Body, Headers, out Object,
                out ErrorType, out ErrorDescription, string.Empty, ContentType, TimeOut, securityProtocolType);

        }

        /// <summary>
        /// Perform HTTP or HTTPS Request
        /// </summary>
        /// <param name="URI">URI (endereço da API)</param>
        /// <param name="Parameters">Parâmetros na URI</param>
        /// <param name="Method">Método da Requisição</param>
        /// <param name="Body">Corpo da mensagem (em JSON)</param>
        /// <param name="Headers">Cabeçalhos</param>
        /// <param name="Object">Objeto retornado na resposta (desserializado)</param>
        /// <param name="ErrorType">Tipo do Erro</param>
        /// <param name="ErrorDescription">Descrição do Erro</param>
        /// <param name="userAgent">UserAgent</param>
        /// <param name="ContentType">Tipo do conteúdo (application/json)</param>
        /// <param name="TimeOut">Timeout da requisição</param>
        /// <param name="securityProtocolType">Protocolo de Segurança da Serviço (TLS, TLS 1.1, TLS 1.2, TLS 1.3)</param>
        /// <returns>Retorna true, em caso de sucesso</returns>
        public static bool EXECUTE<T>(
            string URI, string Parameters, string Method,
            string Body, Dictionary<string, string> Headers,
            out T Object, out string ErrorType, out string ErrorDescription,
            string userAgent = "",
            string ContentType = "application/json", int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // The out parameters are assigned up front so that every path has them set, including
            // the early false return for an empty body after the try.
            Object = default;
            ErrorType = null;
            ErrorDescription = null;

            string Result = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = $"?{Parameters}";

                // SystemDefault leaves the process-wide settings alone. Any other value overwrites
                // ServicePointManager.SecurityProtocol and Expect100Continue for every later
                // request in the process, not only this one.
                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create($"{URI}{Parameters}");
                // Content-Type is a restricted header that Headers.Add rejects, so it goes through
                // the property. Method must be an HTTP verb such as GET, POST or PUT.
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = Method;

                if (!string.IsNullOrEmpty(userAgent))
                    httpWebRequest.UserAgent = userAgent;

                // Unlike GET, this accepts null or empty Headers. A restricted header name still
                // throws, and the general Exception handler below catches it.
                if (Headers != null && Headers.Any())
                    foreach (var header in Headers)
                        httpWebRequest.Headers.Add(header.Key, header.Value);

                // HttpWebRequest.Timeout is in milliseconds, so the default 1200 allows 1.2
                // seconds each for GetRequestStream and GetResponse. It does not bound reading the
                // response body.
                httpWebRequest.Timeout = TimeOut;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact($"HTTPUtility.EXECUTE. URI: {URI}. Parameters: {Parameters}. Method: {Method}. Body: {Body}." +
                        $"Headers: {JsonConvert.SerializeObject(Headers)}. ContentType: {ContentType}. TimeOut: {TimeOut}. securityProtocolType: {securityProtocolType}"));

                // The request stream is opened only for a non-empty body, so a bodyless GET never
                // opens it. Passing a body together with GET makes GetRequestStream throw
                // ProtocolViolationException, which the general catch reports as 'Exception'.
                if (!string.IsNullOrEmpty(Body))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var stream = new StreamWriter(httpWebRequest.GetRequestStream()))
                        {
                            // StreamWriter encodes as UTF-8 without a byte-order mark. Closing it
                            // also closes the request stream, which completes the upload before
                            // GetResponse is called.
                            stream.Write(Body);
                            stream.Close();
                        }
                    }
                }

                // Only the response stream is disposed here. Closing that stream is enough to
                // release the connection.
                using (Stream stream = ((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream())
                {
                    StreamReader dr = new StreamReader(stream);
                    Result = dr.ReadToEnd();
                    dr.Close();
                }
            }
            catch (WebException ex)
            {
                // The message is built once, so the log entry and ErrorDescription carry the same
                // text.
                var errorMessage = $"HTTPUtility.EXECUTE ErrorWebException: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";

                // A server reply exists for HTTP error statuses. Its body is put first in
                // ErrorDescription, so a reply of '{"error":"bad"}' gives a description starting
                // '{"error":"bad"}. HTTPUtility.EXECUTE ErrorWebException: ...'.
                if (ex.Response != null)
                {
                    using (Stream stream = ex.Response.GetResponseStream())
                    {
                        using (var dataReader = new StreamReader(stream))
                            ErrorDescription = $"{dataReader.ReadToEnd()}. {errorMessage}.";
                    }
                }

                Object = default;
                // ErrorType is the WebExceptionStatus name, for example 'ProtocolError' for a
                // 4xx/5xx reply or 'Timeout' once the default 1.2 seconds run out.
                ErrorType = ex.Status.ToString();

                if (string.IsNullOrEmpty(ErrorDescription))
                    ErrorDescription += $". {errorMessage}";

                LogWebException(ex, errorMessage);
                return false;
            }
            catch (Exception e)
            {
                // Covers every other failure, such as an invalid URI, a restricted header name or
                // a body sent with GET. These are reported with ErrorType 'Exception' and logged
                // at error level.
                var errorMessage = $"HTTPUtility.EXECUTE Error: {e.Message}. InnerException: {(e.InnerException != null ? e.InnerException.Message : string.Empty)}. StackTrace: {e.StackTrace}.";
                Object = default;
                ErrorType = "Exception";
                ErrorDescription = errorMessage;
                SmartApp?.Logger.Error(e, errorMessage);
                return false;
            }

            // A blank reply body counts as failure but leaves ErrorType and ErrorDescription null.
            // That lets a caller tell an empty success reply apart from a request error.
            if (string.IsNullOrWhiteSpace(Result))
                return false;

            // Deserialization runs outside the try, so a malformed JSON body throws JsonException
            // to the caller instead of returning false. This overload has no XML path.
            Object = JsonConvert.DeserializeObject<T>(Result);

            return true;
        }



        /// <summary>
        /// Perform HTTP or HTTPS Request
        /// </summary>
        /// <param name="URI">URI (endereço da API)</param>
        /// <param name="Parameters">Parâmetros na URI</param>
        /// <param name="Method">Método da Requisição</param>
        /// <param name="Body">Corpo da mensagem (em JSON)</param>
        /// <param name="Headers">Cabeçalhos</param>
        /// <param name="ErrorType">Tipo do Erro</param>
        /// <param name="ErrorDescription">Descrição do Erro</param>
        /// <param name="ContentType">Tipo do conteúdo (application/json)</param>
        /// <param name="TimeOut">Timeout da requisição</param>
        /// <param name="securityProtocolType">Protocolo de Segurança da Serviço (TLS, TLS 1.1, TLS 1.2, TLS 1.3)</param>
        /// <returns>Retorna o Resultado da Requisição, em caso de sucesso</returns>
        public static string EXECUTE(
            string URI, string Parameters, string Method,
            string Body, Dictionary<string, string> Headers,
            out string ErrorType, out string ErrorDescription,
            string ContentType = "application/json", int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // Forwards with an empty userAgent, so the full overload leaves User-Agent unset.
            return EXECUTE(URI, Parameters, Method, Body, Headers,
                out ErrorType, out ErrorDescription, string.Empty, ContentType, TimeOut, securityProtocolType);
        }

        /// <summary>
        /// Perform HTTP or HTTPS Request
        /// </summary>
        /// <param name="URI">URI (endereço da API)</param>
        /// <param name="Parameters">Parâmetros na URI</param>
        /// <param name="Method">Método da Requisição</param>
        /// <param name="Body">Corpo da mensagem (em JSON)</param>
        /// <param name="Headers">Cabeçalhos</param>
        /// <param name="ErrorType">Tipo do Erro</param>
        /// <param name="ErrorDescription">Descrição do Erro</param>
        /// <param name="userAgent">UserAgent</param>
        /// <param name="ContentType">Tipo do conteúdo (application/json)</param>
        /// <param name="TimeOut">Timeout da requisição</param>
        /// <param name="securityProtocolType">Protocolo de Segurança da Serviço (TLS, TLS 1.1, TLS 1.2, TLS 1.3)</param>
        /// <returns>Retorna o Resultado da Requisição, em caso de sucesso</returns>
        public static string EXECUTE(
            string URI, string Parameters, string Method,
            string Body, Dictionary<string, string> Headers,
            out string ErrorType, out string ErrorDescription,
            string userAgent = "",
            string ContentType = "application/json", int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // Returns the raw body text, or null when the request failed. ErrorType stays null on
            // success, so testing it tells a failure apart from an empty but successful reply.
            ErrorType = null;
            ErrorDescription = null;

            string Result = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = $"?{Parameters}";

                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create($"{URI}{Parameters}");
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = Method;

                if (!string.IsNullOrEmpty(userAgent))
                    httpWebRequest.UserAgent = userAgent;

                if (Headers != null && Headers.Any())
                    foreach (var header in Headers)
                        httpWebRequest.Headers.Add(header.Key, header.Value);

                httpWebRequest.Timeout = TimeOut;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact($"HTTPUtility.EXECUTE. URI: {URI}. Parameters: {Parameters}. Method: {Method}. Body: {Body}." +
                        $"Headers: {JsonConvert.SerializeObject(Headers)}. ContentType: {ContentType}. TimeOut: {TimeOut}. securityProtocolType: {securityProtocolType}"));

                if (!string.IsNullOrEmpty(Body))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var stream = new StreamWriter(httpWebRequest.GetRequestStream()))
                        {
                            stream.Write(Body);
                            stream.Close();
                        }
                        memoryStream.Close();
                    }
                }

                // The response here is disposed as a whole, in addition to its stream, which
                // releases the connection once the body has been read.
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (Stream stream = httpResponse.GetResponseStream())
                    {
                        StreamReader dr = new StreamReader(stream);
                        Result = dr.ReadToEnd();
                        dr.Close();
                    }
                    httpResponse.Close();
                }
            }
            catch (WebException ex)
            {
                var errorMessage = $"HTTPUtility.EXECUTE ErrorWebException: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                // For HTTP error statuses, the server's reply body is placed ahead of the
                // exception text in ErrorDescription. The method then returns null, as with every
                // other failure.
                if (ex.Response != null)
                {
                    using (Stream stream = ex.Response.GetResponseStream())
                    {
                        using (var dataReader = new StreamReader(stream))
                        {
                            ErrorDescription = $"{dataReader.ReadToEnd()}. {errorMessage}.";
                            dataReader.Close();
                        }
                        stream.Close();
                    }
                }

                // This catch does not return. Control falls to 'return Result', and Result is
                // still null because it is assigned only after the body has been read in full.
                ErrorType = ex.Status.ToString();

                if (string.IsNullOrEmpty(ErrorDescription))
                    ErrorDescription += $". {errorMessage}";

                LogWebException(ex, errorMessage);
            }
            catch (Exception e)
            {
                var errorMessage = $"HTTPUtility.EXECUTE Error: {e.Message}. InnerException: {(e.InnerException != null ? e.InnerException.Message : string.Empty)}. StackTrace: {e.StackTrace}.";
                // The caller sees null with ErrorType 'Exception'. ErrorDescription holds the
                // message, inner message and stack trace.
                ErrorType = "Exception";
                ErrorDescription = errorMessage;
                SmartApp?.Logger.Error(e, errorMessage);
            }

            // Null after any failure. Otherwise it is the body text, which may be empty.
            return Result;
        }


        /// <summary>
        /// Perform HTTP or HTTPS Request
        /// </summary>
        /// <param name="URI">URI (endereço da API)</param>
        /// <param name="Parameters">Parâmetros na URI</param>
        /// <param name="Method">Método da Requisição</param>
        /// <param name="Body">Corpo da mensagem (em JSON)</param>
        /// <param name="Headers">Cabeçalhos</param>
        /// <param name="SuccessObject">Objeto retornado na resposta (desserializado), em caso de sucesso</param>
        /// <param name="ErrorResponse">Objeto (dto) retornado na resposta (desserializado), em caso de falha</param>
        /// <param name="ErrorType">Tipo do Erro</param>
        /// <param name="ErrorDescription">Descrição do Erro</param>
        /// <param name="ContentType">Tipo do conteúdo (application/json)</param>
        /// <param name="TimeOut">Timeout da requisição</param>
        /// <param name="securityProtocolType">Protocolo de Segurça do Serviço (TLS, TLS 1.1, TLS 1.2, TLS 1.3)</param>
        /// <returns>Retorna true, em caso de sucesso</returns>
        public static bool EXECUTE<T, U>(
            string URI, string Parameters, string Method,
            string Body, Dictionary<string, string> Headers,
            out T SuccessObject, out U ErrorResponse,
            out string ErrorType, out string ErrorDescription,
            string ContentType = "application/json", int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // Forwards with an empty userAgent. accept keeps its default, so no Accept header is
            // set.
            return EXECUTE<T, U>(URI, Parameters, Method, Body, Headers,
                out SuccessObject, out ErrorResponse, out ErrorType, out ErrorDescription, string.Empty, ContentType,
                TimeOut, securityProtocolType);
        }

        /// <summary>
        /// Perform HTTP or HTTPS Request
        /// </summary>
        /// <param name="URI">URI (endereço da API)</param>
        /// <param name="Parameters">Parâmetros na URI</param>
        /// <param name="Method">Método da Requisição</param>
        /// <param name="Body">Corpo da mensagem (em JSON)</param>
        /// <param name="Headers">Cabeçalhos</param>
        /// <param name="SuccessObject">Objeto retornado na resposta (desserializado), em caso de sucesso</param>
        /// <param name="ErrorResponse">Objeto (dto) retornado na resposta (desserializado), em caso de falha</param>
        /// <param name="ErrorType">Tipo do Erro</param>
        /// <param name="ErrorDescription">Descrição do Erro</param>
        /// <param name="userAgent">UserAgent</param>
        /// <param name="ContentType">Tipo do conteúdo (application/json)</param>
        /// <param name="TimeOut">Timeout da requisição</param>
        /// <param name="securityProtocolType">Protocolo de Segurça do Serviço (TLS, TLS 1.1, TLS 1.2, TLS 1.3)</param>
        /// <returns>Retorna true, em caso de sucesso</returns>
        public static bool EXECUTE<T, U>(
            string URI, string Parameters, string Method,
            string Body, Dictionary<string, string> Headers,
            out T SuccessObject, out U ErrorResponse,
            out string ErrorType, out string ErrorDescription,
            string userAgent = "",
            string ContentType = "application/json", int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault,
            string accept = "")
        {
            // T receives the parsed success body and U the parsed error body. Both start at
            // default, so on any path at most the one matching the outcome is filled.
            SuccessObject = default;
            ErrorResponse = default;

            ErrorType = null;
            ErrorDescription = null;

            string Result = null;
            // Captured while the response is still open, so the deserializer choice after the try
            // can use it.
            string responseContentType = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = $"?{Parameters}";

                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create($"{URI}{Parameters}");
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = Method;

                // Accept is another restricted header, so it is set through the property and only
                // when the caller supplies one.
                if (!string.IsNullOrEmpty(accept))
                    httpWebRequest.Accept = accept;

                if (!string.IsNullOrEmpty(userAgent))
                    httpWebRequest.UserAgent = userAgent;

                if (Headers != null && Headers.Any())
                    foreach (var header in Headers)
                        httpWebRequest.Headers.Add(header.Key, header.Value);

                httpWebRequest.Timeout = TimeOut;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact($"HTTPUtility.EXECUTE. URI: {URI}. Parameters: {Parameters}. Method: {Method}. Body: {Body}." +
                        $"Headers: {JsonConvert.SerializeObject(Headers)}. ContentType: {ContentType}. TimeOut: {TimeOut}. securityProtocolType: {securityProtocolType}"));

                if (!string.IsNullOrEmpty(Body))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var stream = new StreamWriter(httpWebRequest.GetRequestStream()))
                        {
                            stream.Write(Body);
                            stream.Close();
                        }
                        memoryStream.Close();
                    }
                }

                // The response object is not disposed directly. Closing its stream below releases
                // the connection.
                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (Stream stream = httpResponse.GetResponseStream())
                {
                    // Read before the body so that the format choice after the try follows what
                    // the server declared. For example, 'application/xml; charset=utf-8' selects
                    // the XML path.
                    responseContentType = httpResponse.ContentType;
                    using (var dataReader = new StreamReader(stream))
                    {
                        Result = dataReader.ReadToEnd();
                        dataReader.Close();
                    }
                    stream.Close();
                }
            }
            catch (WebException ex)
            {
                // In this catch the error body is kept for typed parsing into ErrorResponse and
                // not appended to ErrorDescription, unlike the single-type EXECUTE.
                var errorMessage = $"HTTPUtility.EXECUTE ErrorWebException: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                string strResult = string.Empty;
                string contentType = string.Empty;

                if (ex.Response != null)
                {
                    // The error reply's content type is kept separately from the success one, so
                    // the error body is parsed by its own declared format.
                    contentType = ex.Response.ContentType;
                    using (Stream stream = ex.Response.GetResponseStream())
                    {
                        using (var dataReader = new StreamReader(stream))
                        {
                            strResult = dataReader.ReadToEnd();
                            dataReader.Close();
                        }
                        stream.Close();
                    }

                    // Only the exception text goes into ErrorDescription here. The raw error body
                    // stays in strResult for DeserializeErrorReply.
                    ErrorDescription = errorMessage;
                }

                SuccessObject = default;
                // The status name lets callers branch without parsing text. 'ProtocolError' means
                // a server reply exists and ErrorResponse may be filled; other values mean there
                // was no reply.
                ErrorType = ex.Status.ToString();

                if (string.IsNullOrEmpty(ErrorDescription))
                    ErrorDescription += $". {errorMessage}";

                LogWebException(ex, errorMessage);

                // The match is case-insensitive and uses a substring, so any Content-Type
                // containing "xml" uses XmlConverter. A parse failure leaves ErrorResponse at
                // default.
                ErrorResponse = XmlConverter.DeserializeErrorReply<U>(contentType, strResult);

                // Returns false even when ErrorResponse was parsed; SuccessObject stays default.
                return false;
            }
            catch (Exception e)
            {
                // ErrorResponse keeps its default, because this path has no server error body to
                // parse.
                var errorMessage = $"HTTPUtility.EXECUTE Error: {e.Message}. InnerException: {(e.InnerException != null ? e.InnerException.Message : string.Empty)}. StackTrace: {e.StackTrace}.";

                SuccessObject = default;
                ErrorType = "Exception";
                ErrorDescription = errorMessage;
                SmartApp?.Logger.Error(e, errorMessage);
                return false;
            }

            // A blank body returns false with both typed outputs at default and both error strings
            // null.
            if (string.IsNullOrWhiteSpace(Result))
                return false;

            // Logged only after the empty check, so a blank reply produces no result log line.
            if (SmartApp?.Debug == true)
                SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact($"HTTPUtility.EXECUTE. Result: {Result}"));

            // ToLower with Contains makes the test case-insensitive and substring-based.
            // 'text/xml', 'application/soap+xml' and 'APPLICATION/XML' all use XmlConverter, while
            // a missing Content-Type falls through to JSON. Exceptions from either deserializer
            // are outside the try and reach the caller.
            if (!string.IsNullOrEmpty(responseContentType) && responseContentType.ToLower().Contains("xml"))
                SuccessObject = XmlConverter.DeserializeXml<T>(Result);
            else
                SuccessObject = JsonConvert.DeserializeObject<T>(Result);

            return true;
        }

        /// <summary>
        /// Perform HTTP or HTTPS Request
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="URI">URI (endereço da API)</param>
        /// <param name="Parameters">Parâmetros na URI</param>
        /// <param name="Method">Método da Requisição</param>
        /// <param name="Body">Corpo da mensagem (em JSON)</param>
        /// <param name="Headers">Cabeçalhos</param>
        /// <param name="userAgent">UserAgent</param>
        /// <param name="ContentType">Tipo do conteúdo (application/json)</param>
        /// <param name="TimeOut">Timeout da requisição</param>
        /// <param name="securityProtocolType">Protocolo de Segurança do Serviço (TLS, TLS 1.1, TLS 1.2, TLS 1.3)</param>
        /// <param name="accept">Aceite do retorno</param>
        /// <returns>Dynamic</returns>
        public static async Task<(bool Success, T SuccessObject, U ErrorResponse, string ErrorType, string ErrorDescription)> EXECUTEAsync<T, U>(
            string URI, string Parameters, string Method,
            string Body, Dictionary<string, string> Headers,
            string userAgent = "",
            string ContentType = "application/json", int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault, string accept = "")
        {
            // Same flow as the synchronous EXECUTE<T, U>, but all outputs are returned in one
            // tuple, since async methods cannot have out parameters. Locals with the same names
            // stand in for the out values.
            T SuccessObject = default;
            U ErrorResponse = default;

            string ErrorType = null;
            string ErrorDescription = null;

            string Result = null;
            string responseContentType = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = $"?{Parameters}";

                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create($"{URI}{Parameters}");
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = Method;

                if (!string.IsNullOrEmpty(accept))
                    httpWebRequest.Accept = accept;

                if (!string.IsNullOrEmpty(userAgent))
                    httpWebRequest.UserAgent = userAgent;

                if (Headers != null && Headers.Any())
                    foreach (var header in Headers)
                        httpWebRequest.Headers.Add(header.Key, header.Value);

                // HttpWebRequest.Timeout applies to synchronous calls. The awaited
                // GetRequestStreamAsync and GetResponseAsync below are bounded by WithTimeout.
                httpWebRequest.Timeout = TimeOut;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact($"HTTPUtility.EXECUTEAsync. URI: {URI}. Parameters: {Parameters}. Method: {Method}. Body: {Body}." +
                        $"Headers: {JsonConvert.SerializeObject(Headers)}. ContentType: {ContentType}. TimeOut: {TimeOut}. securityProtocolType: {securityProtocolType}"));

                if (!string.IsNullOrEmpty(Body))
                {
                    // The request stream is obtained through WithTimeout using the same TimeOut.
                    // The writer and stream are disposed before GetResponseAsync, so the body is
                    // complete when the response is requested.
                    using (var stream = await VelvaTo.Core.Utilities.WebRequestTimeout.WithTimeout(httpWebRequest.GetRequestStreamAsync(), httpWebRequest, TimeOut))
                    using (var writer = new StreamWriter(stream))
                        await writer.WriteAsync(Body);
                }

                // The cast gives access to HttpWebResponse members. ContentType is captured before
                // the body for the XML-or-JSON choice after the try.
                using (var webResponse = await VelvaTo.Core.Utilities.WebRequestTimeout.WithTimeout(httpWebRequest.GetResponseAsync(), httpWebRequest, TimeOut))
                using (HttpWebResponse response = (HttpWebResponse)webResponse)
                {
                    responseContentType = response.ContentType;
                    using (var stream = response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                        Result = await reader.ReadToEndAsync();
                }
            }
            catch (WebException ex)
            {
                var errorMessage = $"HTTPUtility.EXECUTEAsync ErrorWebException: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                string result = string.Empty;
                string contentTypeError = string.Empty;

                if (ex.Response != null)
                {
                    // The error reply's Content-Type and body are read before the catch builds its
                    // result, so DeserializeErrorReply can pick the format of the error payload.
                    contentTypeError = ex.Response.ContentType;
                    using (var stream = ex.Response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                        result = await reader.ReadToEndAsync();

                    ErrorDescription = errorMessage;
                }

                SuccessObject = default;
                ErrorType = ex.Status.ToString();

                if (string.IsNullOrEmpty(ErrorDescription))
                    ErrorDescription += $". {errorMessage}";

                LogWebException(ex, errorMessage);

                // Receives an empty content type and an empty string when the server sent no
                // reply, such as on a timeout.
                ErrorResponse = XmlConverter.DeserializeErrorReply<U>(contentTypeError, result);

                // SuccessObject is default. ErrorResponse holds whatever DeserializeErrorReply
                // produced.
                return (false, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
            }
            catch (Exception e)
            {
                var errorMessage = $"HTTPUtility.EXECUTEAsync Error: {e.Message}. InnerException: {(e.InnerException != null ? e.InnerException.Message : string.Empty)}. StackTrace: {e.StackTrace}.";
                SuccessObject = default;
                ErrorType = "Exception";
                ErrorDescription = errorMessage;
                SmartApp?.Logger.Error(e, errorMessage);
                return (false, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
            }

            // A blank body gives Success false with every other tuple member at default or null.
            if (string.IsNullOrWhiteSpace(Result))
                return (false, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);

            if (SmartApp?.Debug == true)
                SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact($"HTTPUtility.EXECUTEAsync. Result: {Result}"));

            // Same rule as the synchronous version: any Content-Type containing 'xml', in any
            // case, is read with XmlConverter, and everything else is read as JSON.
            if (!string.IsNullOrEmpty(responseContentType) && responseContentType.ToLower().Contains("xml"))
                SuccessObject = XmlConverter.DeserializeXml<T>(Result);
            else
                SuccessObject = JsonConvert.DeserializeObject<T>(Result);

            return (true, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
        }

        /// <summary>
        /// Perform HTTP or HTTPS Request
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="URI">URI (endereço da API)</param>
        /// <param name="Parameters">Parâmetros na URI</param>
        /// <param name="Method">Método da Requisição</param>
        /// <param name="Body">Corpo da mensagem ou Form-data</param>
        /// <param name="Headers">Cabeçalhos</param>
        /// <param name="userAgent">UserAgent</param>
        /// <param name="ContentType">Tipo do conteúdo (application/json)</param>
        /// <param name="TimeOut">Timeout da requisição</param>
        /// <param name="securityProtocolType">Protocolo de Segurança do Serviço (TLS, TLS 1.1, TLS 1.2, TLS 1.3)</param>
        /// <param name="accept">Aceite do retorno</param>
        /// <param name="requestFormat">Formato do Retorno (JSON ou Form-data)</param>
        /// <returns>Dynamic</returns>
        public static async Task<(bool Success, T SuccessObject, U ErrorResponse, string ErrorType, string ErrorDescription)> EXECUTEAsync<T, U>(
            string URI, string Parameters, string Method,
            object Body, Dictionary<string, string> Headers,
            string userAgent = "",
            string ContentType = "application/json", int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls12, string accept = "",
            Enums.RequestFormat requestFormat = Enums.RequestFormat.Json)
        {
            // Same flow as the string-body EXECUTEAsync, except that Body is an object sent either
            // as its ToString() text or as multipart form fields. Here Tls12, not SystemDefault,
            // is the value that leaves the global settings alone.
            T SuccessObject = default;
            U ErrorResponse = default;

            string ErrorType = null;
            string ErrorDescription = null;

            string Result = null;
            string responseContentType = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = $"?{Parameters}";

                // Tls12 is this overload's default and skips the global change. Passing
                // SystemDefault or any other value overwrites ServicePointManager.SecurityProtocol
                // for the whole process.
                if (securityProtocolType != SecurityProtocolType.Tls12)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create($"{URI}{Parameters}");
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = Method;

                if (!string.IsNullOrEmpty(accept))
                    httpWebRequest.Accept = accept;

                if (!string.IsNullOrEmpty(userAgent))
                    httpWebRequest.UserAgent = userAgent;

                if (Headers != null && Headers.Any())
                    foreach (var header in Headers)
                        httpWebRequest.Headers.Add(header.Key, header.Value);

                // Set in milliseconds. The default 1200 is 1.2 seconds.
                httpWebRequest.Timeout = TimeOut;

                // For Json the body is sent as Body.ToString(), so callers pass a ready-made JSON
                // string. An object whose ToString is not overridden would send its type name.
                if (requestFormat == Enums.RequestFormat.Json && !string.IsNullOrEmpty(Body.ToString()))
                {
                    using (var stream = await httpWebRequest.GetRequestStreamAsync())
                    using (var writer = new StreamWriter(stream))
                        await writer.WriteAsync(Body.ToString());
                }

                // FormData ignores the ContentType argument and replaces it with a multipart type
                // that carries a fresh boundary.
                if (requestFormat == Enums.RequestFormat.FormData)
                {
                    // The boundary is the current tick count in hex appended to a fixed prefix;
                    // ticks 255 would give '----WebKitFormBoundaryff'. It must not occur inside
                    // any field value.
                    var boundary = "----WebKitFormBoundary" + DateTime.Now.Ticks.ToString("x");
                    httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;

                    using (var requestStream = await VelvaTo.Core.Utilities.WebRequestTimeout.WithTimeout(httpWebRequest.GetRequestStreamAsync(), httpWebRequest, TimeOut))
                    {
                        // Each part opens with '--' plus the boundary. The body ends with the same
                        // delimiter followed by '--', as multipart/form-data requires.
                        byte[] boundaryBytes = System.Text.Encoding.UTF8.GetBytes("--" + boundary + "\r\n");
                        byte[] endBoundaryBytes = System.Text.Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");

                        // Only a Dictionary<string, string> produces fields. Any other Body type
                        // writes just the closing delimiter, which gives an empty multipart body.
                        if (Body is Dictionary<string, string> keyValuePairs)
                        {
                            foreach (var field in keyValuePairs)
                            {
                                // Write boundary
                                await requestStream.WriteAsync(boundaryBytes, 0, boundaryBytes.Length);

                                // Write field header
                                string fieldHeader = $"Content-Disposition: form-data; name=\"{field.Key}\"\r\n\r\n{field.Value}\r\n";
                                // For the field 'name' = 'Ann' the part is
                                // '--B\r\nContent-Disposition: form-data;
                                // name="name"\r\n\r\nAnn\r\n', where B is the boundary. Keys and
                                // values are written unescaped as UTF-8.
                                byte[] fieldHeaderBytes = System.Text.Encoding.UTF8.GetBytes(fieldHeader);
                                await requestStream.WriteAsync(fieldHeaderBytes, 0, fieldHeaderBytes.Length);
                            }
                        }

                        // Written once after all fields. Disposing requestStream at the end of the
                        // using completes the upload before the response is requested.
                        await requestStream.WriteAsync(endBoundaryBytes, 0, endBoundaryBytes.Length);
                    }
                }


                // The response is awaited through WithTimeout, and its Content-Type is captured
                // for the format choice after the try.
                using (var webResponse = await VelvaTo.Core.Utilities.WebRequestTimeout.WithTimeout(httpWebRequest.GetResponseAsync(), httpWebRequest, TimeOut))
                using (HttpWebResponse response = (HttpWebResponse)webResponse)
                {
                    responseContentType = response.ContentType;
                    using (var stream = response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                        Result = await reader.ReadToEndAsync();
                }
            }
            catch (WebException ex)
            {
                var errorMessage = $"HTTPUtility.EXECUTEAsync ErrorWebException: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                string result = string.Empty;
                string contentTypeError = string.Empty;

                // When the server replied, its Content-Type and body are captured so that
                // DeserializeErrorReply can parse the error payload.
                if (ex.Response != null)
                {
                    contentTypeError = ex.Response.ContentType;
                    using (var stream = ex.Response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                        result = await reader.ReadToEndAsync();

                    ErrorDescription = errorMessage;
                }

                SuccessObject = default;
                ErrorType = ex.Status.ToString();

                if (string.IsNullOrEmpty(ErrorDescription))
                    ErrorDescription += $". {errorMessage}";

                // Receives an empty content type and an empty body when no server reply exists.
                ErrorResponse = XmlConverter.DeserializeErrorReply<U>(contentTypeError, result);

                return (false, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
            }
            catch (Exception e)
            {
                // Reports ErrorType 'Exception', for example when the URI is invalid or a
                // restricted header name is added.
                var errorMessage = $"HTTPUtility.EXECUTEAsync Error: {e.Message}. InnerException: {(e.InnerException != null ? e.InnerException.Message : string.Empty)}. StackTrace: {e.StackTrace}.";
                SuccessObject = default;
                ErrorType = "Exception";
                ErrorDescription = errorMessage;

                return (false, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
            }

            // A blank body returns Success false with the error strings still null.
            if (string.IsNullOrWhiteSpace(Result))
                return (false, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);

            // XML is chosen by the same case-insensitive substring test on the success reply's
            // Content-Type.
            if (!string.IsNullOrEmpty(responseContentType) && responseContentType.ToLower().Contains("xml"))
                SuccessObject = XmlConverter.DeserializeXml<T>(Result);
            else
                SuccessObject = JsonConvert.DeserializeObject<T>(Result, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            // Only this path reports Success true. ErrorResponse stays default.
            return (true, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
        }
    }
}
