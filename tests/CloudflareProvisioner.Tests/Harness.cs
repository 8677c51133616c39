/*
 * Builds a local CloudflareServer and an API client signed in to it, for the tests to share. The
 * constructor picks a loopback redirect port and derives DeploymentSettings from the server;
 * SignInAsync must run next, since Session, Http and Api stay null until it completes. Each
 * request sent through Http passes the bearer handler, then a recorder of the Authorization
 * parameter, then logging, then a handler that neither follows redirects nor keeps cookies. The
 * assembly attribute makes all tests in it run one at a time.
 */
using System.Net;
using System.Net.Sockets;
using Cloudflare.Stub;
using CloudflareProvisioner.Desktop;
using CloudflareProvisioner.Lib.Http;
using CloudflareProvisioner.Lib.Services;
using Microsoft.Extensions.Logging.Abstractions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CloudflareProvisioner.Tests;

/// <summary>The Cloudflare stand-in and a session signed in to it, joined the way MainWindow joins them.</summary>
internal sealed class Harness : IDisposable
{
    private readonly HttpClient browser = new();

    public CloudflareServer Cloudflare { get; }
    public DeploymentSettings Settings { get; }
    public CloudflareOAuthClient OAuth { get; } = new(NullLogger.Instance);
    public OAuthSession Session { get; private set; } = null!;
    public HttpClient Http { get; private set; } = null!;
    public CloudflareApiService Api { get; private set; } = null!;
    /// <summary>The bearer token of every API call, null where none was sent.</summary>
    public List<string?> Bearers { get; } = [];
    public string Account => $"accounts/{Cloudflare.AccountId}";
    public string Zone => $"zones/{Cloudflare.ZoneId}";

    public Harness(Action<CloudflareServer>? setup = null, string? domain = null)
    {
        // The port is chosen before anything else because the server and the settings must both
        // know the callback address before sign-in starts.
        var redirect = $"http://127.0.0.1:{FreePort()}/oauth/callback/";
        Cloudflare = new CloudflareServer { RedirectUri = redirect };
        setup?.Invoke(Cloudflare);
        // The domain argument lets a test name a domain other than the server's zone.
        Settings = new DeploymentSettings(Cloudflare.ClientId, Cloudflare.AccountId, Cloudflare.ZoneId, domain ?? Cloudflare.ZoneName,
            "http://localhost:5581", "", redirect, Cloudflare.ApiBase.AbsoluteUri, Cloudflare.BaseAddress.AbsoluteUri);
    }

    public static async Task<Harness> SignedInAsync(Action<CloudflareServer>? setup = null)
    {
        var harness = new Harness(setup);
        await harness.SignInAsync();
        return harness;
    }

    /// <summary>Signs in with a browser that follows the authorize redirect back to the loopback listener.</summary>
    public async Task SignInAsync()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // The browser callback fires a GET without awaiting it, so the authorize request can
        // follow its redirect to the loopback listener while SignInAsync waits; the 20-second
        // token bounds the whole flow.
        Session = await OAuth.SignInAsync(Settings, uri => _ = browser.GetAsync(uri), timeout.Token);
        // The recorder sits inside OAuthBearerHandler, so it sees the header as actually sent,
        // including a token refreshed just before the call.
        Http = new HttpClient(new OAuthBearerHandler(Session, new Recorder(Bearers,
            new HttpLoggingHandler(NullLogger.Instance, new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }))))
        {
            BaseAddress = new Uri(Settings.ApiBaseUrl)
        };
        Api = new CloudflareApiService("oauth-session", Settings.AccountId, Settings.ZoneId, Settings.Domain, Http, NullLogger<CloudflareApiService>.Instance);
    }

    public static int FreePort()
    {
        // Port 0 lets the operating system pick a free port, which is read and then released for a
        // later listener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Dispose()
    {
        // Null-conditional because sign-in may never have run or may have thrown before these were
        // set.
        Http?.Dispose();
        Session?.Dispose();
        OAuth.Dispose();
        browser.Dispose();
        Cloudflare.Dispose();
    }

    private sealed class Recorder(List<string?> bearers, HttpMessageHandler inner) : DelegatingHandler(inner)
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            bearers.Add(request.Headers.Authorization?.Parameter);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
