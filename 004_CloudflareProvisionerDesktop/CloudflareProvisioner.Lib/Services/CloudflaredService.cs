/*
 * Drives the Windows service through sc.exe from the system directory. Exists treats a query exit
 * code of 0 as present. Install checks for the executable, creates the log folder, creates an
 * auto-start service whose command runs the tunnel with the token, then starts it. Remove stops,
 * then deletes. Run throws on any non-zero exit code, while Sc only returns it and logs the
 * captured output.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

namespace CloudflareProvisioner.Lib.Services;

/// <summary>
/// The local connector: one cloudflared Windows service per tunnel, named Cloudflared-{tunnelId}, run from
/// Cloudflare\cloudflared.exe beside the program and logging to Cloudflare\{tunnelId}\cloudflared.log.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class CloudflaredService
{
    public static string Name(string tunnelId) => "Cloudflared-" + tunnelId;

    /// <summary>
    /// No logger is passed, so these frequent queries are not logged.
    /// </summary>
    public static bool Exists(string name) => Sc(null, "query", name) == 0;

    public static void Install(string tunnelId, string token, ILogger logger)
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "Cloudflare");
        var exe = Path.Combine(folder, "cloudflared.exe");
        if (!File.Exists(exe)) throw new FileNotFoundException("cloudflared.exe is missing from the Cloudflare folder.", exe);
        var logFile = Path.Combine(folder, tunnelId, "cloudflared.log");
        Directory.CreateDirectory(Path.GetDirectoryName(logFile)!);
        var name = Name(tunnelId);
        // sc.exe takes each option name, such as "binPath=", and its value as separate arguments.
        // The whole command, with its quoted paths, is a single value.
        Run(logger, "create", name, "binPath=", $"\"{exe}\" tunnel --no-autoupdate --logfile \"{logFile}\" run --token {token}",
            "start=", "auto", "DisplayName=", $"Cloudflare Tunnel {tunnelId}");
        Run(logger, "start", name);
    }

    public static void Remove(string name, ILogger logger)
    {
        // A service that is already stopped makes stop fail; delete still removes it.
        Sc(logger, "stop", name);
        Run(logger, "delete", name);
    }

    private static void Run(ILogger logger, params string[] arguments)
    {
        var code = Sc(logger, arguments);
        // The message names the subcommand and the service, never the token inside binPath.
        if (code != 0) throw new InvalidOperationException($"sc.exe {arguments[0]} {arguments[1]} failed with exit code {code}.");
    }

    private static int Sc(ILogger? logger, params string[] arguments)
    {
        var start = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "sc.exe"))
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true
        };
        foreach (var argument in arguments) start.ArgumentList.Add(argument);
        logger?.LogInformation("sc.exe {Arguments}", string.Join(' ', arguments));
        using var process = Process.Start(start)!;
        // Output is read to the end before waiting, so a full pipe cannot stall sc.exe.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0) logger?.LogInformation("sc.exe exit {Code}: {Output}", process.ExitCode, output.Trim());
        return process.ExitCode;
    }
}
