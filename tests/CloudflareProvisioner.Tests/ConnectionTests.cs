/*
 * Exercises ConnectionTest, which checks three legs of a hostname: the local service, the tunnel
 * as reported by a health callback, and the public route. The first test provisions a client
 * through the signed-in harness against a loopback HttpListener, marks its tunnel connected in the
 * server and runs the check. The second feeds the health callback a faulted task and then a fixed
 * inactive status, to show how each leg reports failure.
 */
using System.Net;
using CloudflareProvisioner.Desktop;
using CloudflareProvisioner.Lib.Dto;
using CloudflareProvisioner.Lib.Models;
using Xunit;

namespace CloudflareProvisioner.Tests;

public class ConnectionTests
{
    [Fact]
    public async Task LocalAndTunnelChecks_PassForARunningServiceAndAConnectedTunnel()
    {
        using var h = await Harness.SignedInAsync();
        var address = $"http://127.0.0.1:{Harness.FreePort()}/";
        using var service = new HttpListener();
        service.Prefixes.Add(address);
        service.Start();
        // Answers only the first request with 200; no later request to this listener gets a reply.
        _ = Task.Run(async () =>
        {
            var context = await service.GetContextAsync();
            context.Response.StatusCode = 200;
            context.Response.Close();
        });
        // The conflict callback always answers Cancel, and of the four policy and token options
        // only the bypass policy is requested.
        var result = await h.Api.ProvisionClientWithConflictsAsync("shop20", address, (_, _) => Task.FromResult(ConflictChoice.Cancel),
            serviceToken: false, publicPolicy: false, bypassPolicy: true, accountAccess: false);
        // Marks the tunnel as connected in the server, so the health call made by the check
        // reports it connected.
        h.Cloudflare.Connect(result.TunnelId);
        // The health source is a delegate, which is what lets the second test supply a faulted or
        // fixed result with no server at all.
        using var test = ConnectionTest.Create(ct => h.Api.GetTunnelHealthAsync(result.TunnelId, result.Hostname, ct));

        // Without a local address the tunnel's own ingress service is probed.
        var report = await test.RunAsync(result.Hostname, null, default);

        Assert.Equal(new ConnectionCheck(ConnectionOutcome.LocalOk, "HTTP 200"), report.Local);
        Assert.Equal(ConnectionOutcome.TunnelConnected, report.Tunnel.Outcome);
        // The .test name resolves nowhere, so the public leg cannot pass here.
        Assert.False(report.Public.Passed);
        Assert.False(report.Passed);
    }

    [Fact]
    public async Task FailingLegs_AreTold()
    {
        // A faulted health task becomes TunnelUnknown carrying the exception message; the local
        // address is a port just released with nothing listening, so the local leg is unreachable.
        using var unknown = ConnectionTest.Create(_ => Task.FromException<TunnelHealth>(new HttpRequestException("API down")));
        var report = await unknown.RunAsync("x.example.test", $"http://127.0.0.1:{Harness.FreePort()}/", default);
        Assert.Equal(ConnectionOutcome.LocalUnreachable, report.Local.Outcome);
        Assert.Equal(new ConnectionCheck(ConnectionOutcome.TunnelUnknown, "API down"), report.Tunnel);

        using var inactive = ConnectionTest.Create(_ => Task.FromResult(new TunnelHealth("inactive", 0, null)));
        report = await inactive.RunAsync("x.example.test", null, default);
        // Here the null local address leaves the local leg skipped, while the status "inactive"
        // gives TunnelDisconnected.
        Assert.True(report.Local.Skipped);
        Assert.Equal(ConnectionOutcome.TunnelDisconnected, report.Tunnel.Outcome);
    }
}
