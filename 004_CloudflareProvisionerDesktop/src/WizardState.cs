/*
 * Holds the user's choices: the product, the service address or a local port, and which access
 * policies to apply. SelectProduct resets the address and, when entering or leaving Standalone,
 * the policy flags. The Valid properties check the input, and the Use properties combine the
 * product and the flags into the policies that take effect.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CloudflareProvisioner.Lib.Dto;

namespace CloudflareProvisioner.Desktop;

internal enum Product
{
    GalroVan,
    SmartMcp,
    Standalone
}

internal sealed class WizardState
{
    public Product Product { get; set; }

    public bool IsSmartMcp
    {
        get => Product == Product.SmartMcp;
        // Setting false always selects GalroVan, including when the product was Standalone.
        set => Product = value ? Product.SmartMcp : Product.GalroVan;
    }

    public bool IsStandalone => Product == Product.Standalone;
    public string Serial { get; set; } = "";
    public string Address { get; set; } = "http://localhost:5581";
    public bool Https { get; set; }
    public string Port { get; set; } = "";

    public bool ServiceToken { get; set; } = true;
    public bool EmailPolicy { get; set; } = true;
    public bool Bypass { get; set; }
    public bool Swagger { get; set; } = true;
    public string EmailDomains { get; set; } = "";

    public void SelectProduct(bool mcp, DeploymentSettings settings) => SelectProduct(mcp ? Product.SmartMcp : Product.GalroVan, settings);

    public void SelectProduct(Product product, DeploymentSettings settings)
    {
        // Reselecting the current product returns early, so an Address the user edited is kept.
        if (Product == product) return;

        var wasStandalone = IsStandalone;
        Product = product;
        // SmartMcp gets a fixed local address. Other products, Standalone included, take the
        // settings default, which ServiceAddress ignores for Standalone.
        Address = product == Product.SmartMcp ? "http://localhost:6060" : settings.DefaultServiceAddress;

        // Policy flags are reset only when entering or leaving Standalone; a switch between
        // GalroVan and SmartMcp keeps them.
        if (product == Product.Standalone || wasStandalone)
        {
            // Standalone starts with the service token and Swagger turned off, and the other
            // products start with them on.
            ServiceToken = product != Product.Standalone;
            EmailPolicy = true;
            Bypass = false;
            Swagger = product != Product.Standalone;
        }
    }

    public string ServiceAddress
    {
        get => IsStandalone
            ? (Https ? "https" : "http") + "://localhost:" + Port.Trim()
            : Address;
    }
    /// <summary>
    /// \A and \z anchor the whole string, so a trailing newline or any other character outside
    /// letters, digits and hyphens fails.
    /// </summary>
    public bool ValidSerial => Regex.IsMatch(Serial, @"\A[a-zA-Z0-9-]{1,64}\z");

    public bool ValidPort
    {
        get
        {
            // Allowing at most five digits keeps int.Parse from overflowing. "99999" passes this
            // pattern but fails the range check, and "0" fails it too.
            if (!Regex.IsMatch(Port.Trim(), @"\A[0-9]{1,5}\z")) return false;
            var value = int.Parse(Port.Trim(), CultureInfo.InvariantCulture);
            return value is >= 1 and <= 65535;
        }
    }

    public bool ValidAddress
    {
        get
        {
            // Requires an absolute http or https URL with a host and no user info or fragment.
            if (!IsStandalone)
                return Uri.TryCreate(Address, UriKind.Absolute, out var uri) &&
                       uri.Scheme is "http" or "https" &&
                       !string.IsNullOrEmpty(uri.Host) &&
                       string.IsNullOrEmpty(uri.UserInfo) &&
                       string.IsNullOrEmpty(uri.Fragment);

            return ValidPort;
        }
    }

    public bool ValidDomains
    {
        get
        {
            if (!EmailPolicy || IsSmartMcp) return true;
            // An empty list is accepted except for Standalone, where the email policy needs at
            // least one domain.
            if (string.IsNullOrWhiteSpace(EmailDomains)) return !IsStandalone;

            // Each comma-separated entry must be a dotted DNS name without a wildcard. "a.com, b"
            // fails on "b", and a trailing comma yields an empty entry that fails.
            return EmailDomains.Split(',').All(d => Uri.CheckHostName(d.Trim()) == UriHostNameType.Dns &&
                                                    d.Trim().Contains('.') &&
                                                    !d.Trim().Contains('*'));
        }
    }

    public bool UseToken => !IsSmartMcp && ServiceToken;
    public bool UseEmail => !IsSmartMcp && EmailPolicy;
    /// <summary>
    /// SmartMcp always uses the bypass policy whatever Bypass holds, and the token and email
    /// policies are always off for it.
    /// </summary>
    public bool UseBypass => IsSmartMcp || Bypass;
    public bool UseSwagger => Product == Product.GalroVan && Swagger;
    public bool NoPolicy => !UseToken && !UseEmail && !UseBypass;
}
