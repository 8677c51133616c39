/*
 * Drives sign-in, token refresh, revocation and the access checks of the OAuth session against the
 * local server through Harness. Most tests set up the server or the callback port before sign-in
 * (token lifetime, consent, granted scopes, a busy listener, a foreign domain) and assert on the
 * Reason code of the OAuthException that follows. Others read Harness.Bearers to see which token
 * each request carried, and the redirect test calls the static validator alone.
 */
using System.Net;
using System.Net.Http.Headers;
using CloudflareProvisioner.Desktop;
using CloudflareProvisioner.Lib.Services;
using Xunit;

namespace CloudflareProvisioner.Tests;

public class OAuthTests
{
    [Fact]
    public async Task SignIn_ExchangesTheCode_AndRevokeEndsTheGrantAtCloudflare()
    {
        using var h = await Harness.SignedInAsync();
        await OAuthAccessVerifier.VerifyAsync(h.Http, h.Settings, default);
        Assert.True(h.Session.IsAvailable);
        // Keeps the last bearer actually sent so it can be replayed later without the session.
        var token = h.Bearers.Last();

        Assert.True(await h.Session.RevokeAsync(default));

        Assert.False(h.Session.IsAvailable);
        using var raw = new HttpClient();
        raw.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // A plain client with the old token shows the grant ended at the server, not only in the
        // local session.
        Assert.Equal(HttpStatusCode.Unauthorized, (await raw.GetAsync(h.Cloudflare.ApiBase + h.Account)).StatusCode);
    }

    [Fact]
    public async Task ExpiredAccessToken_IsRefreshedBeforeTheCall()
    {
        // A one-second lifetime and a 1.2-second wait ensure the first access token has expired
        // before the next call.
        using var h = await Harness.SignedInAsync(c => c.TokenLifetime = TimeSpan.FromSeconds(1));
        await Task.Delay(1200);

        await OAuthAccessVerifier.VerifyAsync(h.Http, h.Settings, default);

        Assert.True(h.Session.IsAvailable);
        // At least two distinct bearers show a new token was obtained and sent after the expired
        // one.
        Assert.True(h.Bearers.Distinct().Count() > 1);
    }

    [Fact]
    public async Task TokenRejectedByTheApi_EndsAsSessionExpired()
    {
        using var h = await Harness.SignedInAsync();
        await OAuthAccessVerifier.VerifyAsync(h.Http, h.Settings, default);
        using var revoke = new HttpClient();
        // The access token is revoked straight at the server, so the session still holds a token
        // the API now rejects.
        await revoke.PostAsync(new Uri(h.Cloudflare.BaseAddress, "oauth2/revoke"),
            new FormUrlEncodedContent([new("token", h.Bearers.Last()!), new("client_id", h.Cloudflare.ClientId)]));

        var error = await Assert.ThrowsAsync<OAuthException>(() => OAuthAccessVerifier.VerifyAsync(h.Http, h.Settings, default));
        Assert.Equal("session_expired", error.Reason);
    }

    [Fact]
    public async Task DeniedConsent_GivesAccessDenied()
    {
        using var h = new Harness(c => c.Consent = false);
        var error = await Assert.ThrowsAsync<OAuthException>(h.SignInAsync);
        Assert.Equal("access_denied", error.Reason);
    }

    [Fact]
    public async Task PartlyGrantedScopes_GiveMissingScopes()
    {
        // The granted set lacks access.write, so sign-in fails and the message names that scope.
        using var h = new Harness(c => c.GrantedScopes = ["account.read", "zone.read", "offline_access"]);
        var error = await Assert.ThrowsAsync<OAuthException>(h.SignInAsync);
        Assert.Equal("missing_scopes", error.Reason);
        Assert.Contains("access.write", error.Message);
    }

    [Fact]
    public async Task BusyCallbackPort_GivesCallbackUnavailable()
    {
        using var h = new Harness();
        using var other = new HttpListener();
        // Holding the exact callback prefix first makes the session's own listener fail to start.
        other.Prefixes.Add(h.Settings.OAuthRedirectUri);
        other.Start();
        var error = await Assert.ThrowsAsync<OAuthException>(h.SignInAsync);
        Assert.Equal("callback_unavailable", error.Reason);
    }

    [Theory]
    [InlineData("https://127.0.0.1:53219/oauth/callback/")]
    [InlineData("http://localhost:53219/oauth/callback/")]
    [InlineData("http://127.0.0.1:1023/oauth/callback/")]
    [InlineData("http://127.0.0.1:53219/oauth/callback")]
    [InlineData("http://127.0.0.1:53219/oauth/callback/?x=1")]
    [InlineData("not a url")]
    public void RedirectOutsideTheLoopbackRules_IsRefused(string uri)
    {
        Assert.Equal("invalid_redirect", Assert.Throws<OAuthException>(() => OAuthRequest.ValidateRedirect(uri)).Reason);
        Assert.Equal(53219, OAuthRequest.ValidateRedirect("http://127.0.0.1:53219/oauth/callback/").Port);
    }

    [Fact]
    public async Task ZoneOfAnotherDomain_GivesResourceAccessDenied()
    {
        // Sign-in succeeds, but the settings name other.test, which is not the server's zone, so
        // verification refuses access.
        using var h = new Harness(domain: "other.test");
        await h.SignInAsync();
        var error = await Assert.ThrowsAsync<OAuthException>(() => OAuthAccessVerifier.VerifyAsync(h.Http, h.Settings, default));
        Assert.Equal("resource_access_denied", error.Reason);
    }

    [Fact]
    public async Task BearerToken_GoesOnlyToTheApiOrigin()
    {
        using var h = await Harness.SignedInAsync();
        // The request to an unused loopback port fails, and the recorded null shows no
        // Authorization header went to an origin other than the API.
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => h.Http.GetAsync($"http://127.0.0.1:{Harness.FreePort()}/"));
        Assert.Null(h.Bearers.Last());
    }
}
