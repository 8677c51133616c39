/*
 * Outgoing message handler that lets the rest of the pipeline build the response first and then
 * adds hardening headers to it. Framing is denied unless a framing header is already present, the
 * Server header is replaced with a generic value, and HSTS is added only when the request came
 * over HTTPS, either directly or as reported by a proxy's X-Forwarded-Proto.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelvaTo.SQLServer.Filters;

public class SecurityHeadersHandler : DelegatingHandler {
    /// <summary>
    /// HSTS lifetime in seconds: 31536000 = 365 × 86400, one year, applied to subdomains as well.
    /// </summary>
    private const string? StrictTransportSecurity = "max-age=31536000; includeSubDomains";
    
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, 
        System.Threading.CancellationToken cancellationToken) {
        var response = await base.SendAsync(request, cancellationToken);

        // X-Frame-Options set by the controller is kept; otherwise framing is denied.
        if (!response.Headers.Contains("X-Frame-Options")) {
            response.Headers.TryAddWithoutValidation("X-Frame-Options", "DENY");
        }
            
        // Removing before adding makes the generic value replace the original server
        // identification rather than sit beside it as a second value.
        var serverRemoved = response.Headers.Remove("Server");
        response.Headers.TryAddWithoutValidation("Server", "Unknown");
        
        response.Headers.TryAddWithoutValidation("X-Content-Type-Options", "nosniff");
        
        response.Headers.TryAddWithoutValidation("X-XSS-Protection", "1; mode=block");
        
        response.Headers.TryAddWithoutValidation("Referrer-Policy", "no-referrer");

        response.Headers.TryAddWithoutValidation("Cache-Control", "no-store");

        if (IsHttps(request)) {
            response.Headers.TryAddWithoutValidation("Strict-Transport-Security", StrictTransportSecurity);
        }

        return response;
    }

    private static bool IsHttps(HttpRequestMessage request) {
        if (request.RequestUri?.Scheme == Uri.UriSchemeHttps) {
            return true;
        }
        
        // Behind a proxy that terminates TLS the URI scheme is http, so a forwarded https value,
        // matched case-insensitively, still counts as HTTPS.
        if (request.Headers.TryGetValues("X-Forwarded-Proto", out var forwardedProtoValues)) {
            return forwardedProtoValues.Any(v => 
                v.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase));
        }
        
        return false;
    }
}
