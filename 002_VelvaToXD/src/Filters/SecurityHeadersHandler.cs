/*
 * Message handler that lets the inner pipeline produce the response, then strips Server and
 * X-Powered-By and adds fixed security headers. HSTS is added only for HTTPS requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace VelvaTo.XD.Filters
{
    public class SecurityHeadersHandler : DelegatingHandler
    {
        /// <summary>
        /// 31536000 seconds is 365 days.
        /// </summary>
        private const string _hstsValue = "max-age=31536000; includeSubDomains";

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                     CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            // Removal happens after the inner handler returns, so it covers headers the pipeline
            // has set.
            response.Headers.Remove("Server");
            response.Headers.Remove("X-Powered-By");

            // Headers are added without format validation, so each value passes through as
            // written.
            response.Headers.TryAddWithoutValidation("X-Content-Type-Options", "nosniff");
            response.Headers.TryAddWithoutValidation("X-Frame-Options", "DENY");
            response.Headers.TryAddWithoutValidation("Content-Security-Policy", "frame-ancestors 'none'");
            response.Headers.TryAddWithoutValidation("Referrer-Policy", "strict-origin-when-cross-origin");
            response.Headers.TryAddWithoutValidation("Cache-Control", "no-store");

            if (IsHttpsRequest(request))
            {
                response.Headers.TryAddWithoutValidation("Strict-Transport-Security", _hstsValue);
            }

            return response;
        }

        private static bool IsHttpsRequest(HttpRequestMessage request)
        {
            if (request.RequestUri?.Scheme == Uri.UriSchemeHttps)
            {
                return true;
            }

            // Covers HTTPS that ends at a proxy, where the request URI is HTTP. Any
            // X-Forwarded-Proto value of https, in any case, still counts as HTTPS.
            if (request.Headers.TryGetValues("X-Forwarded-Proto", out IEnumerable<string> values))
            {
                return values.Any(value => value.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase));
            }

            return false;
        }
    }
}
