using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using CloudflareProvisioner.Lib.Services;
using Microsoft.Extensions.Logging;

namespace CloudflareProvisioner.Desktop;

/// <summary>The authorization request of the browser sign-in and the rules its redirect URI must keep.</summary>
internal static class OAuthRequest
{
    /// <summary>Scopes the OAuth client must be registered with; every one of them has to be granted.</summary>
    public const string Scopes = "account.read zone.read dns.write connectors.write access.read access.write service_tokens.write offline_access";

    /// <summary>
    /// The loopback listener can only bind an http URL on 127.0.0.1 with an unprivileged port and a path ending
    /// in '/'; anything else throws invalid_redirect.
    /// </summary>
    public static Uri ValidateRedirect(string uri)
    {
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed) || parsed.Scheme != Uri.UriSchemeHttp ||
            parsed.Host != "127.0.0.1" || parsed.Port <= 1023 || !parsed.AbsolutePath.EndsWith('/') ||
            parsed.Query.Length > 0 || parsed.Fragment.Length > 0 || parsed.UserInfo.Length > 0)
            throw new OAuthException("invalid_redirect");
        return parsed;
    }

    public static Uri Authorize(DeploymentSettings settings, string state, string challenge) =>
        new(Endpoint(settings, "oauth2/auth") + "?" + string.Join("&", new[]
        {
            ("response_type", "code"),
            ("client_id", settings.OAuthClientId),
            ("redirect_uri", settings.OAuthRedirectUri),
            ("scope", Scopes),
            ("state", state),
            ("code_challenge", challenge),
            ("code_challenge_method", "S256")
        }.Select(p => p.Item1 + "=" + Uri.EscapeDataString(p.Item2))));

    public static string Endpoint(DeploymentSettings settings, string path) => settings.OAuthBaseUrl.TrimEnd('/') + "/" + path;

    public static string? Text(JsonNode? node, string field) =>
        node?[field] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;
}

internal sealed record OAuthTokens(string AccessToken, string? RefreshToken, DateTimeOffset ExpiresAt, string[] Scopes);

/// <summary>
/// Cloudflare OAuth as a public client: authorization code with PKCE (S256) through the default browser and a
/// loopback listener on the configured redirect URI, then token refresh and revocation.
/// </summary>
internal sealed class CloudflareOAuthClient(ILogger log) : IDisposable
{
    private readonly HttpClient http = new(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
    {
        Timeout = TimeSpan.FromSeconds(30)
    };

    public async Task<OAuthSession> SignInAsync(DeploymentSettings settings, Action<Uri> openBrowser, CancellationToken ct)
    {
        var redirect = OAuthRequest.ValidateRedirect(settings.OAuthRedirectUri);
        var verifier = RandomText(32);
        var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        var state = RandomText(16);
        using var listener = new HttpListener();
        listener.Prefixes.Add(redirect.AbsoluteUri);
        try
        {
            listener.Start();
        }
        catch (HttpListenerException ex)
        {
            throw new OAuthException("callback_unavailable", ex.Message);
        }
        openBrowser(OAuthRequest.Authorize(settings, state, challenge));
        log.LogInformation("Waiting for the Cloudflare sign-in in the browser.");
        string code;
        while (true)
        {
            var context = await listener.GetContextAsync().WaitAsync(ct);
            var query = HttpUtility.ParseQueryString(context.Request.Url?.Query ?? "");
            // A callback without this sign-in's state (a stale tab or a forged link) is answered and ignored.
            if (query["state"] != state)
            {
                Answer(context, HttpStatusCode.BadRequest, "This sign-in link is not the current one. Return to Cloudflare Provisioner.");
                continue;
            }
            var error = query["error"];
            Answer(context, HttpStatusCode.OK, error is null
                ? "Sign-in complete. You can close this window and return to Cloudflare Provisioner."
                : "Sign-in was not completed. Return to Cloudflare Provisioner.");
            if (error is not null) throw new OAuthException(error, query["error_description"]);
            code = query["code"] ?? throw new OAuthException("sign_in_failed", "The callback carried no code.");
            break;
        }

        var tokens = await RequestTokensAsync(settings, ct,
            ("grant_type", "authorization_code"),
            ("code", code),
            ("redirect_uri", settings.OAuthRedirectUri),
            ("client_id", settings.OAuthClientId),
            ("code_verifier", verifier));
        var missing = OAuthRequest.Scopes.Split(' ').Except(tokens.Scopes).ToArray();
        if (missing.Length > 0)
        {
            await RevokeAsync(settings, tokens.RefreshToken ?? tokens.AccessToken, CancellationToken.None);
            throw new OAuthException("missing_scopes", string.Join(' ', missing));
        }
        log.LogInformation("Cloudflare OAuth code exchanged; scopes: {Scopes}.", string.Join(' ', tokens.Scopes));
        return new OAuthSession(this, settings, tokens);
    }

    internal Task<OAuthTokens> RefreshAsync(DeploymentSettings settings, string refreshToken, CancellationToken ct) =>
        RequestTokensAsync(settings, ct,
            ("grant_type", "refresh_token"),
            ("refresh_token", refreshToken),
            ("client_id", settings.OAuthClientId));

    internal async Task<bool> RevokeAsync(DeploymentSettings settings, string token, CancellationToken ct)
    {
        try
        {
            using var response = await http.PostAsync(OAuthRequest.Endpoint(settings, "oauth2/revoke"),
                new FormUrlEncodedContent([new("token", token), new("client_id", settings.OAuthClientId)]), ct);
            log.LogInformation("Cloudflare OAuth revocation: HTTP {Status}.", (int)response.StatusCode);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException)
        {
            log.LogWarning("Cloudflare OAuth revocation failed: {Message}", ex.Message);
            return false;
        }
    }

    private async Task<OAuthTokens> RequestTokensAsync(DeploymentSettings settings, CancellationToken ct, params (string Key, string Value)[] form)
    {
        using var response = await http.PostAsync(OAuthRequest.Endpoint(settings, "oauth2/token"),
            new FormUrlEncodedContent(form.Select(p => new KeyValuePair<string, string>(p.Key, p.Value))), ct);
        var text = await response.Content.ReadAsStringAsync(ct);
        JsonNode? json = null;
        try
        {
            json = JsonNode.Parse(text);
        }
        catch (JsonException)
        {
        }
        var access = OAuthRequest.Text(json, "access_token");
        if (!response.IsSuccessStatusCode || access is null)
            throw new OAuthException(OAuthRequest.Text(json, "error") ?? "sign_in_failed",
                OAuthRequest.Text(json, "error_description") ?? $"Token endpoint answered HTTP {(int)response.StatusCode}.");
        var lifetime = json?["expires_in"] is JsonValue seconds && seconds.TryGetValue<int>(out var value) ? value : 3600;
        // A token answer without scope grants what was asked (RFC 6749 §5.1).
        var scopes = (OAuthRequest.Text(json, "scope") ?? OAuthRequest.Scopes).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return new OAuthTokens(access, OAuthRequest.Text(json, "refresh_token"), DateTimeOffset.UtcNow.AddSeconds(lifetime), scopes);
    }

    private static void Answer(HttpListenerContext context, HttpStatusCode status, string message)
    {
        var page = Encoding.UTF8.GetBytes($"<!doctype html><meta charset=\"utf-8\"><title>Cloudflare Provisioner</title><p>{WebUtility.HtmlEncode(message)}</p>");
        context.Response.StatusCode = (int)status;
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.OutputStream.Write(page);
        context.Response.Close();
    }

    private static string RandomText(int bytes) => Base64Url(RandomNumberGenerator.GetBytes(bytes));

    private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public void Dispose() => http.Dispose();
}

/// <summary>The tokens of one sign-in, kept in memory only; the access token is refreshed shortly before it expires.</summary>
internal sealed class OAuthSession(CloudflareOAuthClient client, DeploymentSettings settings, OAuthTokens tokens) : IDisposable
{
    private readonly SemaphoreSlim gate = new(1, 1);
    private OAuthTokens? current = tokens;

    public Uri ApiBase => new(settings.ApiBaseUrl);

    public bool IsAvailable => current is { } t && (t.ExpiresAt > DateTimeOffset.UtcNow || t.RefreshToken is not null);

    public async Task<string> AccessTokenAsync(CancellationToken ct)
    {
        await gate.WaitAsync(ct);
        try
        {
            var held = current ?? throw new OAuthException("session_expired");
            if (held.ExpiresAt - TimeSpan.FromSeconds(30) > DateTimeOffset.UtcNow) return held.AccessToken;
            if (held.RefreshToken is null) throw new OAuthException("session_expired");
            try
            {
                current = await client.RefreshAsync(settings, held.RefreshToken, ct);
            }
            catch (OAuthException ex)
            {
                current = null;
                throw new OAuthException("session_expired", ex.Reason);
            }
            // A refresh answer without a new refresh token keeps the old one.
            if (current.RefreshToken is null) current = current with { RefreshToken = held.RefreshToken };
            return current.AccessToken;
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>Revokes the refresh and access tokens at Cloudflare; false when either could not be confirmed.</summary>
    public async Task<bool> RevokeAsync(CancellationToken ct)
    {
        var held = current;
        current = null;
        if (held is null) return true;
        var revoked = held.RefreshToken is null || await client.RevokeAsync(settings, held.RefreshToken, ct);
        return await client.RevokeAsync(settings, held.AccessToken, ct) && revoked;
    }

    public void Dispose() => current = null;
}

/// <summary>
/// Adds the session's bearer token to calls on the configured API origin only, and turns a 401 into
/// session_expired.
/// </summary>
internal sealed class OAuthBearerHandler(OAuthSession session, HttpMessageHandler inner) : DelegatingHandler(inner)
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (request.RequestUri is { IsAbsoluteUri: true } uri &&
            Uri.Compare(uri, session.ApiBase, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await session.AccessTokenAsync(cancellationToken));
        var response = await base.SendAsync(request, cancellationToken);
        if (response.StatusCode != HttpStatusCode.Unauthorized) return response;
        response.Dispose();
        throw new OAuthException("session_expired");
    }
}

/// <summary>Checks that the signed-in session reaches the configured account and zone with the scopes it needs.</summary>
internal static class OAuthAccessVerifier
{
    public static async Task VerifyAsync(HttpClient http, DeploymentSettings settings, CancellationToken ct)
    {
        var api = settings.ApiBaseUrl.TrimEnd('/') + "/";
        var account = $"accounts/{settings.AccountId}";
        var zonePath = $"zones/{settings.ZoneId}";
        await GetAsync(http, api + account, "resource_access_denied", ct);
        var zone = await GetAsync(http, api + zonePath, "resource_access_denied", ct);
        if (!string.Equals(OAuthRequest.Text(zone, "name"), settings.Domain, StringComparison.OrdinalIgnoreCase) ||
            OAuthRequest.Text(zone?["account"], "id") != settings.AccountId)
            throw new OAuthException("resource_access_denied", $"Zone {settings.ZoneId} is not {settings.Domain} in account {settings.AccountId}.");
        // Cheap reads confirm that the grant reaches the tunnels, DNS records and account-level Access.
        foreach (var path in new[] { $"{account}/cfd_tunnel?per_page=1", $"{zonePath}/dns_records?per_page=1", $"{account}/access/apps", $"{account}/access/service_tokens" })
            await GetAsync(http, api + path, "missing_scopes", ct);
    }

    private static async Task<JsonNode?> GetAsync(HttpClient http, string uri, string deniedReason, CancellationToken ct)
    {
        using var response = await http.GetAsync(uri, ct);
        if (response.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.NotFound)
            throw new OAuthException(deniedReason, $"GET {uri}: HTTP {(int)response.StatusCode}");
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync(ct))?["result"];
    }
}
