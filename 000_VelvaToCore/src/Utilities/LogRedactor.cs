using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// Masks secret values (passwords, keys, tokens, connection-string credentials and bearer
    /// tokens) in text about to be logged. Names stay; only values become "***".
    /// </summary>
    public static class LogRedactor
    {
        public const string Mask = "***";

        private const string SecretNames =
            @"password|passwd|pwd|secret|client_?secret|secret_?key|api_?key|x-api-key|apikey|access_?token|refresh_?token|token|authorization|cookie|licen[cs]e_?key";

        // "name": "value" in JSON.
        private static readonly Regex JsonPair = new Regex(
            "(\"(?:" + SecretNames + ")\"\\s*:\\s*)(\"(?:[^\"\\\\]|\\\\.)*\"|[^,}\\]\\s]+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // name=value (query strings, connection strings) and name: value (headers).
        private static readonly Regex PlainPair = new Regex(
            @"(\b(?:" + SecretNames + @")\b\s*[=:]\s*)(?!\s*"")(?:Bearer\s+|Basic\s+)?[^\s&;,""'}\]]+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // A JSON-serialised header: {"Key":"Authorization","Value":["Bearer ..."]}.
        private static readonly Regex HeaderEntry = new Regex(
            "(\"Key\"\\s*:\\s*\"(?:" + SecretNames + ")\"\\s*,\\s*\"Value\"\\s*:\\s*)(\\[[^\\]]*\\]|\"(?:[^\"\\\\]|\\\\.)*\")",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex Bearer = new Regex(@"\b(Bearer|Basic)\s+[A-Za-z0-9\-._~+/=]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string Redact(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            text = HeaderEntry.Replace(text, m => m.Groups[1].Value + "\"" + Mask + "\"");
            text = JsonPair.Replace(text, m => m.Groups[1].Value + "\"" + Mask + "\"");
            text = PlainPair.Replace(text, m => m.Groups[1].Value + Mask);
            return Bearer.Replace(text, m => m.Groups[1].Value + " " + Mask);
        }
    }

    /// <summary>
    /// Web API handler that masks secrets in the body of error responses (4xx/5xx), so an
    /// exception text carrying a password or key is not handed to the caller or to logs.
    /// </summary>
    public class SecretRedactionHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if ((int)response.StatusCode < 400 || response.Content == null)
                return response;

            MediaTypeHeaderValue contentType = response.Content.Headers.ContentType;
            var mediaType = contentType?.MediaType ?? string.Empty;
            if (!mediaType.Contains("json") && !mediaType.StartsWith("text/") && !mediaType.Contains("xml"))
                return response;

            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var redacted = LogRedactor.Redact(body);
            if (redacted != body)
            {
                var content = new StringContent(redacted, Encoding.UTF8);
                content.Headers.ContentType = contentType;
                response.Content = content;
            }
            return response;
        }
    }
}
