/*
 * Builds the Cloudflare deployment settings by checking several sources for each field and filling
 * in fixed defaults where a source gives nothing. Load looks first at an environment variable,
 * then at the "Cloudflare" section of appsettings.json in the given directory, then at the same
 * section of an optional defaults JSON text, and finally at a hard-coded value. EmbeddedDefaults
 * reads such a defaults text from an assembly resource. Missing reports which required fields are
 * still blank after loading.
 */
using System.Text.Json;

namespace CloudflareProvisioner.Desktop;

internal sealed record DeploymentSettings(
    string OAuthClientId,
    string AccountId,
    string ZoneId,
    string Domain,
    string DefaultServiceAddress,
    string AllowedEmailDomains,
    string OAuthRedirectUri = "http://127.0.0.1:53219/oauth/callback/",
    string ApiBaseUrl = "https://api.cloudflare.com/client/v4/",
    string OAuthBaseUrl = "https://dash.cloudflare.com/")
{
    private const string EmbeddedResourceName =
        "CloudflareProvisioner.Desktop.DeploymentDefaults.json";

    public static DeploymentSettings Load(string directory, string? defaultsJson = null)
    {
        string path = Path.Combine(directory, "appsettings.json");
        // The parsed documents are disposed when Load returns, but every element read happens
        // inside the return expression, before that. Malformed JSON throws here rather than
        // falling back.
        using var local = File.Exists(path) ? Parse(File.ReadAllText(path)) : null;
        using var defaults = string.IsNullOrWhiteSpace(defaultsJson) ? null : Parse(defaultsJson);

        // If a document, its "Cloudflare" property or the file itself is absent, this is a default
        // element, and Property then yields null, so lookup moves on to the next source.
        var section = Section(local);
        var fallback = Section(defaults);

        static string? Env(string name) => Environment.GetEnvironmentVariable(name);

        // Each field uses the first non-null source. An environment variable that is set, even to
        // an empty string, overrides the files. A JSON null also falls through to the next source.
        return new DeploymentSettings(
            Env("CLOUDFLARE_OAUTH_CLIENT_ID") ?? Property(section, "OAuthClientId")
                ?? Property(fallback, "OAuthClientId") ?? "",
            Env("CLOUDFLARE_ACCOUNT_ID") ?? Property(section, "AccountId")
                ?? Property(fallback, "AccountId") ?? "",
            Env("CLOUDFLARE_ZONE_ID") ?? Property(section, "ZoneId")
                ?? Property(fallback, "ZoneId") ?? "",
            Env("CLOUDFLARE_DOMAIN") ?? Property(section, "Domain")
                ?? Property(fallback, "Domain") ?? "",
            Env("CLOUDFLARE_DEFAULT_SERVICE") ?? Property(section, "DefaultServiceAddress")
                ?? Property(fallback, "DefaultServiceAddress") ?? "http://localhost:5581",
            Env("CLOUDFLARE_ALLOWED_EMAIL_DOMAINS") ?? Property(section, "AllowedEmailDomains")
                ?? Property(fallback, "AllowedEmailDomains") ?? "",
            Env("CLOUDFLARE_OAUTH_REDIRECT_URI") ?? Property(section, "OAuthRedirectUri")
                ?? Property(fallback, "OAuthRedirectUri")
                ?? "http://127.0.0.1:53219/oauth/callback/",
            Env("CLOUDFLARE_API_BASE_URL") ?? Property(section, "ApiBaseUrl")
                ?? Property(fallback, "ApiBaseUrl") ?? "https://api.cloudflare.com/client/v4/",
            Env("CLOUDFLARE_OAUTH_BASE_URL") ?? Property(section, "OAuthBaseUrl")
                ?? Property(fallback, "OAuthBaseUrl") ?? "https://dash.cloudflare.com/");
    }

    public static string? EmbeddedDefaults()
    {
        using var stream = typeof(DeploymentSettings).Assembly
            .GetManifestResourceStream(EmbeddedResourceName);
        if (stream is null)
        {
            return null;
        }

        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Accepts trailing commas and skips comments, so hand-edited settings files with either still
    /// parse.
    /// </summary>
    private static JsonDocument Parse(string text) => JsonDocument.Parse(text,
        new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        });

    private static JsonElement Section(JsonDocument? document) =>
        document is not null && document.RootElement.TryGetProperty("Cloudflare", out var section)
            ? section
            : default;

    /// <summary>
    /// The ValueKind check covers both the default element and a non-object section. A value that
    /// is present but not a JSON string makes GetString throw instead of returning null.
    /// </summary>
    private static string? Property(JsonElement section, string key) =>
        section.ValueKind == JsonValueKind.Object
        && section.TryGetProperty(key, out var value)
            ? value.GetString()
            : null;

    /// <summary>
    /// Only these four fields are required, since the others always get a default. For example, an
    /// AccountId of "" and a Domain of "  " yield two labels, each naming the variable and its
    /// settings key.
    /// </summary>
    public string[] Missing() => new[]
    {
        ("CLOUDFLARE_OAUTH_CLIENT_ID / Cloudflare:OAuthClientId", OAuthClientId),
        ("CLOUDFLARE_ACCOUNT_ID / Cloudflare:AccountId", AccountId),
        ("CLOUDFLARE_ZONE_ID / Cloudflare:ZoneId", ZoneId),
        ("CLOUDFLARE_DOMAIN / Cloudflare:Domain", Domain)
    }.Where(x => string.IsNullOrWhiteSpace(x.Item2)).Select(x => x.Item1).ToArray();
}
