/*
 * Tests the launcher pieces that sit between an installer and the provisioning work: parsing the
 * command line into LaunchOptions, layering settings in DeploymentSettings, masking secrets in
 * OperationLog, and the INI text InstallerResult builds for the installer to read back. Each test
 * calls these types directly, with no server. Only the settings test touches process state, an
 * environment variable and a temporary folder, and it restores both in its finally block.
 */
using CloudflareProvisioner.Desktop;
using CloudflareProvisioner.Lib.Dto;
using CloudflareProvisioner.Lib.Models;
using Xunit;

namespace CloudflareProvisioner.Tests;

public class DesktopTests
{
    /// <summary>
    /// An absolute path under the temp folder, because the parser refuses a relative --result path.
    /// </summary>
    private static readonly string ResultFile = Path.Combine(Path.GetTempPath(), "cf-result.ini");

    [Fact]
    public void LaunchOptions_ReadAnInstallerCommandLine()
    {
        // The braced upper-case tunnel id comes out bare and in lower case, as the expected record
        // shows.
        var options = LaunchOptions.Parse(["--product", "MCP", "--serial", "shop1", "--action", "remove", "--tunnel-id",
            "{6F9619FF-8B86-D011-B42D-00CF4FC964FF}", "--lang", "pt", "--result", ResultFile]);

        Assert.Equal(new LaunchOptions(true, "shop1", null, ResultFile, true, true, "6f9619ff-8b86-d011-b42d-00cf4fc964ff"), options);
    }

    /// <summary>
    /// Each row breaks one rule: a switch with no value, a switch taken as the value of another, an
    /// unknown switch, an unknown product, a non-HTTP address, a relative result path, a removal
    /// without a tunnel id, a tunnel id without a removal, and a malformed tunnel id.
    /// </summary>
    [Theory]
    [InlineData("--serial")]
    [InlineData("--serial", "--lang", "en")]
    [InlineData("--colour", "red")]
    [InlineData("--product", "web")]
    [InlineData("--address", "ftp://localhost")]
    [InlineData("--result", "relative.ini")]
    [InlineData("--action", "remove", "--serial", "a")]
    [InlineData("--tunnel-id", "6f9619ff-8b86-d011-b42d-00cf4fc964ff")]
    [InlineData("--action", "remove", "--product", "api", "--serial", "a", "--tunnel-id", "x")]
    public void LaunchOptions_RefuseAMalformedCommandLine(params string[] args)
    {
        Assert.Throws<ArgumentException>(() => LaunchOptions.Parse(args));
    }

    [Fact]
    public void FindResultPath_FindsOnlyAnAbsolutePath()
    {
        // The switch name matches without regard to case, and the unknown switch before it is
        // passed over instead of refused as Parse would refuse it.
        Assert.Equal(ResultFile, LaunchOptions.FindResultPath(["--colour", "red", "--RESULT", ResultFile]));
        // A relative path or a missing value gives null instead of throwing as Parse does.
        Assert.Null(LaunchOptions.FindResultPath(["--result", "relative.ini"]));
        Assert.Null(LaunchOptions.FindResultPath(["--result"]));
    }

    [Fact]
    public void DeploymentSettings_TakeEnvironmentThenAppSettingsThenEmbeddedDefaults()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        // The file has a block comment and a trailing comma, so the settings reader must accept
        // both.
        File.WriteAllText(Path.Combine(directory, "appsettings.json"),
            """{ "Cloudflare": { "AccountId": "file-account", "Domain": "file.test", /* comment */ } }""");
        const string embedded = """{ "Cloudflare": { "OAuthClientId": "embedded-client", "AccountId": "embedded-account", "Domain": "embedded.test" } }""";
        Environment.SetEnvironmentVariable("CLOUDFLARE_DOMAIN", "env.test");
        try
        {
            var settings = DeploymentSettings.Load(directory, embedded);

            // Domain is set in all three layers and the environment wins; AccountId is in the file
            // and the embedded text and the file wins; OAuthClientId exists only in the embedded
            // text.
            Assert.Equal("env.test", settings.Domain);
            Assert.Equal("file-account", settings.AccountId);
            Assert.Equal("embedded-client", settings.OAuthClientId);
            // No layer sets the service address, so a built-in default applies.
            Assert.Equal("http://localhost:5581", settings.DefaultServiceAddress);
            // ZoneId is set nowhere, and Missing names it by both its environment variable and its
            // settings key.
            Assert.Equal(["CLOUDFLARE_ZONE_ID / Cloudflare:ZoneId"], settings.Missing());
        }
        finally
        {
            // Clearing the variable keeps it out of later tests in the same process.
            Environment.SetEnvironmentVariable("CLOUDFLARE_DOMAIN", null);
            Directory.Delete(directory, true);
        }
    }

    [Fact]
    public void OperationLog_MasksSecretsInEveryLine()
    {
        var log = new OperationLog();
        var lines = new List<string>();
        log.Written += lines.Add;
        // Protect registers one exact value to mask; the client_secret value, the bearer token and
        // the --token argument in the line below are masked without being registered.
        log.Protect("p4ssw0rd-value");

        log.Write("""sent p4ssw0rd-value {"client_secret": "abc123", "name": "shop"} Authorization: Bearer tok-1 """ +
                  "sc.exe create binPath= cloudflared run --token eyJhIjoiMTIzNDU2Nzg5MCIsInQiOiJhYmMifQ");

        var line = Assert.Single(lines);
        Assert.DoesNotContain("p4ssw0rd", line);
        Assert.DoesNotContain("abc123", line);
        Assert.DoesNotContain("tok-1", line);
        Assert.DoesNotContain("eyJhIjoi", line);
        // Fields that are not secret pass through unchanged.
        Assert.Contains("\"name\": \"shop\"", line);
        // A short fragment that already holds asterisks is left as it is, while a full three-part
        // dotted token after the word token is replaced by three asterisks.
        Assert.Equal("x eyJ***short", log.Sanitize("x eyJ***short"));
        Assert.Equal("token ***", log.Sanitize("token eyJhbGciOiJIUzI1NiIsInR5cCI6IkpXVCJ9.eyJzdWIiOiIxIn0.c2ln"));
    }

    [Fact]
    public void InstallerResult_WritesTheProvisioningOutcome()
    {
        var status = new ProvisioningStatus
        {
            Serial = "shop1", Hostname = "shop1.example.test", TunnelId = "t-1", SwaggerHostname = "shop1.example.test/swagger",
            ServiceToken = new ServiceTokenCredentials("st-1", "cid.access", "s3cret", new DateTimeOffset(2030, 1, 2, 23, 0, 0, TimeSpan.FromHours(-5))),
            ServiceTokenCreated = true
        };

        // With false as the second argument the product is api and a SwaggerUrl is written; the
        // message "ignored" does not appear on success.
        var text = InstallerResult.Build(LaunchOutcome.Success, false, status, "ignored");

        Assert.Equal(string.Join(Environment.NewLine, "[Result]", "Status=success", "Product=api", "Serial=shop1", "Hostname=shop1.example.test",
            "PublicUrl=https://shop1.example.test", "TunnelId=t-1", "SwaggerUrl=https://shop1.example.test/swagger/", "ServiceTokenId=st-1",
            "ServiceTokenExpires=2030-01-02", "ServiceTokenClientId=cid.access", "ServiceTokenClientSecret=s3cret", ""), text);
        // With true as the second argument a ConnectorUrl ending in /mcp is written; this status
        // does not set ServiceTokenCreated, and the client secret is absent from the output.
        var reused = InstallerResult.Build(LaunchOutcome.Success, true, new ProvisioningStatus { Hostname = "m.example.test", ServiceToken = status.ServiceToken }, null);
        Assert.Contains("ConnectorUrl=https://m.example.test/mcp", reused);
        Assert.DoesNotContain("s3cret", reused);
    }

    [Fact]
    public void InstallerResult_FailureAndRemoval_CarryTheErrorOnOneLine()
    {
        // A line break inside the error becomes a space, so the error stays one INI line.
        Assert.Equal($"[Result]{Environment.NewLine}Status=failed{Environment.NewLine}Error=bad line{Environment.NewLine}",
            InstallerResult.Build(LaunchOutcome.Failed, null, null, "bad\nline"));

        // Deleted entries are written as kind then name, joined by "; "; with nothing left over no
        // Remaining key appears.
        var removal = new RemovalStatus { Serial = "shop1", Deleted = [new(ConflictResource.DnsRecord, "shop1.example.test", "d"), new(ConflictResource.Tunnel, "shop1.example.test", "t")] };
        var text = InstallerResult.BuildRemoval(LaunchOutcome.Cancelled, true, removal, "Removal cancelled.");
        Assert.Contains("Action=remove", text);
        Assert.Contains("Deleted=DnsRecord shop1.example.test; Tunnel shop1.example.test", text);
        Assert.DoesNotContain("Remaining=", text);
        Assert.Contains("Error=Removal cancelled.", text);
    }
}
