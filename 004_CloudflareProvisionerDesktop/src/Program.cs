using System.Runtime.Versioning;
using System.Windows;

// GenerateAssemblyInfo is off in this solution, so the Windows platform the program targets is stated here.
[assembly: SupportedOSPlatform("windows")]

namespace CloudflareProvisioner.Desktop;

/// <summary>
/// The start: parses the command line, runs the wizard and, for an installer, writes the result file.
/// The exit code is the LaunchOutcome (0 success, 1 cancelled, 2 failed).
/// </summary>
internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        LaunchOptions launch;
        try
        {
            launch = LaunchOptions.Parse(args);
        }
        catch (ArgumentException ex)
        {
            if (LaunchOptions.FindResultPath(args) is { } path)
                InstallerResult.Write(path, InstallerResult.Build(LaunchOutcome.Failed, null, null, ex.Message));
            return (int)LaunchOutcome.Failed;
        }
        var application = new Application();
        var window = new MainWindow(launch);
        application.Run(window);
        if (launch.ResultPath is not null) InstallerResult.Write(launch.ResultPath, window.InstallerResultText());
        return (int)window.Outcome;
    }
}
