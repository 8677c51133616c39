using System.Net;
using CloudflareProvisioner.Lib.Models;

namespace CloudflareProvisioner.Lib.Services;

/// <summary>A sign-in or permission failure, named by an OAuth-style reason code such as access_denied.</summary>
public sealed class OAuthException(string reason, string? description = null)
    : Exception(description is null ? $"Cloudflare authorization failed: {reason}" : $"Cloudflare authorization failed: {reason} ({description})")
{
    public string Reason { get; } = reason;
}

/// <summary>A Cloudflare API call that did not succeed.</summary>
public sealed class CloudflareApiException(HttpStatusCode statusCode, string message) : Exception(message)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
}

/// <summary>A removal that stopped part way; Status tells what was deleted and what remains.</summary>
public sealed class RemovalException(RemovalStatus status, Exception inner) : Exception("Removal stopped: " + inner.Message, inner)
{
    public RemovalStatus Status { get; } = status;
}
