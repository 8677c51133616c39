// Stands in for Microsoft.Owin (Katana): the request/response context the middleware sees, over HttpListener.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    /// <summary>
    /// Only the indexer, Append and enumeration are offered here; Katana's header dictionary also
    /// has members such as Remove, ContainsKey and GetValues.
    /// </summary>
    public interface IHeaderDictionary : IEnumerable<KeyValuePair<string, string[]>>
    {
        /// <summary>All values of the header joined by commas; null when absent. Setting replaces it.</summary>
        string this[string key] { get; set; }
        void Append(string key, string value);
    }

    /// <summary>
    /// Only Request and Response exist here; Katana's context also carries the Environment
    /// dictionary and Authentication.
    /// </summary>
    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
    }

    /// <summary>
    /// Query, cookies and call cancellation are absent here, unlike Katana's IOwinRequest; the
    /// query string can only be read through Uri.
    /// </summary>
    public interface IOwinRequest
    {
        string Method { get; }
        string Scheme { get; }
        HostString Host { get; }
        PathString PathBase { get; set; }
        PathString Path { get; set; }
        /// <summary>The full request address as the client sent it.</summary>
        Uri Uri { get; }
        IHeaderDictionary Headers { get; }
        string RemoteIpAddress { get; }
        bool IsLocal { get; }
        Stream Body { get; }
        IPrincipal User { get; set; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        string ContentType { get; set; }
        long? ContentLength { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; }
        void Redirect(string location);
        Task WriteAsync(string text);
    }

    /// <summary>A path that is empty or starts with '/', compared without regard to case.</summary>
    public struct PathString : IEquatable<PathString>
    {
        public static readonly PathString Empty = new PathString(string.Empty);

        public PathString(string value)
        {
            if (!string.IsNullOrEmpty(value) && value[0] != '/')
                throw new ArgumentException("The path must start with '/'.", nameof(value));
            Value = value;
        }

        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);

        public bool StartsWithSegments(PathString other) => StartsWithSegments(other, out _);

        /// <summary>True when this path is <paramref name="other"/> or lies below it; the rest goes to remaining.</summary>
        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            string value = Value ?? string.Empty, prefix = other.Value ?? string.Empty;
            if (value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && (value.Length == prefix.Length || value[prefix.Length] == '/'))
            {
                remaining = new PathString(value.Substring(prefix.Length));
                return true;
            }
            remaining = Empty;
            return false;
        }

        public PathString Add(PathString other) => new PathString((Value ?? string.Empty) + other.Value);
        public static PathString operator +(PathString a, PathString b) => a.Add(b);
        public bool Equals(PathString other) => string.Equals(Value ?? string.Empty, other.Value ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is PathString p && Equals(p);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Value ?? string.Empty);
        public override string ToString() => Value ?? string.Empty;
    }

    /// <summary>The Host header value: name and, when given, port.</summary>
    public struct HostString
    {
        public HostString(string value) { Value = value; }
        public string Value { get; }
        public override string ToString() => Value ?? string.Empty;
    }

    internal sealed class OwinContext : IOwinContext
    {
        public OwinContext(HttpListenerContext context)
        {
            Request = new OwinRequest(context.Request);
            Response = new OwinResponse(context.Response);
        }

        public IOwinRequest Request { get; }
        public IOwinResponse Response { get; }
    }

    internal sealed class OwinRequest : IOwinRequest
    {
        readonly HttpListenerRequest _request;

        public OwinRequest(HttpListenerRequest request)
        {
            _request = request;
            Path = new PathString(Uri.UnescapeDataString(request.Url.AbsolutePath));
            PathBase = PathString.Empty;
            Headers = new HeaderDictionary(request.Headers);
        }

        public string Method => _request.HttpMethod;
        public string Scheme => _request.Url.Scheme;
        public HostString Host => new HostString(_request.UserHostName);
        public PathString PathBase { get; set; }
        public PathString Path { get; set; }
        public Uri Uri => _request.Url;
        public IHeaderDictionary Headers { get; }
        public string RemoteIpAddress => _request.RemoteEndPoint?.Address.ToString();
        public bool IsLocal => _request.IsLocal;
        public Stream Body => _request.InputStream;
        public IPrincipal User { get; set; }
    }

    internal sealed class OwinResponse : IOwinResponse
    {
        readonly HttpListenerResponse _response;

        public OwinResponse(HttpListenerResponse response)
        {
            _response = response;
            Headers = new HeaderDictionary(response.Headers);
        }

        /// <summary>True once the body was touched, after which the status and headers are fixed.</summary>
        internal bool Started { get; private set; }

        public int StatusCode { get => _response.StatusCode; set => _response.StatusCode = value; }
        public string ReasonPhrase { get => _response.StatusDescription; set => _response.StatusDescription = value; }
        public string ContentType { get => _response.ContentType; set => _response.ContentType = value; }

        public long? ContentLength
        {
            // A length of zero reads back as null, and assigning null is ignored rather than
            // removing the header, whereas Katana reads 0 for a zero Content-Length header and
            // removes the header on null.
            get => _response.ContentLength64 > 0 ? _response.ContentLength64 : (long?)null;
            set { if (value.HasValue) _response.ContentLength64 = value.Value; }
        }

        public IHeaderDictionary Headers { get; }

        public Stream Body
        {
            get { Started = true; return _response.OutputStream; }
        }

        public void Redirect(string location)
        {
            StatusCode = 302;
            _response.RedirectLocation = location;
        }

        public Task WriteAsync(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return Body.WriteAsync(data, 0, data.Length);
        }
    }

    internal sealed class HeaderDictionary : IHeaderDictionary
    {
        readonly NameValueCollection _headers;

        public HeaderDictionary(NameValueCollection headers) { _headers = headers; }

        public string this[string key]
        {
            get => _headers[key];
            set => _headers.Set(key, value);
        }

        public void Append(string key, string value) => _headers.Add(key, value);

        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() =>
            _headers.AllKeys.Select(k => new KeyValuePair<string, string[]>(k, _headers.GetValues(k))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
