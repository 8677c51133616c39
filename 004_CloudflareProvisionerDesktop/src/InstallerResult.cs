/*
 * Turns a provisioning or removal outcome into key=value lines under a [Result] header, then
 * writes that text to a file only Administrators and SYSTEM can access. Build and BuildRemoval
 * each use a local Put helper that skips null or empty values and flattens line breaks, so every
 * key holds a single line and absent data drops the key entirely. Callers build the string first,
 * then pass it to Write.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using CloudflareProvisioner.Lib.Models;

namespace CloudflareProvisioner.Desktop;

/// <summary>
/// The machine-readable result an installer reads back: <c>key=value</c> lines under a
/// <c>[Result]</c> header.
/// </summary>
internal static class InstallerResult
{
    public static string Build(LaunchOutcome outcome, bool? smartMcp, ProvisioningStatus? result, string? error)
    {
        var output = new StringBuilder().AppendLine("[Result]");
        Put("Status", outcome.ToString().ToLowerInvariant());
        // Product is "mcp" when smartMcp is true and "api" when false, and null omits the key.
        Put("Product", smartMcp is null ? null : smartMcp.Value ? "mcp" : "api");

        if (result is not null)
        {
            Put("Serial", result.Serial);
            Put("Hostname", result.Hostname);
            Put("PublicUrl", $"https://{result.Hostname}");
            Put("TunnelId", result.TunnelId);
            Put("WindowsServiceName", result.WindowsServiceName);
            // The HTTP-specific connector endpoint — only the MCP product has one.
            if (smartMcp == true) Put("ConnectorUrl", $"https://{result.Hostname}/mcp");
            if (!string.IsNullOrEmpty(result.SwaggerHostname)) Put("SwaggerUrl", $"https://{result.SwaggerHostname}/");
            if (result.ServiceToken is { } token)
            {
                Put("ServiceTokenId", token.Id);
                // Only the date part of ExpiresAt is written, in yyyy-MM-dd form.
                Put("ServiceTokenExpires", $"{token.ExpiresAt:yyyy-MM-dd}");
                // Secrets are written only when this run created the token.
                if (result.ServiceTokenCreated)
                {
                    Put("ServiceTokenClientId", token.ClientId);
                    Put("ServiceTokenClientSecret", token.ClientSecret);
                }
            }
        }
        // Error appears only for outcomes other than Success, so an installer can treat its
        // presence as failure.
        if (outcome != LaunchOutcome.Success) Put("Error", error);
        return output.ToString();

        void Put(string key, string? value)
        {
            // A value such as "a\r\nb " becomes "a b", so each key stays on one line. A null or
            // empty value writes nothing, not even the key.
            if (!string.IsNullOrEmpty(value)) output.Append(key).Append('=').AppendLine(value.ReplaceLineEndings(" ").Trim());
        }
    }

    public static string BuildRemoval(LaunchOutcome outcome, bool? smartMcp, RemovalStatus? removal, string? error)
    {
        var output = new StringBuilder().AppendLine("[Result]");
        Put("Status", outcome.ToString().ToLowerInvariant());
        Put("Action", "remove");
        Put("Product", smartMcp is null ? null : smartMcp.Value ? "mcp" : "api");
        if (removal is not null)
        {
            Put("Serial", removal.Serial);
            Put("Hostname", removal.Hostname);
            Put("TunnelId", removal.TunnelId);
            // An empty conflict list joins to an empty string, so the Deleted or Remaining key is
            // left out.
            Put("Deleted", Describe(removal.Deleted));
            Put("Remaining", Describe(removal.Remaining));
        }
        if (outcome != LaunchOutcome.Success) Put("Error", error);
        return output.ToString();
        void Put(string key, string? value) { if (!string.IsNullOrEmpty(value)) output.Append(key).Append('=').AppendLine(value.ReplaceLineEndings(" ").Trim()); }
    }

    /// <summary>
    /// Writes the result file afresh. The ACL grants Administrators and SYSTEM full control
    /// and drops inherited rights for less-privileged users.
    /// </summary>
    public static void Write(string path, string content)
    {
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        // The old file is deleted first because the CreateNew call below throws if the file
        // already exists.
        if (File.Exists(path)) File.Delete(path);
        var security = new FileSecurity();
        // Protects the ACL from inheritance without copying inherited rules, so only the two rules
        // added below apply.
        security.SetAccessRuleProtection(true, false);
        foreach (var sid in new[] { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid })
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid, null), FileSystemRights.FullControl, AccessControlType.Allow));
        // The ACL is passed at creation, so the file never exists with inherited rights.
        using var file = new FileInfo(path).Create(FileMode.CreateNew, FileSystemRights.FullControl, FileShare.None, 4096, FileOptions.None, security);
        // Encoding.Unicode writes UTF-16 little-endian with a byte-order mark.
        using var writer = new StreamWriter(file, Encoding.Unicode);
        writer.Write(content);
    }

    /// <summary>
    /// Each conflict is written as "Resource Name", and entries are separated by "; ".
    /// </summary>
    private static string Describe(IEnumerable<ProvisioningConflict> items) => string.Join("; ", items.Select(i => $"{i.Resource} {i.Name}"));
}
