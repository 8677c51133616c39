// Starts the Cloudflare stand-in by hand for tries: dotnet run --project stubs/Cloudflare -- [port] [redirect URI]
namespace Cloudflare.Stub;

public static class Program
{
    public static void Main(string[] args)
    {
        using var server = new CloudflareServer(args.Length > 0 ? int.Parse(args[0]) : 8787);
        if (args.Length > 1) server.RedirectUri = args[1];
        Console.WriteLine($"CLOUDFLARE_API_BASE_URL={server.ApiBase}");
        Console.WriteLine($"CLOUDFLARE_OAUTH_BASE_URL={server.BaseAddress}");
        Console.WriteLine($"CLOUDFLARE_OAUTH_CLIENT_ID={server.ClientId}");
        Console.WriteLine($"CLOUDFLARE_ACCOUNT_ID={server.AccountId}");
        Console.WriteLine($"CLOUDFLARE_ZONE_ID={server.ZoneId}");
        Console.WriteLine($"CLOUDFLARE_DOMAIN={server.ZoneName}");
        Console.WriteLine($"CLOUDFLARE_OAUTH_REDIRECT_URI={server.RedirectUri}");
        Console.WriteLine("Press Enter to stop.");
        Console.ReadLine();
    }
}
