/*
 * Runs the provisioning API's create, remove, health and policy calls against the Cloudflare
 * endpoints of a signed-in Harness, then checks the results by reading the stored items under each
 * account or zone path. Each test signs in its own harness and disposes of it at the end.
 * Provisioning goes through two helpers: a full one that asks for every optional resource, and a
 * minimal one that turns on only the bypass policy and accepts a conflict resolver. CreateAsync
 * posts resources straight to the API base before the call under test, which then meets them as
 * existing tunnels, records or orphans.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using CloudflareProvisioner.Lib.Models;
using CloudflareProvisioner.Lib.Services;
using Xunit;

namespace CloudflareProvisioner.Tests;

public class ApiTests
{
    /// <summary>
    /// Default resolver for runs that must meet no existing resource: any conflict fails the test,
    /// with the conflict in the message, instead of being resolved.
    /// </summary>
    private static Task<ConflictChoice> NoConflict(ProvisioningConflict conflict, CancellationToken ct) =>
        throw new Xunit.Sdk.XunitException("Unexpected conflict: " + conflict);

    /// <summary>
    /// Turns on every optional part: a service token, public and bypass policies, a Swagger
    /// application and account access. The email argument lists two domains separated by a comma,
    /// which the first test counts as two added email domains.
    /// </summary>
    private static Task<ProvisioningStatus> ProvisionFullAsync(Harness h, string serial) =>
        h.Api.ProvisionClientWithConflictsAsync(serial, "https://localhost:5581", NoConflict,
            email: "company.com, other.com", serviceToken: true, publicPolicy: true, bypassPolicy: true,
            publicSwaggerEnabled: true, accountAccess: true);

    /// <summary>
    /// Only the bypass policy is on, and there is no service token, so the tests expect the
    /// application at zone level rather than account level. A null resolver falls back to
    /// NoConflict.
    /// </summary>
    private static Task<ProvisioningStatus> ProvisionMinimalAsync(Harness h, string serial, string address,
        Func<ProvisioningConflict, CancellationToken, Task<ConflictChoice>>? resolve = null) =>
        h.Api.ProvisionClientWithConflictsAsync(serial, address, resolve ?? NoConflict,
            serviceToken: false, publicPolicy: false, bypassPolicy: true, publicSwaggerEnabled: false, accountAccess: false);

    /// <summary>
    /// Seeds one resource by posting the body straight to the API and returns the new item's id,
    /// read from result.id in the JSON reply.
    /// </summary>
    private static async Task<string> CreateAsync(Harness h, string path, object body)
    {
        using var response = await h.Http.PostAsJsonAsync(h.Cloudflare.ApiBase + path, body);
        return (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())!["result"]!["id"]!;
    }

    private static string Str(JsonObject item, string field) => (string)item[field]!;

    [Fact]
    public async Task Provision_CreatesEveryResource_AndReturnsTheirIds()
    {
        using var h = await Harness.SignedInAsync();

        var result = await ProvisionFullAsync(h, "shop1");

        Assert.Equal("shop1.example.test", result.Hostname);
        Assert.True(result.IsNewProvisioning);
        // Exactly one tunnel exists under the account, and its id is the one the call returned.
        Assert.Equal(result.TunnelId, Str(Assert.Single(h.Cloudflare.Items($"{h.Account}/cfd_tunnel")), "id"));
        // Only the token's start is checked, not its full value.
        Assert.StartsWith("eyJ", result.TunnelToken);
        var dns = Assert.Single(h.Cloudflare.Items($"{h.Zone}/dns_records"));
        // The single DNS record points at the host name built from the new tunnel's id, and the
        // next line requires it to be proxied.
        Assert.Equal($"{result.TunnelId}.cfargotunnel.com", Str(dns, "content"));
        Assert.True((bool)dns["proxied"]!);
        var apps = h.Cloudflare.Items($"{h.Account}/access/apps");
        // One application covers the host and one its Swagger path; Order sorts the domains so
        // that creation order does not matter.
        Assert.Equal(["shop1.example.test", "shop1.example.test/swagger"], apps.Select(a => Str(a, "domain")).Order());
        var app = apps.Single(a => Str(a, "domain") == result.Hostname);
        // The host's application carries three policies, compared in the order the API lists them.
        Assert.Equal(["non_identity", "allow", "bypass"], h.Cloudflare.Items($"{h.Account}/access/apps/{Str(app, "id")}/policies").Select(p => Str(p, "decision")));
        var token = Assert.Single(h.Cloudflare.Items($"{h.Account}/access/service_tokens"));
        Assert.Equal(Str(token, "id"), result.ServiceToken!.Id);
        Assert.Equal(Str(token, "client_id"), result.ServiceToken.ClientId);
        Assert.NotEmpty(result.ServiceToken.ClientSecret);
        Assert.True(result.ServiceTokenCreated);
        // Two, because the email argument names two domains.
        Assert.Equal(2, result.EmailDomainsAdded);
        Assert.True(result.BypassPolicyAdded);
        Assert.Equal("shop1.example.test/swagger", result.SwaggerHostname);
        // The cloudflared Windows service is installed on Windows only.
        Assert.Null(result.WindowsServiceName);
        Assert.False(result.LocalServiceInstalled);
    }

    [Fact]
    public async Task Provision_ExistingTunnelAndDnsRecord_AreConflicts_AndTheChoicesApply()
    {
        using var h = await Harness.SignedInAsync();
        // Seeds a tunnel and a CNAME under the host name this run will claim, so provisioning
        // meets both as conflicts.
        var tunnelId = await CreateAsync(h, $"{h.Account}/cfd_tunnel", new { name = "shop2.example.test", config_src = "cloudflare" });
        var recordId = await CreateAsync(h, $"{h.Zone}/dns_records", new { type = "CNAME", name = "shop2.example.test", content = "old.example.net", proxied = true });
        // Collects the resources in the order the resolver is asked about them.
        var asked = new List<ConflictResource>();

        var result = await ProvisionMinimalAsync(h, "shop2", "http://localhost:6060", (conflict, _) =>
        {
            asked.Add(conflict.Resource);
            // Reuse keeps the seeded tunnel; Replace removes the seeded record and writes a new
            // one.
            return Task.FromResult(conflict.Resource == ConflictResource.Tunnel ? ConflictChoice.Reuse : ConflictChoice.Replace);
        });

        // The tunnel is asked about before the DNS record, and each only once.
        Assert.Equal([ConflictResource.Tunnel, ConflictResource.DnsRecord], asked);
        Assert.False(result.IsNewProvisioning);
        Assert.Equal(tunnelId, result.TunnelId);
        var dns = Assert.Single(h.Cloudflare.Items($"{h.Zone}/dns_records"));
        // A new record id shows the old record was replaced rather than edited, and the next line
        // shows it now points at the reused tunnel.
        Assert.NotEqual(recordId, Str(dns, "id"));
        Assert.Equal($"{tunnelId}.cfargotunnel.com", Str(dns, "content"));
        // Without a service token the application is made at zone level.
        Assert.Equal("shop2.example.test", Str(Assert.Single(h.Cloudflare.Items($"{h.Zone}/access/apps")), "domain"));
        Assert.Empty(h.Cloudflare.Items($"{h.Account}/access/apps"));
    }

    [Fact]
    public async Task Provision_CancelledAtAConflict_ChangesNothing()
    {
        using var h = await Harness.SignedInAsync();
        // A tunnel with the target name forces a conflict at the first step.
        await CreateAsync(h, $"{h.Account}/cfd_tunnel", new { name = "shop3.example.test" });

        // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException, so either kind of
        // cancellation passes.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            ProvisionMinimalAsync(h, "shop3", "http://localhost:6060", (_, _) => Task.FromResult(ConflictChoice.Cancel)));

        // Only the seeded tunnel remains, and no record or application was created.
        Assert.Single(h.Cloudflare.Items($"{h.Account}/cfd_tunnel"));
        Assert.Empty(h.Cloudflare.Items($"{h.Zone}/dns_records"));
        Assert.Empty(h.Cloudflare.Items($"{h.Zone}/access/apps"));
    }

    [Fact]
    public async Task Provision_AccountAccessRefused_RollsBackWhatItCreated()
    {
        // The configuration callback removes the account access admin right, so the account access
        // step is refused.
        using var h = await Harness.SignedInAsync(c => c.AccountAccessAdmin = false);

        // ProvisionFullAsync requests account access, so the refusal surfaces as an OAuthException
        // with the reason checked below.
        var error = await Assert.ThrowsAsync<OAuthException>(() => ProvisionFullAsync(h, "shop4"));

        Assert.Equal("account_access_write_denied", error.Reason);
        // The tunnel created in this run stays listed but carries deleted_at, so its rollback is
        // checked by that mark rather than by its absence; the DNS record and the service token
        // are gone entirely.
        Assert.NotNull(Assert.Single(h.Cloudflare.Items($"{h.Account}/cfd_tunnel"))["deleted_at"]);
        Assert.Empty(h.Cloudflare.Items($"{h.Zone}/dns_records"));
        Assert.Empty(h.Cloudflare.Items($"{h.Account}/access/service_tokens"));
    }

    [Fact]
    public async Task Remove_DeletesEveryFoundResource()
    {
        using var h = await Harness.SignedInAsync();
        var provisioned = await ProvisionFullAsync(h, "shop5");
        // Gives the tunnel an active connector, as the health test shows Connect does, so removal
        // runs against a connected tunnel.
        h.Cloudflare.Connect(provisioned.TunnelId);
        List<ConflictResource>? listed = null;

        // The callback sees the full list of found resources before anything is deleted, and
        // returning true lets the deletions go ahead.
        var removal = await h.Api.RemoveClientAsync("shop5", null, true, (found, _) =>
        {
            listed = found.Found.Select(f => f.Resource).ToList();
            return Task.FromResult(true);
        });

        // Resources are listed in the order they are deleted, as the partial-removal test below
        // shows: DNS record, both applications, service token, and the tunnel last.
        Assert.Equal([ConflictResource.DnsRecord, ConflictResource.AccessApplication, ConflictResource.SwaggerAccessApplication,
            ConflictResource.ServiceToken, ConflictResource.Tunnel], listed);
        // Everything found was deleted.
        Assert.Equal(removal.Found, removal.Deleted);
        Assert.Equal(provisioned.TunnelId, removal.TunnelId);
        Assert.Empty(h.Cloudflare.Items($"{h.Zone}/dns_records"));
        Assert.Empty(h.Cloudflare.Items($"{h.Account}/access/apps"));
        Assert.Empty(h.Cloudflare.Items($"{h.Account}/access/service_tokens"));
        // As in the rollback test, the removed tunnel stays listed with deleted_at set.
        Assert.NotNull(Assert.Single(h.Cloudflare.Items($"{h.Account}/cfd_tunnel"))["deleted_at"]);
    }

    [Fact]
    public async Task Remove_StoppedPartWay_ReportsDeletedAndRemaining()
    {
        using var h = await Harness.SignedInAsync();
        await ProvisionFullAsync(h, "shop6");

        var error = await Assert.ThrowsAsync<RemovalException>(() => h.Api.RemoveClientAsync("shop6", null, true, async (found, _) =>
        {
            // Someone else deletes the service token between the listing and the deletions.
            var token = found.Found.Single(f => f.Resource == ConflictResource.ServiceToken);
            (await h.Http.DeleteAsync(h.Cloudflare.ApiBase + $"{h.Account}/access/service_tokens/{token.Id}")).EnsureSuccessStatusCode();
            return true;
        }));

        // The three deletions before the token went through; the token was already gone, so it and
        // the tunnel after it are reported as remaining.
        Assert.Equal([ConflictResource.DnsRecord, ConflictResource.AccessApplication, ConflictResource.SwaggerAccessApplication],
            error.Status.Deleted.Select(d => d.Resource));
        Assert.Equal([ConflictResource.ServiceToken, ConflictResource.Tunnel], error.Status.Remaining.Select(d => d.Resource));
        // The tunnel was never reached, so it has no deleted_at.
        Assert.Null(Assert.Single(h.Cloudflare.Items($"{h.Account}/cfd_tunnel"))["deleted_at"]);
    }

    [Fact]
    public async Task Remove_Declined_DeletesNothing_AndNothingFound_AsksNothing()
    {
        using var h = await Harness.SignedInAsync();
        await ProvisionMinimalAsync(h, "shop7", "http://localhost:6060");

        // A false from the callback cancels the removal, and the provisioned record is still there
        // afterwards.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => h.Api.RemoveClientAsync("shop7", null, false, (_, _) => Task.FromResult(false)));
        Assert.Single(h.Cloudflare.Items($"{h.Zone}/dns_records"));

        // This callback throws if it is called, so a normal return proves that a name with nothing
        // found asks for no confirmation.
        var none = await h.Api.RemoveClientAsync("absent", null, true, (_, _) => throw new Xunit.Sdk.XunitException("Nothing to confirm."));
        Assert.Empty(none.Found);
    }

    [Fact]
    public async Task Remove_ByTunnelId_FindsATunnelOfAnotherName()
    {
        using var h = await Harness.SignedInAsync();
        // Seeds a tunnel whose name does not follow the host naming, so it can only be found
        // through the tunnel id passed to RemoveClientAsync.
        var tunnelId = await CreateAsync(h, $"{h.Account}/cfd_tunnel", new { name = "legacy-tunnel" });

        var removal = await h.Api.RemoveClientAsync("shop8", tunnelId, true, (_, _) => Task.FromResult(true));

        // Only the tunnel is found and deleted, reported under its own name and id.
        Assert.Equal(new ProvisioningConflict(ConflictResource.Tunnel, "legacy-tunnel", tunnelId), Assert.Single(removal.Deleted));
    }

    [Fact]
    public async Task TunnelHealth_ReadsStatusConnectorsAndIngressService()
    {
        using var h = await Harness.SignedInAsync();
        var result = await ProvisionMinimalAsync(h, "shop9", "http://localhost:6060");

        // Health is read before and after Connect. The status goes from inactive with no
        // connectors to healthy with one, while the ingress service stays the origin address given
        // to ProvisionMinimalAsync.
        var before = await h.Api.GetTunnelHealthAsync(result.TunnelId, result.Hostname, default);
        h.Cloudflare.Connect(result.TunnelId);
        var after = await h.Api.GetTunnelHealthAsync(result.TunnelId, result.Hostname, default);

        Assert.Equal(new("inactive", 0, "http://localhost:6060"), before);
        Assert.Equal(new("healthy", 1, "http://localhost:6060"), after);
    }

    [Fact]
    public async Task Policies_AreReadForAnAccountOrAZoneApplication()
    {
        using var h = await Harness.SignedInAsync();
        await ProvisionFullAsync(h, "shop10");
        // One account-level application comes from the full run and one zone-level application
        // from the minimal run.
        await ProvisionMinimalAsync(h, "shop11", "http://localhost:6060");
        var accountApp = h.Cloudflare.Items($"{h.Account}/access/apps").Single(a => Str(a, "domain") == "shop10.example.test");
        var zoneApp = Assert.Single(h.Cloudflare.Items($"{h.Zone}/access/apps"));

        // GetPoliciesAsync returns JSON text, parsed here as an array; the same call serves both
        // kinds of application.
        var accountPolicies = JsonNode.Parse(await h.Api.GetPoliciesAsync(Str(accountApp, "id")))!.AsArray();
        var zonePolicies = JsonNode.Parse(await h.Api.GetPoliciesAsync(Str(zoneApp, "id")))!.AsArray();

        Assert.Equal(3, accountPolicies.Count);
        // The second of the three account policies has, as its first include rule, the first
        // domain of the email argument.
        Assert.Equal("company.com", (string)accountPolicies[1]!["include"]![0]!["email_domain"]!["domain"]!);
        // The zone application holds only the bypass policy, the one policy the minimal run turns
        // on.
        Assert.Equal("bypass", (string)Assert.Single(zonePolicies)!["decision"]!);
    }
}
