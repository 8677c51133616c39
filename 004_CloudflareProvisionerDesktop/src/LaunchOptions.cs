using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace CloudflareProvisioner.Desktop;

/// <summary>
/// Parsed <c>--key value</c> command line. Installers pass the answers that the GUI would
/// otherwise ask for. When an installer runs us, the outcome is written to the file named by
/// <see cref="ResultPath"/>.
/// </summary>
internal sealed record LaunchOptions(
    bool? SmartMcp = null,
    string? Serial = null,
    string? Address = null,
    string? ResultPath = null,
    bool? Portuguese = null,
    bool Remove = false,
    string? TunnelId = null)
{
    /// <summary>True when an installer drives us: answers are complete and the result file is ours to write.</summary>
    public bool FromInstaller => ResultPath is not null;

    /// <summary>
    /// Every option takes a value, so argv must come in --key value pairs; a flag given twice keeps
    /// its last value. Anything malformed throws ArgumentException, and nothing partial is
    /// returned.
    /// </summary>
    public static LaunchOptions Parse(string[] args)
    {
        bool? smartMcp = null;
        string? serial = null, address = null, result = null;
        bool? portuguese = null;
        bool remove = false;
        string? tunnelId = null;

        for (var i = 0; i < args.Length; i++)
        {
            var name = args[i].ToLowerInvariant();
            // A following token that starts with "--" counts as a missing value, so values
            // themselves can never begin with "--".
            if (i + 1 >= args.Length || args[i + 1].StartsWith("--"))
                throw new ArgumentException($"Missing value for {args[i]}.");
            var value = args[++i].Trim();

            switch (name)
            {
                case "--product":
                    smartMcp = value.ToLowerInvariant() switch
                    {
                        "mcp" => true,
                        "api" => false,
                        _ => throw new ArgumentException("--product must be mcp or api.")
                    };
                    break;
                case "--serial":
                    serial = value;
                    break;
                case "--address":
                    // A throwaway WizardState reuses the GUI's address validation, so the command
                    // line and the wizard accept the same addresses.
                    if (new WizardState { Address = value }.ValidAddress is false)
                        throw new ArgumentException("--address must be an HTTP/HTTPS URL without credentials or a fragment.");
                    address = value;
                    break;
                case "--result":
                    if (!Path.IsPathFullyQualified(value))
                        throw new ArgumentException("--result must be an absolute file path.");
                    result = value;
                    break;
                case "--lang":
                    portuguese = value.ToLowerInvariant() switch { "pt" => true, "en" => false, _ => throw new ArgumentException("--lang must be en or pt.") };
                    break;
                case "--action":
                    remove = value.ToLowerInvariant() switch { "provision" => false, "remove" => true, _ => throw new ArgumentException("--action must be provision or remove.") };
                    break;
                case "--tunnel-id":
                    if (!Guid.TryParse(value, out var tunnelGuid)) throw new ArgumentException("--tunnel-id must be a UUID.");
                    // Re-formatting in "D" form normalises braces, case and hyphen-less input,
                    // e.g. "{ABC...}" becomes lowercase hyphenated text.
                    tunnelId = tunnelGuid.ToString("D");
                    break;
                default:
                    // args[i - 1] is the unrecognised key as typed, because i was already advanced
                    // past its value.
                    throw new ArgumentException($"Unknown argument {args[i - 1]}.");
            }
        }
        // Removal has no wizard to ask for these, so product and serial must both come from the
        // command line.
        if (remove && (smartMcp is null || serial is null))
            throw new ArgumentException("--action remove requires --product and --serial.");
        if (!remove && tunnelId is not null)
            throw new ArgumentException("--tunnel-id is only valid with --action remove.");
        return new LaunchOptions(smartMcp, serial, address, result, portuguese, remove, tunnelId);
    }

    /// <summary>
    /// Finds <c>--result</c> in argv ahead of a full parse, so the result can still be written
    /// back when the rest of the command line is malformed.
    /// </summary>
    public static string? FindResultPath(string[] args)
    {
        var at = Array.FindIndex(args, a => a.Equals("--result", StringComparison.OrdinalIgnoreCase));
        // A path that is missing, relative or is the last token gives null, so no result file is
        // written at all.
        return at >= 0 && at + 1 < args.Length && Path.IsPathFullyQualified(args[at + 1]) ? args[at + 1] : null;
    }
}
