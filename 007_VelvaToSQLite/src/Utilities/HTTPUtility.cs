using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using VelvaTo.Core.Converters;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.Controllers;
using Newtonsoft.Json;

namespace VelvaTo.SQLite.Utilities
{
    /// <summary>
    /// Static helpers for calling remote web services. Every method builds a new HttpWebRequest per
    /// call. Debug logging goes through SmartApp and is skipped when SmartApp is null or Debug is
    /// off.
    /// </summary>
    public class HTTPUtility
    {
        /// <summary>
        /// Read on every access, so the logging checks below see whatever app UnityController holds
        /// at call time. It may be null, which is why each use goes through ?. or an == true check.
        /// </summary>
        public static ISmartApp SmartApp { get => UnityController.SmartApp; }

        /// <summary>
        /// Executes a GET HTTP Web Request.
        /// </summary>
        /// <param name="URI">The API URL.</param>
        /// <param name="Parameters">Query String Parameters</param>
        /// <param name="Headers">Header Collection</param>
        /// <param name="Object">The response body.</param>
        /// <param name="ErrorType">If there was an error during the call.</param>
        /// <param name="ErrorDescription">The error description.</param>
        /// <returns></returns>
        public static bool GET(
            string URI,
            string Parameters,
            Dictionary<string, string> Headers,
            out string Object,
            out string ErrorType,
            out string ErrorDescription)
        {
            // Only WebException is caught here. Any other exception, such as one from
            // WebRequest.Create on a malformed URI or from Headers.Add, reaches the caller.
            try
            {
                // The query string is passed without its leading "?". For example, "a=1&b=2"
                // becomes "?a=1&b=2". Null, empty or whitespace-only Parameters get no "?", and
                // the value is appended to URI as it stands.
                if (!string.IsNullOrWhiteSpace(Parameters)) Parameters = "?" + Parameters;

                // The "as" cast yields null for schemes that do not create an HttpWebRequest. The
                // next line then throws a NullReferenceException.
                HttpWebRequest httpWebRequest = WebRequest.Create(URI + Parameters) as HttpWebRequest;
                // Only this method and GETHttpWebResponse ask for automatic gzip and deflate
                // decompression. The EXECUTE methods do not.
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                // Headers are added one by one through WebHeaderCollection.Add. Headers that
                // HttpWebRequest reserves for its own properties make Add throw.
                if (Headers != null && Headers.Any())
                    foreach (KeyValuePair<string, string> Header in Headers)
                        httpWebRequest.Headers.Add(Header.Key, Header.Value);

                // Only the Info message is passed through LogRedactor.Redact.
                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(LogRedactor.Redact(@"Call: URI =" + URI + ", ?Parameters = " + Parameters + ", Headers = " + JsonConvert.SerializeObject(Headers) + @""));

                // On a non-success HTTP status, GetResponse throws a WebException, so this block
                // only runs on a completed response.
                using (HttpWebResponse webResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                using (Stream stream = webResponse.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                {
                    // The body is decoded with StreamReader's default encoding detection and
                    // returned as raw text, without parsing.
                    Object = sr.ReadToEnd();

                    // On success, both error outputs are empty strings rather than null.
                    ErrorType = string.Empty;
                    ErrorDescription = string.Empty;

                    return true;
                }
            }
            catch (WebException ex)
            {
                // On failure, Object is null and ErrorType is the WebExceptionStatus name, for
                // example "ProtocolError" or "Timeout". Any error body the server sent is not
                // read.
                Object = null;
                ErrorType = ex.Status.ToString();
                ErrorDescription = ex.Message;

                // The message joins the exception message, the inner exception message (or empty)
                // and the stack trace. It is logged only in debug mode.
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);

                return false;
            }
        }

        /// <summary>
        /// Executes a GET HTTP Web Request.
        /// </summary>
        /// <param name="URI">The API URL.</param>
        /// <param name="Parameters">Query String Parameters</param>
        /// <param name="Headers">Header Collection</param>
        /// <returns></returns>
        public static HttpWebResponse GETHttpWebResponse(
            string URI,
            string Parameters,
            Dictionary<string, string> Headers)
        {
            // The result stays null when the call fails, so a null return means a WebException
            // occurred.
            HttpWebResponse webResponse = null;

            // As in GET, only WebException is caught. Other exceptions reach the caller.
            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters)) Parameters = "?" + Parameters;

                HttpWebRequest httpWebRequest = WebRequest.Create(URI + Parameters) as HttpWebRequest;
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                if (Headers != null && Headers.Any())
                    foreach (KeyValuePair<string, string> Header in Headers)
                        httpWebRequest.Headers.Add(Header.Key, Header.Value);

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(LogRedactor.Redact(@"Call: URI =" + URI + ", ?Parameters = " + Parameters + ", Headers = " + JsonConvert.SerializeObject(Headers) + @""));

                // The response is returned open and is not wrapped in using. The caller owns it
                // and must dispose it to release the connection and the response stream.
                webResponse = httpWebRequest.GetResponse() as HttpWebResponse;

                return webResponse;
            }
            catch (WebException ex)
            {
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);

                // Returns null here, because the assignment above never completed when GetResponse
                // threw.
                return webResponse;
            }
        }

        /// <summary>
        /// Executes an HTTP Web Request.
        /// </summary>
        /// <typeparam name="T">The object type that must be returned.</typeparam>
        /// <param name="URI">The API URL.</param>
        /// <param name="Parameters">Query String Parameters</param>
        /// <param name="Method">GET, PATCH, DELETE, etc...</param>
        /// <param name="Body">The Body object.</param>
        /// <param name="Headers">Header Collection</param>
        /// <param name="Object">The deserialized JSON response.</param>
        /// <param name="ErrorType">If there was an error during the call.</param>
        /// <param name="ErrorDescription">The error description.</param>
        /// <param name="ContentType">application/json, application/soap+xml, application/x-www-form-urlencoded, etc...</param>
        /// <param name="securityProtocolType">The protocol required by the web service. If unsure, omit this variable and the function will figure out.</param>
        /// <returns></returns>
        public static bool EXECUTE<T>(
            string URI,
            string Parameters,
            string Method,
            string Body,
            Dictionary<string, string> Headers,
            out T Object,
            out string ErrorType,
            out string ErrorDescription,
            string ContentType = @"application/json",
            int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // Forwards to the overload that takes a user agent, passing an empty user agent, which
            // means none is set.
            return EXECUTE<T>(URI, Parameters, Method, Body, Headers, out Object, out ErrorType, out ErrorDescription, string.Empty, ContentType, TimeOut, securityProtocolType);
        }

        /// <summary>
        /// Executes an HTTP Web Request.
        /// </summary>
        /// <typeparam name="T">The object type that must be returned.</typeparam>
        /// <param name="URI">The API URL.</param>
        /// <param name="Parameters">Query String Parameters</param>
        /// <param name="Method">GET, PATCH, DELETE, etc...</param>
        /// <param name="Body">The Body object.</param>
        /// <param name="Headers">Header Collection</param>
        /// <param name="Object">The deserialized JSON response.</param>
        /// <param name="ErrorType">If there was an error during the call.</param>
        /// <param name="ErrorDescription">The error description.</param>
        /// <param name="ContentType">application/json, application/soap+xml, application/x-www-form-urlencoded, etc...</param>
        /// <param name="securityProtocolType">The protocol required by the web service. If unsure, omit this variable and the function will figure out.</param>
        /// <returns></returns>
        public static bool EXECUTE<T>(
            string URI,
            string Parameters,
            string Method,
            string Body,
            Dictionary<string, string> Headers,
            out T Object,
            out string ErrorType,
            out string ErrorDescription,
            string userAgent = "",
            string ContentType = "application/json",
            int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // All outputs start at default or null. A call that fails before any catch assigns
            // them still leaves defined values.
            Object = default;
            ErrorType = null;
            ErrorDescription = null;
            string jsonResponse = null;

            try
            {
                // Same "?" prefix rule as in GET. For example, "id=5" is sent as URI + "?id=5".
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = "?" + Parameters;

                // ServicePointManager settings are process-wide. They change the protocol and
                // Expect100Continue for every later request in the app domain, not only this one.
                // SystemDefault leaves them untouched.
                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                // The "as" cast yields null for non-HTTP schemes. The property sets below then
                // throw a NullReferenceException, which the general catch turns into ErrorType
                // "Error".
                HttpWebRequest httpWebRequest = WebRequest.Create(URI + Parameters) as HttpWebRequest;
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = Method;
                // An empty userAgent leaves the User-Agent header unset.
                if (!string.IsNullOrEmpty(userAgent)) httpWebRequest.UserAgent = userAgent;
                if (Headers != null)
                {
                    if (Headers.Any())
                        foreach (KeyValuePair<string, string> Header in Headers)
                            httpWebRequest.Headers.Add(Header.Key, Header.Value);
                }

                // HttpWebRequest.Timeout is in milliseconds. The default of 1200 allows 1.2
                // seconds for the request before a WebException with status Timeout.
                httpWebRequest.Timeout = TimeOut;

                // The request body is included in the debug log, after passing through
                // LogRedactor.Redact.
                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact(@"Call: URI =" + URI + ", ?Parameters = " + Parameters + ", Method = " + Method + ", Body = " + Body + @". " + string.Format(@"Headers = {0}, ContentType = {1}, TimeOut = {2}, securityProtocolType = {3}", JsonConvert.SerializeObject(Headers), ContentType, TimeOut, securityProtocolType) + @""));

                // A null or empty Body sends no request stream. This is the path for GET, which
                // does not accept a body.
                if (!string.IsNullOrEmpty(Body))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Disposing the writer closes the request stream, and that must happen
                        // before GetResponse. The StreamWriter(Stream) constructor encodes the
                        // body as UTF-8 without a byte order mark.
                        using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                        {
                            streamWriter.Write(Body);
                            streamWriter.Close();
                        }
                    }
                }

                // GetResponse throws a WebException for non-success HTTP statuses, so a response
                // read here always completed.
                using (Stream stream = (httpWebRequest.GetResponse() as HttpWebResponse).GetResponseStream())
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    jsonResponse = streamReader.ReadToEnd();
                    streamReader.Close();
                }
            }
            catch (WebException ex)
            {
                // This message is built before any error body is read, so it never contains the
                // server's error body.
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                // A WebException carries a Response when the server answered, for example with a
                // 4xx or 5xx status. It has none for failures such as name resolution errors or
                // timeouts.
                if (ex.Response != null)
                {
                    WebResponse errorResponse = ex.Response;
                    using (Stream errorStream = errorResponse.GetResponseStream())
                    using (StreamReader sReader = new StreamReader(errorStream))
                        ErrorDescription = sReader.ReadToEnd() + @"
                     " + logMessage + @"";
                }

                Object = default;
                // ErrorType is the WebExceptionStatus name, for example "ProtocolError" when the
                // server returned an error status.
                ErrorType = ex.Status.ToString();
                // Runs only when no error body was read. ErrorDescription is null then, so the
                // result is a line break followed by the log message.
                if (string.IsNullOrEmpty(ErrorDescription)) ErrorDescription += @"
                    " + logMessage;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);

                return false;
            }
            catch (Exception ex)
            {
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                Object = default;
                // The literal "Error" is not a WebExceptionStatus name. Callers can use it to tell
                // these failures apart from network and HTTP failures.
                ErrorType = "Error";
                ErrorDescription = logMessage;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);

                return false;
            }

            // An empty or whitespace-only success body returns false while ErrorType and
            // ErrorDescription are still null. Callers cannot tell this from an error by those
            // fields alone.
            if (string.IsNullOrWhiteSpace(jsonResponse))
                return false;

            // Deserialization runs outside the try. A JSON parse failure reaches the caller as an
            // exception instead of a false result. The reply is always treated as JSON, whatever
            // its content type.
            Object = JsonConvert.DeserializeObject<T>(jsonResponse);
            return true;
        }

        /// <summary>
        /// Executes an HTTP Web Request.
        /// </summary>
        /// <param name="URI">The API URL.</param>
        /// <param name="Parameters">Query String Parameters</param>
        /// <param name="Method">GET, PATCH, DELETE, etc...</param>
        /// <param name="Body">The Body object.</param>
        /// <param name="Headers">Header Collection</param>
        /// <param name="ErrorType">If there was an error during the call.</param>
        /// <param name="ErrorDescription">The error description.</param>
        /// <param name="ContentType">application/json, application/soap+xml, application/x-www-form-urlencoded, etc...</param>
        /// <param name="securityProtocolType">The protocol required by the web service. If unsure, omit this variable and the function will figure out.</param>
        /// <returns></returns>
        public static string EXECUTE(
            string URI,
            string Parameters,
            string Method,
            string Body,
            Dictionary<string, string> Headers,
            out string ErrorType,
            out string ErrorDescription,
            string ContentType = @"application/json",
            int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // Forwards with an empty user agent, so no User-Agent header is set.
            return EXECUTE(URI, Parameters, Method, Body, Headers, out ErrorType, out ErrorDescription, string.Empty, ContentType, TimeOut, securityProtocolType);
        }

        /// <summary>
        /// Executes an HTTP Web Request.
        /// </summary>
        /// <param name="URI">The API URL.</param>
        /// <param name="Parameters">Query String Parameters</param>
        /// <param name="Method">GET, PATCH, DELETE, etc...</param>
        /// <param name="Body">The Body object.</param>
        /// <param name="Headers">Header Collection</param>
        /// <param name="ErrorType">If there was an error during the call.</param>
        /// <param name="ErrorDescription">The error description.</param>
        /// <param name="ContentType">application/json, application/soap+xml, application/x-www-form-urlencoded, etc...</param>
        /// <param name="securityProtocolType">The protocol required by the web service. If unsure, omit this variable and the function will figure out.</param>
        /// <returns>String response</returns>
        public static string EXECUTE(
            string URI,
            string Parameters,
            string Method,
            string Body,
            Dictionary<string, string> Headers,
            out string ErrorType,
            out string ErrorDescription,
            string userAgent = "",
            string ContentType = @"application/json",
            int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // The return value is the raw reply text, or null when the call failed. Callers tell
            // failure apart by a non-null ErrorType.
            ErrorType = null;
            ErrorDescription = null;
            string jsonResponse = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = "?" + Parameters;

                // Same process-wide ServicePointManager change as in the generic overload.
                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                HttpWebRequest httpWebRequest = WebRequest.Create(URI + Parameters) as HttpWebRequest;
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = Method;
                if (!string.IsNullOrEmpty(userAgent)) httpWebRequest.UserAgent = userAgent;
                if (Headers != null)
                {
                    if (Headers.Any())
                        foreach (KeyValuePair<string, string> Header in Headers)
                            httpWebRequest.Headers.Add(Header.Key, Header.Value);
                }

                // Timeout is in milliseconds. The default of 1200 is 1.2 seconds.
                httpWebRequest.Timeout = TimeOut;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact(@"Call: URI =" + URI + ", ?Parameters = " + Parameters + ", Method = " + Method + ", Body = " + Body + @". " + string.Format(@"Headers = {0}, ContentType = {1}, TimeOut = {2}, securityProtocolType = {3}", JsonConvert.SerializeObject(Headers), ContentType, TimeOut, securityProtocolType) + @""));

                // The request stream is opened only when there is a body to send.
                if (!string.IsNullOrEmpty(Body))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The request stream must be closed before GetResponse, and disposing the
                        // writer does that.
                        using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                        {
                            streamWriter.Write(Body);
                            streamWriter.Close();
                        }
                        ms.Close();
                    }
                }

                // Unlike EXECUTE<T>, this disposes the HttpWebResponse itself, not only its
                // stream.
                using (HttpWebResponse webResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                using (Stream stream = webResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        jsonResponse = streamReader.ReadToEnd();
                        streamReader.Close();
                    }
                    stream.Close();
                }
            }
            catch (WebException ex)
            {
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                // When the server answered with an error status, its body is read and placed
                // before the exception details in ErrorDescription.
                if (ex.Response != null)
                {
                    WebResponse errorResponse = ex.Response;
                    using (Stream errorStream = errorResponse.GetResponseStream())
                    {
                        using (StreamReader sReader = new StreamReader(errorStream))
                        {
                            ErrorDescription = sReader.ReadToEnd() + @"
                     " + logMessage + @"";
                            sReader.Close();
                        }

                        errorStream.Close();
                    }
                }

                // No return here. Execution falls through to the final return, which yields null,
                // because jsonResponse was never assigned.
                ErrorType = ex.Status.ToString();
                // Runs only when no error body was read. The result is a line break followed by
                // the log message.
                if (string.IsNullOrEmpty(ErrorDescription)) ErrorDescription += @"
                    " + logMessage;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);
            }
            catch (Exception ex)
            {
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                // Non-web failures also fall through and return null, with ErrorType "Error".
                ErrorType = "Error";
                ErrorDescription = logMessage;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);
            }

            return jsonResponse;
        }

        /// <summary>
        /// Executes an HTTP Web Request with error response handling.
        /// </summary>
        /// <typeparam name="T">The object type that must be returned on success.</typeparam>
        /// <typeparam name="U">The object type that should be returned on error.</typeparam>
        /// <param name="URI">The API URL.</param>
        /// <param name="Parameters">Query String Parameters</param>
        /// <param name="Method">GET, PATCH, DELETE, etc...</param>
        /// <param name="Body">The Body object.</param>
        /// <param name="Headers">Header Collection</param>
        /// <param name="SuccessObject">The deserialized JSON response.</param>
        /// <param name="ErrorResponse">The deserialized error response.</param>
        /// <param name="ErrorType">If there was an error during the call.</param>
        /// <param name="ErrorDescription">The error description.</param>
        /// <param name="ContentType">application/json, application/soap+xml, application/x-www-form-urlencoded, etc...</param>
        /// <param name="securityProtocolType">The protocol required by the web service. If unsure, omit this variable and the function will figure out.</param>
        /// <returns></returns>
        public static bool EXECUTE<T, U>(
            string URI,
            string Parameters,
            string Method,
            string Body,
            Dictionary<string, string> Headers,
            out T SuccessObject,
            out U ErrorResponse,
            out string ErrorType,
            out string ErrorDescription,
            string ContentType = "application/json",
            int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            return EXECUTE<T, U>(URI, Parameters, Method, Body, Headers, out SuccessObject, out ErrorResponse, out ErrorType, out ErrorDescription, string.Empty, ContentType, TimeOut, securityProtocolType);
        }

        /// <summary>
        /// Executes an HTTP Web Request with error response handling.
        /// </summary>
        /// <typeparam name="T">The object type that must be returned on success.</typeparam>
        /// <typeparam name="U">The object type that should be returned on error.</typeparam>
        /// <param name="URI">The API URL.</param>
        /// <param name="Parameters">Query String Parameters</param>
        /// <param name="Method">GET, PATCH, DELETE, etc...</param>
        /// <param name="Body">The Body object.</param>
        /// <param name="Headers">Header Collection</param>
        /// <param name="SuccessObject">The deserialized JSON response.</param>
        /// <param name="ErrorResponse">The deserialized error response.</param>
        /// <param name="ErrorType">If there was an error during the call.</param>
        /// <param name="ErrorDescription">The error description.</param>
        /// <param name="ContentType">application/json, application/soap+xml, application/x-www-form-urlencoded, etc...</param>
        /// <param name="securityProtocolType">The protocol required by the web service. If unsure, omit this variable and the function will figure out.</param>
        /// <returns></returns>
        public static bool EXECUTE<T, U>(
            string URI,
            string Parameters,
            string Method,
            string Body,
            Dictionary<string, string> Headers,
            out T SuccessObject,
            out U ErrorResponse,
            out string ErrorType,
            out string ErrorDescription,
            string userAgent = "",
            string ContentType = "application/json",
            int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault)
        {
            // SuccessObject and ErrorResponse are both preset. On every path, at most one of them
            // is set to a non-default value.
            SuccessObject = default;
            ErrorResponse = default;
            ErrorType = null;
            ErrorDescription = null;
            string jsonResponse = null;
            // Holds the reply's Content-Type header. It decides between XML and JSON parsing after
            // the try.
            string responseContentType = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = "?" + Parameters;

                // ServicePointManager settings are process-wide and outlive this call.
                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                HttpWebRequest httpWebRequest = WebRequest.Create(URI + Parameters) as HttpWebRequest;
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = Method;
                if (!string.IsNullOrEmpty(userAgent)) httpWebRequest.UserAgent = userAgent;
                if (Headers != null && Headers.Any())
                    foreach (KeyValuePair<string, string> Header in Headers)
                        httpWebRequest.Headers.Add(Header.Key, Header.Value);

                // Timeout is in milliseconds. The default of 1200 is 1.2 seconds.
                httpWebRequest.Timeout = TimeOut;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact(@"Call: URI =" + URI + ", ?Parameters = " + Parameters + ", Method = " + Method + ", Body = " + Body + @". " + string.Format(@"Headers = {0}, ContentType = {1}, TimeOut = {2}, securityProtocolType = {3}", JsonConvert.SerializeObject(Headers), ContentType, TimeOut, securityProtocolType) + @""));

                if (!string.IsNullOrEmpty(Body))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                        {
                            streamWriter.Write(Body);
                            streamWriter.Close();
                        }

                        ms.Close();
                    }
                }

                // The response object is not disposed here. Only its stream is closed, in the
                // using below.
                HttpWebResponse webResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                using (Stream stream = webResponse.GetResponseStream())
                {
                    // Captured before reading so the format check after the try can use it. For
                    // example, "application/xml; charset=utf-8" contains "xml" and is parsed as
                    // XML.
                    responseContentType = webResponse.ContentType;
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        jsonResponse = streamReader.ReadToEnd();
                        streamReader.Close();
                    }

                    stream.Close();
                }
            }
            catch (WebException ex)
            {
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                // Stays empty when the server sent no response. U is then deserialized from an
                // empty string.
                string jsonResponseErrorContent = string.Empty;
                string responseErrorContentType = string.Empty;
                if (ex.Response != null)
                {
                    // The error body's own Content-Type decides how it is parsed, and can differ
                    // from the success format.
                    responseErrorContentType = ex.Response.ContentType;
                    using (Stream errorStream = ex.Response.GetResponseStream())
                    {
                        using (StreamReader sReader = new StreamReader(errorStream))
                        {
                            jsonResponseErrorContent = sReader.ReadToEnd();
                            sReader.Close();
                        }

                        errorStream.Close();
                    }

                    // Unlike the other overloads, the error body is not added to ErrorDescription.
                    // It goes to ErrorResponse instead.
                    ErrorDescription = logMessage;
                }

                SuccessObject = default;
                ErrorType = ex.Status.ToString();
                // Adds the log message only when there was no server response. ErrorDescription is
                // then a line break followed by the message.
                if (string.IsNullOrEmpty(ErrorDescription)) ErrorDescription += @"
                    " + logMessage;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);

                // The match is case-insensitive and by substring. "text/xml" and
                // "application/soap+xml" both select XML, and anything else, including no content
                // type, is parsed as JSON. A parse failure leaves ErrorResponse at default.
                ErrorResponse = XmlConverter.DeserializeErrorReply<U>(responseErrorContentType, jsonResponseErrorContent);

                return false;
            }
            catch (Exception ex)
            {
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                // Non-web failures leave ErrorResponse at default, because no error body is
                // available.
                SuccessObject = default;
                ErrorType = "Error";
                ErrorDescription = logMessage;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);

                return false;
            }

            // An empty success body gives false with null ErrorType and ErrorDescription, and no
            // response logging.
            if (string.IsNullOrWhiteSpace(jsonResponse))
                return false;

            // The raw reply is logged after redaction, and only on the success path.
            if (SmartApp?.Debug == true)
                SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact(@"Response is: " + jsonResponse));

            // Same substring rule as for errors: any Content-Type containing "xml", in any case,
            // selects XmlConverter. Parse exceptions here are not caught and reach the caller.
            if (!string.IsNullOrEmpty(responseContentType) && responseContentType.ToLower().Contains("xml"))
                SuccessObject = XmlConverter.DeserializeXml<T>(jsonResponse);
            else
                SuccessObject = JsonConvert.DeserializeObject<T>(jsonResponse);

            return true;
        }

        /// <summary>
        /// Executes an HTTP Web Request.
        /// </summary>
        /// <typeparam name="T">The object type that must be returned.</typeparam>
        /// <param name="URI">The API URL.</param>
        /// <param name="Parameters">Query String Parameters</param>
        /// <param name="Method">GET, PATCH, DELETE, etc...</param>
        /// <param name="Body">The Body object.</param>
        /// <param name="Headers">Header Collection</param>
        /// <param name="userAgent">User Agent (default = "")</param>
        /// <param name="ContentType">application/json, application/soap+xml, application/x-www-form-urlencoded, etc...</param>
        /// <param name="TimeOut">Timeout in msec (default = 1200)</param>
        /// <param name="securityProtocolType">The protocol required by the web service. If unsure, omit this variable and the function will figure out</param>
        /// <param name="accept">Header accept value (default = "")</param>
        /// <returns>(success: true/false, object response, object error response, error type, error description)</returns>
        public static async Task<(bool, T, U, string, string)> EXECUTEAsync<T, U>(
            string URI,
            string Parameters,
            string Method,
            string Body,
            Dictionary<string, string> Headers,
            string userAgent = "",
            string ContentType = "application/json",
            int TimeOut = 1200,
            SecurityProtocolType securityProtocolType = SecurityProtocolType.SystemDefault,
            string accept = "")
        {
            // The tuple returned is (success, T result, U error result, ErrorType,
            // ErrorDescription). On success, the last three are default or null.
            T Object = default;
            string ErrorType = null;
            string ErrorDescription = null;
            string jsonResponse = null;
            string responseContentType = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(Parameters))
                    Parameters = "?" + Parameters;

                // ServicePointManager settings are process-wide, so concurrent async calls with
                // different protocols share one setting.
                if (securityProtocolType != SecurityProtocolType.SystemDefault)
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = securityProtocolType;
                }

                HttpWebRequest httpWebRequest = WebRequest.Create(URI + Parameters) as HttpWebRequest;
                httpWebRequest.ContentType = ContentType;
                httpWebRequest.Method = Method;
                // An empty accept value leaves the Accept header unset.
                if (!string.IsNullOrEmpty(accept)) httpWebRequest.Accept = accept;
                if (!string.IsNullOrEmpty(userAgent)) httpWebRequest.UserAgent = userAgent;
                if (Headers != null && Headers.Any())
                    foreach (KeyValuePair<string, string> Header in Headers)
                        httpWebRequest.Headers.Add(Header.Key, Header.Value);

                // HttpWebRequest.Timeout applies only to the synchronous GetResponse and
                // GetRequestStream. The Async calls below are bounded by WebRequestTimeout.
                httpWebRequest.Timeout = TimeOut;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact(@"Call: URI =" + URI + ", ?Parameters = " + Parameters + ", Method = " + Method + ", Body = " + Body + @". " + string.Format(@"Headers = {0}, ContentType = {1}, TimeOut = {2}, securityProtocolType = {3}", JsonConvert.SerializeObject(Headers), ContentType, TimeOut, securityProtocolType) + @""));

                if (!string.IsNullOrEmpty(Body))
                {
                    // The writer is disposed as the using ends. This closes the request stream
                    // before GetResponseAsync is called.
                    using (StreamWriter streamWriter = new StreamWriter(await WebRequestTimeout.WithTimeout(httpWebRequest.GetRequestStreamAsync(), httpWebRequest, TimeOut)))
                        await streamWriter.WriteAsync(Body);
                }

                // The await yields a WebResponse, which is cast to HttpWebResponse for the
                // ContentType property and disposed after reading.
                using (HttpWebResponse webResponse = await WebRequestTimeout.WithTimeout(httpWebRequest.GetResponseAsync(), httpWebRequest, TimeOut) as HttpWebResponse)
                {
                    responseContentType = webResponse.ContentType;
                    using (Stream stream = webResponse.GetResponseStream())
                    using (StreamReader streamReader = new StreamReader(stream))
                        jsonResponse = await streamReader.ReadToEndAsync();
                }
            }
            catch (WebException ex)
            {
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                string jsonResponseErrorContent = string.Empty;
                string responseErrorContentType = string.Empty;
                // The error body and its content type are read only when the server actually
                // answered.
                if (ex.Response != null)
                {
                    responseErrorContentType = ex.Response.ContentType;
                    using (Stream errorStream = ex.Response.GetResponseStream())
                    using (StreamReader sReader = new StreamReader(errorStream))
                        jsonResponseErrorContent = await sReader.ReadToEndAsync();

                    // The server's error body is not put into ErrorDescription. It becomes the U
                    // value in the tuple.
                    ErrorDescription = logMessage;
                }

                Object = default;
                U ErrorObject = default;
                ErrorType = ex.Status.ToString();
                if (string.IsNullOrEmpty(ErrorDescription)) ErrorDescription += @"
                    " + logMessage;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);

                // Case-insensitive substring check on the error Content-Type. Any value containing
                // "xml" selects XML, and anything else selects JSON. A parse failure leaves the
                // error object at default.
                ErrorObject = XmlConverter.DeserializeErrorReply<U>(responseErrorContentType, jsonResponseErrorContent);

                return (false, Object, ErrorObject, ErrorType, ErrorDescription);
            }
            catch (Exception ex)
            {
                string logMessage = @"API Exception Message: " + ex.Message + @".
                            Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + @".
                            Stack Trace: " + ex.StackTrace + @"";

                Object = default;
                ErrorType = "Error";
                ErrorDescription = logMessage;

                if (SmartApp?.Debug == true)
                    SmartApp.Logger.Error(logMessage);

                // Non-web failures return the default U, because no error body was read.
                return (false, Object, default, ErrorType, ErrorDescription);
            }

            // An empty or whitespace-only body gives a false result whose error fields are still
            // null.
            if (string.IsNullOrWhiteSpace(jsonResponse))
                return (false, Object, default, ErrorType, ErrorDescription);

            if (SmartApp?.Debug == true)
                SmartApp.Logger.Info(VelvaTo.Core.Utilities.LogRedactor.Redact(@"Response is: " + jsonResponse));

            // XML or JSON is chosen by the success Content-Type. Parse failures fault the returned
            // task instead of producing a false result.
            if (!string.IsNullOrEmpty(responseContentType) && responseContentType.ToLower().Contains("xml"))
                Object = XmlConverter.DeserializeXml<T>(jsonResponse);
            else
                Object = JsonConvert.DeserializeObject<T>(jsonResponse);

            U ErrorResponse = default;
            return (true, Object, ErrorResponse, ErrorType, ErrorDescription);
        }
    }
}
