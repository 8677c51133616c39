/*
 * Masks registered secret values and secret-like patterns in each message, then appends the
 * timestamped line to a daily file in a Logs folder beside the app and raises Written with it. It
 * also acts as the API service's logger, sending Information and higher entries through the same
 * path. File errors are recorded in FileError rather than thrown.
 */
using System.Net.Http;
using System.Net.Security;
using System.Text.RegularExpressions;
using CloudflareProvisioner.Lib.Dto;
using CloudflareProvisioner.Lib.Services;
using Microsoft.Extensions.Logging;

namespace CloudflareProvisioner.Desktop;

internal sealed class OperationLog : ILogger<CloudflareApiService>
{
    /// <summary>
    /// One lock guards both the secret list and the file writes, so concurrent callers neither
    /// mutate the list mid-scan nor interleave file appends.
    /// </summary>
    private readonly object gate = new();
    private readonly List<string> secrets = [];
    public string DirectoryPath { get; } = Path.Combine(AppContext.BaseDirectory, "Logs");
    public string? FileError { get; private set; }
    public event Action<string>? Written;

    public void Protect(string secret)
    {
        if (!string.IsNullOrEmpty(secret)) lock (gate) secrets.Add(secret);
    }

    public void ClearProtectedValues()
    {
        lock (gate) secrets.Clear();
    }

    public string Sanitize(string text)
    {
        // Longest secrets are replaced first, so a secret that contains a shorter one is masked
        // whole instead of leaving fragments of itself.
        lock (gate)
            foreach (var secret in secrets.OrderByDescending(x => x.Length))
                text = text.Replace(secret, "***", StringComparison.Ordinal);
        // Masks the string value of any JSON property whose quoted key contains one of these
        // words, keeping the key and quotes: "api_token": "abc" becomes "api_token": "***".
        text = Regex.Replace(text, @"(""[^""]*(?:secret|token|password|private_key|credentials_file)[^""]*""\s*:\s*"")[^""]*("")", "$1***$2", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"(Bearer\s+|--token\s+)\S+", "$1***", RegexOptions.IgnoreCase);
        // Masks base64url runs of at least 20 characters after eyJ, together with any
        // dot-separated segments.
        return Regex.Replace(text, @"\beyJ[A-Za-z0-9_+/=-]{20,}(?:\.[A-Za-z0-9_+/=-]+)*", "***");
    }

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel level) => level >= LogLevel.Information && level != LogLevel.None;

    public void Log<TState>(LogLevel level, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(level)) return;
        Write($"{level}: {formatter(state, exception)}");
    }

    public void Write(string message)
    {
        // Sanitizing happens before taking the lock because Sanitize takes the same lock itself.
        var line = $"{DateTime.Now:HH:mm:ss} {Sanitize(message)}";
        lock (gate)
        {
            try
            {
                Directory.CreateDirectory(DirectoryPath);
                File.AppendAllText(Path.Combine(DirectoryPath, $"desktop-{DateTime.Now:yyyyMMdd}.log"), line + Environment.NewLine);
                // File names embed yyyyMMdd, so a descending name sort is newest first; everything
                // after the newest 14 files is deleted.
                foreach (var old in Directory.GetFiles(DirectoryPath, "desktop-????????.log").OrderByDescending(Path.GetFileName).Skip(14))
                    File.Delete(old);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                FileError = ex.GetType().Name;
            }
        }
        // Raised outside the lock, and even when the file write failed, so listeners still receive
        // the line.
        Written?.Invoke(line);
    }
}
