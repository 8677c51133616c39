/*
 * Sends HTTP requests through HttpWebRequest, reads the response as text, and for the typed
 * variants turns that text into objects. Every method builds the address the same way: it appends
 * "?" and Parameters to URI, copies Headers onto the request, and logs a redacted summary when
 * SmartApp.Debug is true. Failures come back through out values or a tuple, not as exceptions.
 * ErrorType holds a WebExceptionStatus name for network and HTTP-status errors, or "1000" for any
 * other caught exception. The overloads without a userAgent argument forward to their userAgent
 * counterparts with an empty string. A non-default SecurityProtocolType changes
 * ServicePointManager settings for the whole process, so it also affects every later request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using VelvaTo.Core.Converters;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.Controllers;

namespace VelvaTo.SQLServer.Utilities
{
    /// <summary>
    /// http请求 GET or POST
    /// </summary>
    public class HTTPUtility
    {
        /// <summary>
        /// Re-read from UnityController on every access. Each use goes through ?. and ?? false, so
        /// a null SmartApp turns off logging instead of throwing.
        /// </summary>
        public static ISmartApp SmartApp => UnityController.SmartApp;

        /// <summary>
        /// Returns true with the body text in Object. Only WebException is caught, so Headers must
        /// be non-null: Headers.Any() on null, or an invalid header name, throws an exception that
        /// reaches the caller.
        /// </summary>
        public static bool GET(string URI, string Parameters, Dictionary<string, string> Headers, out string Object,
            out string ErrorType, out string ErrorDescription)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters)) Parameters = "?" + Parameters;
                var req = (HttpWebRequest)WebRequest.Create(URI + Parameters);
                // With automatic decompression, gzip or deflate bodies reach ReadToEnd already
                // decoded, so the caller gets plain text.
                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                if (Headers.Any()) foreach (var item in Headers) req.Headers.Add(item.Key, item.Value);

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Info(LogRedactor.Redact("URI: " + URI + " Parameters: " + Parameters + " Headers: " +
                                         JsonConvert.SerializeObject(Headers) + "\n"));
                }

                // GetResponse throws WebException for 4xx and 5xx statuses as well as for
                // transport failures, so an HTTP error status lands in the catch below with
                // ErrorType "ProtocolError".
                using (var resp = req.GetResponse() as HttpWebResponse)
                {
                    using (var stream = resp.GetResponseStream())
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            Object = sr.ReadToEnd();
                            ErrorType = string.Empty;
                            ErrorDescription = string.Empty;
                            return true;
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                Object = null;
                // The status name, for example "Timeout", "NameResolutionFailure" or
                // "ProtocolError", lets callers branch without parsing the message. In this method
                // the server's error body is not read.
                ErrorType = ex.Status.ToString();
                ErrorDescription = ex.Message;
                // Joins the message, the inner exception's message (or an empty line) and the
                // stack trace. The same layout is used by every catch block in this class.
                var logMsg = "Error：" + ex.Message + "\n" +
                             (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                             ex.StackTrace + "\n";
                if (SmartApp?.Debug ?? false) SmartApp.Logger.Error(logMsg);
                return false;
            }
        }

        /// <summary>
        /// Returns the open response and leaves reading and disposing it to the caller. Returns
        /// null when a WebException occurs, which includes any non-success HTTP status. Other
        /// exceptions, such as a null Headers, propagate.
        /// </summary>
        public static HttpWebResponse GETHttpWebResponse(string URI, string Parameters, Dictionary<string, string> Headers)
        {
            HttpWebResponse response = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters)) Parameters = "?" + Parameters;
                var req = (HttpWebRequest)WebRequest.Create(URI + Parameters);
                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                if (Headers.Any()) foreach (var item in Headers) req.Headers.Add(item.Key, item.Value);

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Info(LogRedactor.Redact("URI: " + URI + " Parameters: " + Parameters + " Headers: " +
                                         JsonConvert.SerializeObject(Headers) + "\n"));
                }

                // The response is not wrapped in using because the caller owns it. If it is not
                // disposed, the connection it holds stays in use.
                response = req.GetResponse() as HttpWebResponse;
            }
            catch (WebException ex)
            {
                var logMsg = "Error：" + ex.Message + "\n" +
                             (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                             ex.StackTrace + "\n";
                if (SmartApp?.Debug ?? false) SmartApp.Logger.Error(logMsg);
            }
            return response;
        }

        /// <summary>
        /// Same as the userAgent overload below with an empty userAgent, so no User-Agent header is
        /// set.
        /// </summary>
        public static bool EXECUTE<T>(string URI, string Parameters, string Method, string Body, Dictionary<string, string> Headers,
            out T Object, out string ErrorType, out string ErrorDescription, string ContentType = "application/json",
            int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            return EXECUTE<T>(URI, Parameters, Method, Body, Headers, out Object, out ErrorType, out ErrorDescription,
                string.Empty, ContentType, TimeOut, securityProtocolType);
        }

        /// <summary>
        /// Returns true only when a non-blank body was received. That body is then parsed as JSON
        /// into T. The parse runs after the try block, so malformed JSON throws to the caller
        /// instead of returning false.
        /// </summary>
        public static bool EXECUTE<T>(string URI, string Parameters, string Method, string Body, Dictionary<string, string> Headers,
            out T Object, out string ErrorType, out string ErrorDescription, string userAgent, string ContentType = "application/json",
            int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            string Result = null;

            // Out parameters must be assigned on every path, including early returns, so all three
            // start out cleared.
            Object = default(T);
            ErrorType = null;
            ErrorDescription = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters)) Parameters = "?" + Parameters;
                // Expect100Continue and SecurityProtocol are process-wide static settings that are
                // never restored. Passing, say, Tls12 once changes the protocol used by later
                // requests that keep SystemDefault.
                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                var req = (HttpWebRequest)WebRequest.Create(URI + Parameters);
                // ContentType is sent even when there is no body. It defaults to
                // "application/json".
                req.ContentType = ContentType;
                req.Method = Method;
                if (!string.IsNullOrEmpty(userAgent))
                {
                    req.UserAgent = userAgent;
                }

                // Unlike GET, a null Headers is allowed here and simply adds nothing.
                if (Headers != null)
                {
                    if (Headers.Any()) foreach (var item in Headers) req.Headers.Add(item.Key, item.Value);
                }

                // HttpWebRequest.Timeout is in milliseconds, so the default of 1200 allows 1.2
                // seconds before GetResponse fails with status "Timeout".
                req.Timeout = TimeOut;

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Info(LogRedactor.Redact("URI: " + URI + " Parameters: " + Parameters + " Method: " + Method
                        + " Body: " + Body + "\n" + string.Format("Headers: {0}; ContentType: {1}; TimeOut: {2}; SecurityProtocolType: {3}",
                        JsonConvert.SerializeObject(Headers), ContentType, TimeOut, securityProtocolType)));
                }

                // The body has to be written before GetResponse. An empty or null Body skips this
                // step. With a Method such as "GET", GetRequestStream throws
                // ProtocolViolationException, which the general catch reports as "1000".
                if (!string.IsNullOrEmpty(Body))
                {
                    using (var ms = new MemoryStream())
                    {
                        // Disposing the writer flushes it and closes the request stream, which
                        // completes the body before the response is requested. StreamWriter
                        // encodes the text as UTF-8.
                        using (var sw = new StreamWriter(req.GetRequestStream()))
                        {
                            sw.Write(Body);
                            sw.Close();
                        }
                    }
                }

                // Only a successful status reaches this point. Error statuses come out of
                // GetResponse as WebException.
                using (var stream = (req.GetResponse() as HttpWebResponse).GetResponseStream())
                {
                    var sr = new StreamReader(stream);
                    Result = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (WebException ex)
            {
                var logMsg = "Error：" + ex.Message + "\n" +
                                (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                                ex.StackTrace + "\n";

                // A ProtocolError carries the server's response. Its body text comes first in
                // ErrorDescription, followed by the log message, so callers can see the server's
                // own error payload.
                if (ex.Response != null)
                {
                    using (var stream = ex.Response.GetResponseStream())
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            ErrorDescription = sr.ReadToEnd() + "\n" + logMsg + "\n";
                        }
                    }
                }

                Object = default(T);
                ErrorType = ex.Status.ToString();
                // Runs only when no response body was read. Appending to null yields "\n" followed
                // by logMsg.
                if (string.IsNullOrEmpty(ErrorDescription)) ErrorDescription += ("\n" + logMsg);

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Error(logMsg);
                }

                return false;
            }
            catch (Exception ex)
            {
                var logMsg = "Error：" + ex.Message + "\n" +
                              (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                              ex.StackTrace + "\n";
                Object = default(T);
                // "1000" is not a WebExceptionStatus name. It marks failures such as invalid
                // header names, a cast failure for a non-HTTP scheme, or a body sent with a verb
                // that forbids one.
                ErrorType = "1000";
                ErrorDescription = logMsg;

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Error(logMsg);
                }
                return false;
            }

            // An empty body, as with a 204 reply, returns false while ErrorType and
            // ErrorDescription stay null. That combination distinguishes "no content" from a
            // failed call.
            if (string.IsNullOrWhiteSpace(Result))
            {
                return false;
            }
            else
            {
                // JsonException from a body that does not match T is not caught here.
                Object = JsonConvert.DeserializeObject<T>(Result);
                return true;
            }
        }

        /// <summary>
        /// Forwards with an empty userAgent.
        /// </summary>
        public static string EXECUTE(string URI, string Parameters, string Method, string Body, Dictionary<string, string> Headers,
            out string ErrorType, out string ErrorDescription, string ContentType = "application/json", int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            return EXECUTE(URI, Parameters, Method, Body, Headers, out ErrorType, out ErrorDescription, 
                string.Empty, ContentType, TimeOut, securityProtocolType);
        }

        /// <summary>
        /// Returns the raw body text. On any caught failure it returns null and fills the error
        /// outs. A successful empty body returns "" with both error outs null. No exception
        /// escapes, because both catch blocks handle everything.
        /// </summary>
        public static string EXECUTE(string URI, string Parameters, string Method, string Body, Dictionary<string, string> Headers,
            out string ErrorType, out string ErrorDescription, string userAgent, string ContentType = "application/json", int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            string Result = null;

            ErrorType = null;
            ErrorDescription = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters)) Parameters = "?" + Parameters;
                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                var req = (HttpWebRequest)WebRequest.Create(URI + Parameters);
                req.ContentType = ContentType;
                req.Method = Method;
                if (!string.IsNullOrEmpty(userAgent))
                {
                    req.UserAgent = userAgent;
                }

                if (Headers != null)
                {
                    if (Headers.Any()) foreach (var item in Headers) req.Headers.Add(item.Key, item.Value);
                }

                req.Timeout = TimeOut;

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Info(LogRedactor.Redact("URI: " + URI + " Parameters: " + Parameters + " Method: " + Method
                        + " Body: " + Body + "\n" + string.Format("Headers: {0}; ContentType: {1}; TimeOut: {2}; SecurityProtocolType: {3}",
                        JsonConvert.SerializeObject(Headers), ContentType, TimeOut, securityProtocolType)));
                }

                if (!string.IsNullOrEmpty(Body))
                {
                    using (var ms = new MemoryStream())
                    {
                        using (var sw = new StreamWriter(req.GetRequestStream()))
                        {
                            sw.Write(Body);
                            sw.Close();
                        }
                        ms.Close();
                    }
                }

                // On a non-success status the body comes back in ErrorDescription through the
                // WebException path, not as the return value.
                using (var resp = req.GetResponse() as HttpWebResponse)
                {
                    using (var stream = resp.GetResponseStream())
                    {
                        var sr = new StreamReader(stream);
                        Result = sr.ReadToEnd();
                        sr.Close();
                    }
                    resp.Close();
                }
            }
            catch (WebException ex)
            {
                var logMsg = "Error：" + ex.Message + "\n" +
                              (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                              ex.StackTrace + "\n";

                if (ex.Response != null)
                {
                    using (var stream = ex.Response.GetResponseStream())
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            // The server's error text comes before the log message. If the error
                            // body is empty, the description starts with "\n".
                            ErrorDescription = sr.ReadToEnd() + "\n" + logMsg + "\n";
                            sr.Close();
                        }
                        stream.Close();
                    }
                }

                ErrorType = ex.Status.ToString();
                // When no response is attached, for example on a DNS failure or timeout, only the
                // log message is stored, prefixed by a newline.
                if (string.IsNullOrEmpty(ErrorDescription)) ErrorDescription += ("\n" + logMsg);

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Error(logMsg);
                }
            }
            catch (Exception ex)
            {
                var logMsg = "Error：" + ex.Message + "\n" +
                              (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                              ex.StackTrace + "\n";
                // Both catch blocks fall through to the return below with Result still null.
                ErrorType = "1000";
                ErrorDescription = logMsg;

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Error(logMsg);
                }
            }

            return Result;
        }

        /// <summary>
        /// Forwards with an empty userAgent, keeping separate types for the success body (T) and
        /// the error body (U).
        /// </summary>
        public static bool EXECUTE<T, U>(string URI, string Parameters, string Method, string Body, Dictionary<string, string> Headers,
            out T SuccessObject, out U ErrorResponse, out string ErrorType, out string ErrorDescription, string ContentType = "application/json",
            int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            return EXECUTE(URI, Parameters, Method, Body, Headers, out SuccessObject, out ErrorResponse, out ErrorType, out ErrorDescription, 
                string.Empty, ContentType, TimeOut, securityProtocolType);
        }

        /// <summary>
        /// Parses a success body into T and an error body into U. The response's Content-Type
        /// decides whether the success body is read as XML or JSON. As elsewhere, the parse of a
        /// success body runs outside the try, so its exceptions reach the caller.
        /// </summary>
        public static bool EXECUTE<T, U>(string URI, string Parameters, string Method, string Body, Dictionary<string, string> Headers,
            out T SuccessObject, out U ErrorResponse, out string ErrorType, out string ErrorDescription, string userAgent, string ContentType = "application/json",
            int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            string Result = null;

            SuccessObject = default(T);
            ErrorResponse = default(U);
            ErrorType = null;
            ErrorDescription = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters)) Parameters = "?" + Parameters;
                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                var req = (HttpWebRequest)WebRequest.Create(URI + Parameters);
                req.ContentType = ContentType;
                req.Method = Method;
                if (!string.IsNullOrEmpty(userAgent))
                {
                    req.UserAgent = userAgent;
                }

                if (Headers != null)
                {
                    if (Headers.Any()) foreach (var item in Headers) req.Headers.Add(item.Key, item.Value);
                }

                req.Timeout = TimeOut;

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Info(LogRedactor.Redact("URI: " + URI + " Parameters: " + Parameters + " Method: " + Method
                        + " Body: " + Body + "\n" + string.Format("Headers: {0}; ContentType: {1}; TimeOut: {2}; SecurityProtocolType: {3}",
                        JsonConvert.SerializeObject(Headers), ContentType, TimeOut, securityProtocolType)));
                }

                if (!string.IsNullOrEmpty(Body))
                {
                    using (var ms = new MemoryStream())
                    {
                        using (var sw = new StreamWriter(req.GetRequestStream()))
                        {
                            sw.Write(Body);
                            sw.Close();
                        }
                        ms.Close();
                    }
                }

                // Any non-success status throws here and is handled by the WebException block.
                var resp = req.GetResponse() as HttpWebResponse;
                using (var stream = resp.GetResponseStream())
                {
                    // The ContentType parameter was already applied to the request. From here on
                    // it holds the response's Content-Type, which the check after the try uses to
                    // choose the parser.
                    ContentType = resp.ContentType;
                    using (var sr = new StreamReader(stream))
                    {
                        Result = sr.ReadToEnd();
                        sr.Close();
                    }
                    stream.Close();
                }
            }
            catch (WebException ex)
            {
                string logMsg = "Error：" + ex.Message + "\n" +
                                    (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                                    ex.StackTrace + "\n";
                // Both locals stay empty when the exception has no response. That empty pair is
                // what gets handed to DeserializeErrorReply in that case.
                string errContent = string.Empty;
                string errContentType = string.Empty;
                if (ex.Response != null)
                {
                    // Saved before the stream is read so the error body's format can be chosen by
                    // the server's declared type.
                    errContentType = ex.Response.ContentType;

                    using (var stream = ex.Response.GetResponseStream())
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            errContent = sr.ReadToEnd();
                            sr.Close();
                        }
                        stream.Close();
                    }
                    // Unlike the single-type overload, the error body is kept out of
                    // ErrorDescription here. It goes only to errContent and on to ErrorResponse.
                    ErrorDescription = logMsg;
                }

                SuccessObject = default(T);
                ErrorType = ex.Status.ToString();
                // Fills ErrorDescription only when no response was attached, giving "\n" plus the
                // log message.
                if (string.IsNullOrEmpty(ErrorDescription)) ErrorDescription += ("\n" + logMsg);

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Error(logMsg);
                }

                // The error body is parsed as XML when its Content-Type contains "xml",
                // case-insensitively. Otherwise it is parsed as JSON. A parse failure leaves
                // ErrorResponse at default.
                ErrorResponse = XmlConverter.DeserializeErrorReply<U>(errContentType, errContent);

                // ErrorType, ErrorDescription and ErrorResponse are all set by this point.
                // SuccessObject is default.
                return false;
            }
            catch (Exception ex)
            {
                var logMsg = "Error：" + ex.Message + "\n" +
                              (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                              ex.StackTrace + "\n";

                SuccessObject = default(T);
                // On this path ErrorResponse stays at the default assigned at the start.
                ErrorType = "1000";
                ErrorDescription = logMsg;

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Error(logMsg);
                }
                return false;
            }

            // A blank success body returns false with ErrorType, ErrorDescription and
            // ErrorResponse all null or default.
            if (string.IsNullOrWhiteSpace(Result))
            {
                return false;
            }
            else
            {
                if (SmartApp?.Debug ?? false)
                {
                    // The response body is redacted and logged only in debug mode, after the
                    // request has succeeded.
                    SmartApp.Logger.Info(LogRedactor.Redact("Result: " + Result));
                }

                // Example: "application/xml; charset=utf-8" contains "xml" and goes to
                // DeserializeXml. "application/json" or an empty Content-Type goes to Json.NET.
                if (!string.IsNullOrEmpty(ContentType) && ContentType.ToLower().Contains("xml"))
                    SuccessObject = XmlConverter.DeserializeXml<T>(Result);
                else
                    SuccessObject = JsonConvert.DeserializeObject<T>(Result);

                return true;
            }
        }

        /// <summary>
        /// An async method cannot have out parameters, so the results come back as a tuple: success
        /// flag, success object, error object, ErrorType, ErrorDescription. The accept argument
        /// sets the Accept header when non-empty. Parsing a success body happens outside the try,
        /// so its exceptions fault the returned task.
        /// </summary>
        public static async Task<(bool, T, U, string, string)> EXECUTEAsync<T, U>(string URI, string Parameters, string Method, string Body, Dictionary<string, string> Headers,
            string userAgent = "", string ContentType = "application/json",
            int TimeOut = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault, string accept = "")
        {
            T SuccessObject = default;
            U ErrorResponse = default;
            string ErrorType = null;
            string ErrorDescription = null;
            string Result = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters)) Parameters = "?" + Parameters;
                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                // The cast on the next line assumes an http or https URI. Another scheme produces
                // a different WebRequest type, and the failed cast is reported by the general
                // catch as "1000".
                var req = WebRequest.Create(URI + Parameters);
                var httpReq = (HttpWebRequest)req;
                httpReq.ContentType = ContentType;
                httpReq.Method = Method;
                if (!string.IsNullOrEmpty(accept))
                {
                    httpReq.Accept = accept;
                }
                if (!string.IsNullOrEmpty(userAgent))
                {
                    httpReq.UserAgent = userAgent;
                }

                if (Headers != null)
                {
                    if (Headers.Any()) foreach (var item in Headers) httpReq.Headers.Add(item.Key, item.Value);
                }

                // HttpWebRequest applies Timeout only to its synchronous calls; the awaited calls
                // below are bounded by WebRequestTimeout.
                httpReq.Timeout = TimeOut;

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Info(LogRedactor.Redact("URI: " + URI + " Parameters: " + Parameters + " Method: " + Method
                        + " Body: " + Body + "\n" + string.Format("Headers: {0}; ContentType: {1}; TimeOut: {2}; SecurityProtocolType: {3}",
                        JsonConvert.SerializeObject(Headers), ContentType, TimeOut, securityProtocolType)));
                }

                if (!string.IsNullOrEmpty(Body))
                {
                    // The writer is disposed before the response is requested, which flushes the
                    // written body and closes the request stream so the request is complete.
                    using (var sw = new StreamWriter(await WebRequestTimeout.WithTimeout(httpReq.GetRequestStreamAsync(), httpReq, TimeOut)))
                    {
                        await sw.WriteAsync(Body);
                    }
                }

                using (var httpRes = (await WebRequestTimeout.WithTimeout(httpReq.GetResponseAsync(), httpReq, TimeOut)) as HttpWebResponse)
                {
                    // Replaces the request content type with the response's, which the check after
                    // the try uses to pick XML or JSON.
                    ContentType = httpRes.ContentType;
                    using (var stream = httpRes.GetResponseStream())
                    using (var sr = new StreamReader(stream))
                    {
                        Result = await sr.ReadToEndAsync();
                    }
                }

                httpReq = null;
            }
            catch (WebException ex)
            {
                var logMsg = "Error：" + ex.Message + "\n" +
                              (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                              ex.StackTrace + "\n";
                var errContent = string.Empty;
                string errContentType = string.Empty;

                if (ex.Response != null)
                {
                    errContentType = ex.Response.ContentType;

                    using (var stream = ex.Response.GetResponseStream())
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            // The error body is read asynchronously inside the catch block, then
                            // handed to DeserializeErrorReply together with errContentType.
                            errContent = await sr.ReadToEndAsync();
                        }
                    }

                    // As in the synchronous two-type overload, the error body itself goes only
                    // into ErrorResponse, not into ErrorDescription.
                    ErrorDescription = logMsg;
                }

                SuccessObject = default;
                ErrorType = ex.Status.ToString();
                if (string.IsNullOrEmpty(ErrorDescription)) ErrorDescription += ("\n" + logMsg);

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Error(logMsg);
                }

                // With no response attached, both arguments are empty strings.
                ErrorResponse = XmlConverter.DeserializeErrorReply<U>(errContentType, errContent);

                return (false, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
            }
            catch (Exception ex)
            {
                var logMsg = "Error：" + ex.Message + "\n" +
                              (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\n" +
                              ex.StackTrace + "\n";

                SuccessObject = default;
                // ErrorResponse keeps its default on this path because nothing from the server was
                // read.
                ErrorType = "1000";
                ErrorDescription = logMsg;

                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Error(logMsg);
                }

                return (false, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
            }

            // A blank body gives (false, default, default, null, null), which sets an empty reply
            // apart from a failed call.
            if (string.IsNullOrWhiteSpace(Result))
            {
                return (false, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
            }
            else
            {
                if (SmartApp?.Debug ?? false)
                {
                    SmartApp.Logger.Info(LogRedactor.Redact("Result: " + Result));
                }

                // The same rule applies as in the synchronous overload: any Content-Type
                // containing "xml" selects the XML parser, otherwise the body is read as JSON.
                if (!string.IsNullOrEmpty(ContentType) && ContentType.ToLower().Contains("xml"))
                    SuccessObject = XmlConverter.DeserializeXml<T>(Result);
                else
                    SuccessObject = JsonConvert.DeserializeObject<T>(Result);

                return (true, SuccessObject, ErrorResponse, ErrorType, ErrorDescription);
            }
        }
    }
}
