/*
 * Wraps the Cloudflare v4 REST API for one account and zone. Every call goes through SendAsync,
 * which unwraps the JSON envelope's result and turns failures into CloudflareApiException; small
 * helpers list, find by field and delete on top of it. Provisioning asks the caller about each
 * existing resource, deletes approved replacements, then creates what is missing in dependency
 * order. It records an undo for each creation so a failure rolls them back in reverse. Removal
 * gathers matching resources into ordered delete steps, asks for one confirmation, runs them and
 * reports how far it got. Two read-only calls report tunnel health and an application's policies.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using CloudflareProvisioner.Lib.Dto;
using CloudflareProvisioner.Lib.Models;
using Microsoft.Extensions.Logging;

namespace CloudflareProvisioner.Lib.Services;

/// <summary>
/// Publishes a local service at https://{serial}.{domain} through a Cloudflare Tunnel: the tunnel and its ingress,
/// a proxied CNAME, Access applications with their policies, a service token and the local cloudflared service,
/// and removes them again. The API base address is the HttpClient's BaseAddress, Cloudflare's own when unset.
/// </summary>
public sealed class CloudflareApiService
{
    private static readonly Uri DefaultApiBase = new("https://api.cloudflare.com/client/v4/");
    private readonly string credentialLabel;
    private readonly string accountId;
    private readonly string zoneId;
    private readonly string domain;
    private readonly HttpClient http;
    private readonly ILogger<CloudflareApiService> logger;
    private readonly string apiBase;

    public CloudflareApiService(string credentialLabel, string accountId, string zoneId, string domain, HttpClient http, ILogger<CloudflareApiService> logger)
    {
        this.credentialLabel = credentialLabel;
        this.accountId = accountId;
        this.zoneId = zoneId;
        this.domain = domain;
        this.http = http;
        this.logger = logger;
        apiBase = (http.BaseAddress ?? DefaultApiBase).AbsoluteUri.TrimEnd('/') + "/";
    }

    /// <summary>
    /// These fragments are relative to apiBase and carry no leading slash.
    /// </summary>
    private string Account => $"accounts/{accountId}";
    private string Zone => $"zones/{zoneId}";
    private string Tunnels => $"{Account}/cfd_tunnel";
    private string ServiceTokens => $"{Account}/access/service_tokens";

    /// <summary>
    /// resolveConflict is called at most once per existing resource, in the order tunnel, DNS
    /// record, service token, app, swagger app. Once changes start, any exception undoes what this
    /// run created and is rethrown.
    /// </summary>
    public async Task<ProvisioningStatus> ProvisionClientWithConflictsAsync(
        string serial,
        string serviceAddress,
        Func<ProvisioningConflict, CancellationToken, Task<ConflictChoice>> resolveConflict,
        string? email = null,
        bool serviceToken = true,
        bool publicPolicy = true,
        bool bypassPolicy = false,
        bool publicSwaggerEnabled = false,
        bool accountAccess = true,
        CancellationToken ct = default)
    {
        // For serial "abc" and domain "example.com" the hostname is abc.example.com and the
        // swagger app domain is abc.example.com/swagger.
        var hostname = $"{serial}.{domain}";
        var swaggerHostname = hostname + "/swagger";
        // accountAccess chooses account or zone scope for Access apps. The same path is later used
        // to find, create, delete and attach policies to them.
        var apps = (accountAccess ? Account : Zone) + "/access/apps";
        logger.LogInformation("Provisioning {Hostname} for {Service} with {Credentials}.", hostname, serviceAddress, credentialLabel);

        // Every existing resource is looked up and answered for before anything changes, so a cancel leaves
        // Cloudflare as it was.
        var tunnel = await FindTunnelAsync(hostname, ct);
        // When no tunnel exists the choice is Replace without asking, which here means "create".
        var tunnelChoice = await ResolveAsync(ConflictResource.Tunnel, tunnel, resolveConflict, ct);
        // Only the first record with this exact name is considered. In the next check the && order
        // matters: with no tunnel the choice is Replace, so Id is never called on a null tunnel,
        // where it would throw.
        var dns = (await ListAsync($"{Zone}/dns_records?name={Uri.EscapeDataString(hostname)}", ct)).FirstOrDefault();
        // A CNAME that already points at the reused tunnel belongs to it and is no conflict.
        var dnsChoice = tunnelChoice == ConflictChoice.Reuse && Text(dns, "content") == Target(Id(tunnel))
            ? ConflictChoice.Reuse
            : await ResolveAsync(ConflictResource.DnsRecord, dns, resolveConflict, ct);
        // With serviceToken false no lookup is made. The null then makes ResolveAsync return
        // Replace silently, and the creation branch below is skipped because serviceToken is
        // false.
        var token = serviceToken ? await FindByAsync(ServiceTokens, "name", hostname, ct) : null;
        var tokenChoice = await ResolveAsync(ConflictResource.ServiceToken, token, resolveConflict, ct);
        var app = await FindByAsync(apps, "domain", hostname, ct);
        var appChoice = await ResolveAsync(ConflictResource.AccessApplication, app, resolveConflict, ct);
        // As with the token, a disabled swagger app yields Replace without a lookup, and the
        // creation below is gated by publicSwaggerEnabled again.
        var swagger = publicSwaggerEnabled ? await FindByAsync(apps, "domain", swaggerHostname, ct) : null;
        var swaggerChoice = await ResolveAsync(ConflictResource.SwaggerAccessApplication, swagger, resolveConflict, ct);

        // Undo closures use CancellationToken.None, so a rollback still runs after ct has been
        // cancelled.
        var created = new List<(ConflictResource Resource, string Name, Func<Task> Undo)>();
        try
        {
            // Approved replacements are deleted first; a rollback does not bring them back.
            if (tunnel is not null && tunnelChoice == ConflictChoice.Replace)
            {
                // The replaced tunnel's local cloudflared service goes first, so nothing keeps
                // running for a tunnel that is about to be deleted.
                RemoveLocalService(Id(tunnel));
                await DeleteTunnelAsync(Id(tunnel), ct);
            }
            if (dns is not null && dnsChoice == ConflictChoice.Replace) await DeleteAsync($"{Zone}/dns_records/{Id(dns)}", ct);
            if (token is not null && tokenChoice == ConflictChoice.Replace) await DeleteAsync($"{ServiceTokens}/{Id(token)}", ct);
            if (app is not null && appChoice == ConflictChoice.Replace) await DeleteAsync($"{apps}/{Id(app)}", ct);
            if (swagger is not null && swaggerChoice == ConflictChoice.Replace) await DeleteAsync($"{apps}/{Id(swagger)}", ct);

            // isNew covers both an approved replacement and the case where no tunnel existed.
            var isNew = tunnelChoice == ConflictChoice.Replace;
            var tunnelId = isNew
                ? Id(await SendAsync(HttpMethod.Post, Tunnels, new { name = hostname, config_src = "cloudflare" }, ct))
                : Id(tunnel);
            if (isNew)
            {
                // The undo is registered before the configuration PUT, so a failed configuration
                // still deletes the new tunnel.
                created.Add((ConflictResource.Tunnel, hostname, () => DeleteTunnelAsync(tunnelId, CancellationToken.None)));
                var ingress = new object[]
                {
                    new { hostname, service = serviceAddress, originRequest = new { noTLSVerify = serviceAddress.StartsWith("https:", StringComparison.OrdinalIgnoreCase) } },
                    new { service = "http_status:404" }
                };
                await SendAsync(HttpMethod.Put, $"{Tunnels}/{tunnelId}/configurations", new { config = new { ingress } }, ct);
            }
            // The token is fetched for new and reused tunnels alike. The result is a bare string,
            // and an empty string is used when there is none.
            var tunnelToken = (await SendAsync(HttpMethod.Get, $"{Tunnels}/{tunnelId}/token", null, ct))?.GetValue<string>() ?? "";

            // With Reuse the existing record stays as it is. A ttl of 1 is Cloudflare's automatic
            // TTL.
            if (dnsChoice == ConflictChoice.Replace)
            {
                var record = await SendAsync(HttpMethod.Post, $"{Zone}/dns_records",
                    new { type = "CNAME", name = hostname, content = Target(tunnelId), proxied = true, ttl = 1 }, ct);
                var recordId = Id(record);
                created.Add((ConflictResource.DnsRecord, hostname, () => DeleteAsync($"{Zone}/dns_records/{recordId}", CancellationToken.None)));
            }

            ServiceTokenCredentials? credentials = null;
            // A reused token keeps its id, client id and expiry, and gets an empty ClientSecret.
            if (token is not null && tokenChoice == ConflictChoice.Reuse)
                credentials = new(Id(token), Text(token, "client_id") ?? "", "", Expiry(token));
            else if (serviceToken)
            {
                // 8760h is 365 days of 24 hours.
                var newToken = await SendAsync(HttpMethod.Post, ServiceTokens, new { name = hostname, duration = "8760h" }, ct);
                credentials = new(Id(newToken), Text(newToken, "client_id") ?? "", Text(newToken, "client_secret") ?? "", Expiry(newToken));
                var newTokenId = credentials.Id;
                created.Add((ConflictResource.ServiceToken, hostname, () => DeleteAsync($"{ServiceTokens}/{newTokenId}", CancellationToken.None)));
            }

            // " a.com, ,b.com " becomes ["a.com", "b.com"]. With publicPolicy false no email
            // policy is made even when email is given.
            var emailDomains = publicPolicy
                ? (email ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                : [];
            var emailAdded = 0;
            var bypassAdded = false;
            // Policies are added only to an app created in this run. A reused app keeps its
            // policies, and the counts stay 0 and false.
            if (appChoice == ConflictChoice.Replace)
            {
                var appId = await CreateAppAsync(apps, hostname, hostname, accountAccess, ConflictResource.AccessApplication, created, ct);
                var policies = new List<(string Name, string Decision, object[] Include)>();
                if (credentials is not null)
                    policies.Add(("Service token", "non_identity", [new { service_token = new { token_id = credentials.Id } }]));
                if (emailDomains.Length > 0)
                    policies.Add(("Email domains", "allow", emailDomains.Select(d => (object)new { email_domain = new { domain = d } }).ToArray()));
                if (bypassPolicy)
                    policies.Add(("Bypass", "bypass", [new { everyone = new { } }]));
                // Precedence follows list order starting at 1. With no token but emails and
                // bypass, the email policy gets 1 and bypass gets 2.
                for (var i = 0; i < policies.Count; i++)
                    await SendAsync(HttpMethod.Post, $"{apps}/{appId}/policies",
                        new { name = policies[i].Name, decision = policies[i].Decision, include = policies[i].Include, precedence = i + 1 }, ct);
                emailAdded = emailDomains.Length;
                bypassAdded = bypassPolicy;
            }
            if (publicSwaggerEnabled && swaggerChoice == ConflictChoice.Replace)
            {
                // The swagger app is named "<hostname> swagger" and gets a single bypass policy
                // for everyone.
                var swaggerId = await CreateAppAsync(apps, hostname + " swagger", swaggerHostname, accountAccess, ConflictResource.SwaggerAccessApplication, created, ct);
                await SendAsync(HttpMethod.Post, $"{apps}/{swaggerId}/policies",
                    new { name = "Public swagger", decision = "bypass", include = new object[] { new { everyone = new { } } }, precedence = 1 }, ct);
            }

            string? serviceName = null;
            var installed = false;
            if (OperatingSystem.IsWindows())
            {
                serviceName = CloudflaredService.Name(tunnelId);
                // An existing service is left running and is not recorded for rollback.
                if (!CloudflaredService.Exists(serviceName))
                {
                    CloudflaredService.Install(tunnelId, tunnelToken, logger);
                    installed = true;
                    created.Add((ConflictResource.WindowsService, serviceName, () => { RemoveLocalService(tunnelId); return Task.CompletedTask; }));
                }
            }
            else logger.LogWarning("The cloudflared Windows service was not installed: this system is not Windows.");

            logger.LogInformation("Provisioned {Hostname} on tunnel {TunnelId}.", hostname, tunnelId);
            // ServiceTokenCreated is true only for a token made in this run, since tokenChoice is
            // Replace both after an approved replacement and when none existed.
            return new ProvisioningStatus
            {
                Serial = serial,
                Hostname = hostname,
                TunnelId = tunnelId,
                TunnelToken = tunnelToken,
                WindowsServiceName = serviceName,
                SwaggerHostname = publicSwaggerEnabled ? swaggerHostname : null,
                ServiceToken = credentials,
                ServiceTokenCreated = credentials is not null && tokenChoice == ConflictChoice.Replace,
                IsNewProvisioning = isNew,
                LocalServiceInstalled = installed,
                EmailDomainsAdded = emailAdded,
                BypassPolicyAdded = bypassAdded
            };
        }
        catch (Exception ex)
        {
            logger.LogError("Provisioning {Hostname} failed: {Message} Rolling back {Count} created resource(s).", hostname, ex.Message, created.Count);
            // Reverse order removes dependents before what they point at: apps before the token,
            // the CNAME before the tunnel. A failed undo is logged and the rest still run.
            for (var i = created.Count - 1; i >= 0; i--)
            {
                try
                {
                    await created[i].Undo();
                    logger.LogInformation("Rollback deleted {Resource} {Name}.", created[i].Resource, created[i].Name);
                }
                catch (Exception undo)
                {
                    logger.LogError("Rollback of {Resource} {Name} failed: {Message}", created[i].Resource, created[i].Name, undo.Message);
                }
            }
            // The original exception is rethrown with its stack, not an undo failure.
            throw;
        }
    }

    /// <summary>
    /// Steps run in the order local service, DNS records, Access apps, service token, tunnel. When
    /// nothing is found, confirm is never called. A false answer throws OperationCanceledException,
    /// and a failed step throws RemovalException carrying the partly filled status.
    /// </summary>
    public async Task<RemovalStatus> RemoveClientAsync(
        string serial,
        string? tunnelId,
        bool includeAccessExtras,
        Func<RemovalStatus, CancellationToken, Task<bool>> confirm,
        CancellationToken ct = default)
    {
        var hostname = $"{serial}.{domain}";
        var status = new RemovalStatus { Serial = serial, Hostname = hostname, TunnelId = tunnelId };
        // A given id is fetched directly. A tunnel marked deleted, or one that answers 404, counts
        // as absent.
        var tunnel = tunnelId is null ? await FindTunnelAsync(hostname, ct) : await GetTunnelAsync(tunnelId, ct);
        // ??= keeps a caller's id even when the tunnel is gone, so its local service can still be
        // found.
        status.TunnelId ??= Text(tunnel, "id");
        var steps = new List<(ProvisioningConflict Item, Func<Task> Delete)>();

        if (status.TunnelId is { } id && OperatingSystem.IsWindows() && CloudflaredService.Exists(CloudflaredService.Name(id)))
            steps.Add((new(ConflictResource.WindowsService, CloudflaredService.Name(id), id), () => { RemoveLocalService(id); return Task.CompletedTask; }));
        // Every DNS record with this name is deleted, whatever its type.
        foreach (var record in await ListAsync($"{Zone}/dns_records?name={Uri.EscapeDataString(hostname)}", ct))
            steps.Add((new(ConflictResource.DnsRecord, hostname, Id(record)), () => DeleteAsync($"{Zone}/dns_records/{Id(record)}", ct)));
        // An application sits at account or zone level, depending on how it was provisioned.
        foreach (var apps in new[] { Account, Zone }.Select(scope => scope + "/access/apps"))
            foreach (var app in await ListAsync(apps, ct))
            {
                // An app at the hostname always matches; one at hostname/swagger matches only with
                // includeAccessExtras.
                var appDomain = Text(app, "domain");
                var resource = appDomain == hostname ? ConflictResource.AccessApplication
                    : includeAccessExtras && appDomain == hostname + "/swagger" ? ConflictResource.SwaggerAccessApplication
                    : (ConflictResource?)null;
                // An app listed under both scopes is added once, by id. The closure captures this
                // iteration's apps, so it deletes at the scope where the app was found.
                if (resource is { } found && steps.All(s => s.Item.Id != Id(app)))
                    steps.Add((new(found, appDomain!, Id(app)), () => DeleteAsync($"{apps}/{Id(app)}", ct)));
            }
        // The service token is looked up and removed only with includeAccessExtras.
        if (includeAccessExtras && await FindByAsync(ServiceTokens, "name", hostname, ct) is { } token)
            steps.Add((new(ConflictResource.ServiceToken, hostname, Id(token)), () => DeleteAsync($"{ServiceTokens}/{Id(token)}", ct)));
        // The tunnel goes last, after the records and service that use it, and falls back to the
        // hostname when it has no name.
        if (tunnel is not null)
            steps.Add((new(ConflictResource.Tunnel, Text(tunnel, "name") ?? hostname, Id(tunnel)), () => DeleteTunnelAsync(Id(tunnel), ct)));

        status.Found = steps.Select(s => s.Item).ToList();
        if (steps.Count == 0)
        {
            logger.LogInformation("Nothing found to remove for {Hostname}.", hostname);
            return status;
        }
        if (!await confirm(status, ct)) throw new OperationCanceledException("Removal was not confirmed.");
        foreach (var (item, delete) in steps)
        {
            try
            {
                await delete();
            }
            catch (Exception ex)
            {
                // Steps succeed in order, so Deleted.Count is the failing index. With 5 steps and
                // the third failing, Remaining holds steps 3 to 5.
                status.Remaining = steps.Skip(status.Deleted.Count).Select(s => s.Item).ToList();
                logger.LogError("Removal of {Resource} {Name} failed: {Message}", item.Resource, item.Name, ex.Message);
                throw new RemovalException(status, ex);
            }
            status.Deleted.Add(item);
            logger.LogInformation("Deleted {Resource} {Name}.", item.Resource, item.Name);
        }
        return status;
    }

    /// <summary>
    /// A failed tunnel GET propagates. A failed configuration read only logs, leaving the service
    /// null. The status becomes "unknown" when missing, and the connection count is 0 when there is
    /// no array.
    /// </summary>
    public async Task<TunnelHealth> GetTunnelHealthAsync(string tunnelId, string hostname, CancellationToken ct)
    {
        var tunnel = await SendAsync(HttpMethod.Get, $"{Tunnels}/{Uri.EscapeDataString(tunnelId)}", null, ct);
        string? service = null;
        try
        {
            var configuration = await SendAsync(HttpMethod.Get, $"{Tunnels}/{Uri.EscapeDataString(tunnelId)}/configurations", null, ct);
            // The ingress rule is matched to the hostname ignoring case.
            var rule = (configuration?["config"]?["ingress"] as JsonArray)?.FirstOrDefault(r => string.Equals(Text(r, "hostname"), hostname, StringComparison.OrdinalIgnoreCase));
            service = Text(rule, "service");
        }
        catch (CloudflareApiException ex)
        {
            logger.LogWarning("Tunnel configuration of {TunnelId} could not be read: {Message}", tunnelId, ex.Message);
        }
        return new TunnelHealth(Text(tunnel, "status") ?? "unknown", (tunnel?["connections"] as JsonArray)?.Count ?? 0, service);
    }

    /// <summary>
    /// Looks at account scope first and retries at zone scope only on 404; other errors propagate.
    /// Returns indented JSON, or "[]" when the result is null.
    /// </summary>
    public async Task<string> GetPoliciesAsync(string accessApplicationId, CancellationToken ct = default)
    {
        var app = Uri.EscapeDataString(accessApplicationId);
        JsonNode? policies;
        try
        {
            policies = await SendAsync(HttpMethod.Get, $"{Account}/access/apps/{app}/policies", null, ct);
        }
        catch (CloudflareApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            policies = await SendAsync(HttpMethod.Get, $"{Zone}/access/apps/{app}/policies", null, ct);
        }
        return policies?.ToJsonString(new JsonSerializerOptions { WriteIndented = true }) ?? "[]";
    }

    private static async Task<ConflictChoice> ResolveAsync(ConflictResource resource, JsonNode? existing,
        Func<ProvisioningConflict, CancellationToken, Task<ConflictChoice>> resolveConflict, CancellationToken ct)
    {
        // Nothing there means a new resource is made, as with an approved replacement.
        if (existing is null) return ConflictChoice.Replace;
        // The display name falls back from name to domain to id.
        var choice = await resolveConflict(new(resource, Text(existing, "name") ?? Text(existing, "domain") ?? Id(existing), Id(existing)), ct);
        // Cancel throws, so the caller's checks never see it; Reuse and Replace pass through.
        return choice == ConflictChoice.Cancel ? throw new OperationCanceledException($"Cancelled at the existing {resource}.") : choice;
    }

    /// <summary>
    /// Creates a hidden self-hosted app with 24-hour sessions and registers its undo. A 403 at
    /// account scope becomes an OAuthException with the code account_access_write_denied.
    /// </summary>
    private async Task<string> CreateAppAsync(string apps, string name, string appDomain, bool accountAccess, ConflictResource resource,
        List<(ConflictResource Resource, string Name, Func<Task> Undo)> created, CancellationToken ct)
    {
        JsonNode? app;
        try
        {
            app = await SendAsync(HttpMethod.Post, apps, new { name, domain = appDomain, type = "self_hosted", session_duration = "24h", app_launcher_visible = false }, ct);
        }
        catch (CloudflareApiException ex) when (accountAccess && ex.StatusCode == HttpStatusCode.Forbidden)
        {
            throw new OAuthException("account_access_write_denied", ex.Message);
        }
        var id = Id(app);
        created.Add((resource, appDomain, () => DeleteAsync($"{apps}/{id}", CancellationToken.None)));
        return id;
    }

    private void RemoveLocalService(string tunnelId)
    {
        // Does nothing off Windows or when the service is absent, so replacement and rollback can
        // call it either way.
        if (OperatingSystem.IsWindows() && CloudflaredService.Exists(CloudflaredService.Name(tunnelId)))
            CloudflaredService.Remove(CloudflaredService.Name(tunnelId), logger);
    }

    private async Task DeleteTunnelAsync(string tunnelId, CancellationToken ct)
    {
        // Cloudflare refuses to delete a tunnel that still has connections, so they are cleaned up first.
        await DeleteAsync($"{Tunnels}/{tunnelId}/connections", ct);
        await DeleteAsync($"{Tunnels}/{tunnelId}", ct);
    }

    private async Task<JsonNode?> GetTunnelAsync(string tunnelId, CancellationToken ct)
    {
        try
        {
            var tunnel = await SendAsync(HttpMethod.Get, $"{Tunnels}/{Uri.EscapeDataString(tunnelId)}", null, ct);
            // A tunnel with deleted_at set is treated as absent.
            return Text(tunnel, "deleted_at") is null ? tunnel : null;
        }
        catch (CloudflareApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    /// <summary>
    /// The query asks for non-deleted tunnels by name, and FindByAsync then requires the name to
    /// match ignoring case.
    /// </summary>
    private Task<JsonNode?> FindTunnelAsync(string name, CancellationToken ct) =>
        FindByAsync($"{Tunnels}?name={Uri.EscapeDataString(name)}&is_deleted=false", "name", name, ct);

    private async Task<JsonNode?> FindByAsync(string path, string field, string value, CancellationToken ct) =>
        (await ListAsync(path, ct)).FirstOrDefault(n => string.Equals(Text(n, field), value, StringComparison.OrdinalIgnoreCase));

    private async Task<List<JsonNode>> ListAsync(string path, CancellationToken ct) =>
        (await SendAsync(HttpMethod.Get, path, null, ct)) is JsonArray items ? items.OfType<JsonNode>().ToList() : [];

    /// <summary>
    /// The envelope's result is discarded.
    /// </summary>
    private Task DeleteAsync(string path, CancellationToken ct) => SendAsync(HttpMethod.Delete, path, null, ct);

    /// <summary>Sends one call and returns the envelope's result; an unsuccessful answer throws with Cloudflare's errors.</summary>
    private async Task<JsonNode?> SendAsync(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, apiBase + path);
        // Serialising with the runtime type keeps the properties of anonymous objects.
        if (body is not null) request.Content = JsonContent.Create(body, body.GetType());
        using var response = await http.SendAsync(request, ct);
        var text = await response.Content.ReadAsStringAsync(ct);
        JsonNode? json = null;
        try
        {
            // An empty or non-JSON body leaves json null, and any error message then uses the raw
            // text.
            if (text.Length > 0) json = JsonNode.Parse(text);
        }
        catch (JsonException)
        {
        }
        // A 2xx answer without a success field counts as success; only an explicit false fails it.
        if (!response.IsSuccessStatusCode || json?["success"]?.GetValue<bool>() == false)
        {
            // Two errors read "<code> <message>; <code> <message>".
            var errors = json?["errors"] is JsonArray { Count: > 0 } list
                ? string.Join("; ", list.Select(e => $"{e?["code"]} {e?["message"]}"))
                : text;
            throw new CloudflareApiException(response.StatusCode, $"{method} {path}: HTTP {(int)response.StatusCode} {errors}");
        }
        return json?["result"];
    }

    /// <summary>
    /// Tunnel id "abc" gives abc.cfargotunnel.com, the CNAME target.
    /// </summary>
    private static string Target(string tunnelId) => $"{tunnelId}.cfargotunnel.com";

    private static string? Text(JsonNode? node, string field) =>
        node?[field] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    private static string Id(JsonNode? node) =>
        Text(node, "id") ?? throw new CloudflareApiException(HttpStatusCode.OK, "Cloudflare returned a resource without an id.");

    private static DateTimeOffset Expiry(JsonNode? token) =>
        DateTimeOffset.TryParse(Text(token, "expires_at"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at) ? at : DateTimeOffset.MinValue;
}
