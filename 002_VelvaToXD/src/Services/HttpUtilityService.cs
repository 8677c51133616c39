/*
 * Implements IHttpUtility by passing every call straight to the static Utilities.HTTPUtility, so
 * code that holds an IHttpUtility reaches the same HTTP helpers. No method adds logic: arguments,
 * out values and return values go through unchanged. The overloads differ by result shape (a typed
 * object, a raw string, a success object plus an error object, or an awaited tuple) and by whether
 * a user agent, Accept value or request format is given. Optional defaults written here apply only
 * when calling through a HttpUtilityService reference; a call made through IHttpUtility uses the
 * interface's own defaults, as C# takes them from the declared type.
 */
using VelvaTo.Core.Interfaces;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace VelvaTo.XD.Services;

public class HttpUtilityService : IHttpUtility
{
    /// <summary>
    /// Reads the helper's static SmartApp each time, so all instances see the same value.
    /// </summary>
    public ISmartApp SmartApp { get { return Utilities.HTTPUtility.SmartApp; } } 
    /// <summary>
    /// Returns the helper's success flag; result and the two error strings are filled by the
    /// helper.
    /// </summary>
    public bool GET(string uri, string parameters, Dictionary<string, string> headers, out string result, out string errorType, out string errorDescription)
    {
        return Utilities.HTTPUtility.GET(uri, parameters, headers, out result, out errorType, out errorDescription);
    }
    public HttpWebResponse GETHttpWebResponse(string uri, string parameters, Dictionary<string, string> headers)
    {
        return Utilities.HTTPUtility.GETHttpWebResponse(uri, parameters, headers);
    }
    /// <summary>
    /// Typed overload without a user agent; by default the body is sent as application/json with
    /// timeout 1200 over TLS 1.2.
    /// </summary>
    public bool EXECUTE<T>(string uri, string parameters, string method, string body, Dictionary<string, string> headers, out T result, out string errorType, out string errorDescription, string contentType = "application/json", int timeout = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls12)
    {
        return Utilities.HTTPUtility.EXECUTE<T>(uri, parameters, method, body, headers, out result, out errorType, out errorDescription, contentType, timeout, securityProtocolType);
    }

    /// <summary>
    /// Here userAgent is a required positional argument placed before contentType, which tells this
    /// overload apart from the previous one.
    /// </summary>
    public bool EXECUTE<T>(string uri, string parameters, string method, string body, Dictionary<string, string> headers, out T result, out string errorType, out string errorDescription, string userAgent, string contentType = "application/json", int timeout = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls12)
    {
        return Utilities.HTTPUtility.EXECUTE<T>(uri, parameters, method, body, headers, out result, out errorType, out errorDescription, userAgent, contentType, timeout, securityProtocolType);
    }

    /// <summary>
    /// Returns the raw response text from the helper instead of a success flag; errors come back
    /// only through the out strings.
    /// </summary>
    public string EXECUTE(string uri, string parameters, string method, string body, Dictionary<string, string> headers, out string errorType, out string errorDescription, string contentType = "application/json", int timeout = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls12)
    {
        return Utilities.HTTPUtility.EXECUTE(uri, parameters, method, body, headers, out errorType, out errorDescription, contentType, timeout, securityProtocolType);
    }

    public string EXECUTE(string uri, string parameters, string method, string body, Dictionary<string, string> headers, out string errorType, out string errorDescription, string userAgent, string contentType = "application/json", int timeout = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls12)
    {
        return Utilities.HTTPUtility.EXECUTE(uri, parameters, method, body, headers, out errorType, out errorDescription, userAgent, contentType, timeout, securityProtocolType);
    }

    /// <summary>
    /// Fills successObject or errorResponse with the response deserialized as T or U; the bool says
    /// which one the helper took.
    /// </summary>
    public bool EXECUTE<T, U>(string uri, string parameters, string method, string body, Dictionary<string, string> headers, out T successObject, out U errorResponse, out string errorType, out string errorDescription, string contentType = "application/json", int timeout = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls12)
    {
        return Utilities.HTTPUtility.EXECUTE<T, U>(uri, parameters, method, body, headers, out successObject, out errorResponse, out errorType, out errorDescription, contentType, timeout, securityProtocolType);
    }

    /// <summary>
    /// Also takes an accept value, defaulting to an empty string, forwarded with the rest.
    /// </summary>
    public bool EXECUTE<T, U>(string uri, string parameters, string method, string body, Dictionary<string, string> headers, out T successObject, out U errorResponse, out string errorType, out string errorDescription, string userAgent, string contentType = "application/json", int timeout = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls12, string accept = "")
    {
        return Utilities.HTTPUtility.EXECUTE<T, U>(uri, parameters, method, body, headers, out successObject, out errorResponse, out errorType, out errorDescription, userAgent, contentType, timeout, securityProtocolType, accept);
    }

    /// <summary>
    /// Async form: out parameters become one tuple holding the success flag, both objects and the
    /// two error strings.
    /// </summary>
    public Task<(bool sucess, T successObject, U errorObject, string errorType, string errorDescription)> EXECUTEAsync<T, U>(string uri, string parameters, string method, string body, Dictionary<string, string> headers, string userAgent = "", string contentType = "application/json", int timeout = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls12, string accept = "")
    {
        return Utilities.HTTPUtility.EXECUTEAsync<T, U>(uri, parameters, method, body, headers, userAgent, contentType, timeout, securityProtocolType, accept);
    }

    /// <summary>
    /// Takes the body as an object, and requestFormat (Json by default) is forwarded with it to the
    /// helper.
    /// </summary>
    public Task<(bool sucess, T successObject, U errorObject, string errorType, string errorDescription)> EXECUTEAsync<T, U>(string uri, string parameters, string method, object body, Dictionary<string, string> headers, string userAgent = "", string contentType = "application/json", int timeout = 1200, SecurityProtocolType securityProtocolType = SecurityProtocolType.Tls12, string accept = "", Core.Enums.Enums.RequestFormat requestFormat = Core.Enums.Enums.RequestFormat.Json)
    {
        return Utilities.HTTPUtility.EXECUTEAsync<T, U>(uri, parameters, method, body, headers, userAgent, contentType, timeout, securityProtocolType, accept, requestFormat);
    }
}
