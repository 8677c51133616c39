/*
 * A delegating handler that writes two information entries per call: method, address and request
 * body before passing the request on, then status code, method, address and answer body. Each body
 * is clipped to MaxBody characters.
 */
using Microsoft.Extensions.Logging;

namespace CloudflareProvisioner.Lib.Http;

/// <summary>
/// Logs each request and answer with its body; the logger is expected to mask secrets.
/// </summary>
public sealed class HttpLoggingHandler(ILogger logger, HttpMessageHandler inner) : DelegatingHandler(inner)
{
    private const int MaxBody = 4000;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A request without content logs an empty body.
        var sent = request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        logger.LogInformation("HTTP {Method} {Uri} {Body}", request.Method, request.RequestUri, Clip(sent));
        var response = await base.SendAsync(request, cancellationToken);
        var received = await response.Content.ReadAsStringAsync(cancellationToken);
        logger.LogInformation("HTTP {Status} {Method} {Uri} {Body}", (int)response.StatusCode, request.Method, request.RequestUri, Clip(received));
        return response;
    }

    /// <summary>
    /// A 5000-character body logs its first 4000 characters followed by "…". A body of 4000
    /// characters or fewer passes unchanged.
    /// </summary>
    private static string Clip(string text) => text.Length <= MaxBody ? text : text[..MaxBody] + "…";
}
