/*
 * Defines the outcome values used to report how a launch ended and the result of each local,
 * tunnel and public connectivity check.
 */
using System.Net.Http;
using CloudflareProvisioner.Lib.Dto;
using CloudflareProvisioner.Lib.Services;

namespace CloudflareProvisioner.Desktop;

internal enum LaunchOutcome
{
    Success,
    Cancelled,
    Failed
}

internal enum ConnectionOutcome
{
    LocalOk,
    LocalUnreachable,
    LocalTimeout,
    LocalSkipped,
    TunnelConnected,
    TunnelDisconnected,
    TunnelUnknown,
    PublicOk,
    PublicAccess,
    PublicDns,
    PublicTunnel,
    PublicOrigin,
    PublicTimeout,
    PublicFailed
}
