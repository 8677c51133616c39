namespace CloudflareProvisioner.Lib.Dto;

/// <summary>An Access service token; the secret is known only in the run that created it.</summary>
public sealed record ServiceTokenCredentials(string Id, string ClientId, string ClientSecret, DateTimeOffset ExpiresAt);

/// <summary>A tunnel's status and connector count, with the ingress service that serves the hostname.</summary>
public sealed record TunnelHealth(string Status, int Connections, string? Service);
