/*
 * Shapes passed between the provisioning service and its caller. They cover the resource kinds and
 * the answers given when one already exists, the record naming one found resource, the summary a
 * provisioning run returns, and the lists a removal fills as it finds and deletes resources.
 */
using CloudflareProvisioner.Lib.Dto;

namespace CloudflareProvisioner.Lib.Models;

/// <summary>The Cloudflare and local resources a run provisions for one hostname.</summary>
public enum ConflictResource
{
    Tunnel,
    DnsRecord,
    AccessApplication,
    SwaggerAccessApplication,
    ServiceToken,
    WindowsService
}

/// <summary>The user's answer to an existing resource: keep it unchanged, delete and recreate it, or stop.</summary>
public enum ConflictChoice
{
    Cancel,
    Reuse,
    Replace
}

public sealed record ProvisioningConflict(ConflictResource Resource, string Name, string Id);

public sealed class ProvisioningStatus
{
    public string Serial { get; init; } = "";
    public string Hostname { get; init; } = "";
    public string TunnelId { get; init; } = "";
    public string TunnelToken { get; init; } = "";
    public string? WindowsServiceName { get; init; }
    public string? SwaggerHostname { get; init; }
    public ServiceTokenCredentials? ServiceToken { get; init; }
    public bool ServiceTokenCreated { get; init; }
    public bool IsNewProvisioning { get; init; }
    public bool LocalServiceInstalled { get; init; }
    public int EmailDomainsAdded { get; init; }
    public bool BypassPolicyAdded { get; init; }
}

/// <summary>
/// Found is filled before any deletion. Deleted grows as each step succeeds. Remaining is set only
/// when a step fails, to that step and every step after it.
/// </summary>
public sealed class RemovalStatus
{
    public string? Serial { get; set; }
    public string? Hostname { get; set; }
    public string? TunnelId { get; set; }
    public List<ProvisioningConflict> Found { get; set; } = [];
    public List<ProvisioningConflict> Deleted { get; set; } = [];
    public List<ProvisioningConflict> Remaining { get; set; } = [];
}
