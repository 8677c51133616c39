// Stands in for Cloudflare: its API (client/v4: accounts, zones, Cloudflare Tunnels with their configuration,
// token and connections, DNS records, Access applications and their policies, Access service tokens) and its
// OAuth endpoints (oauth2/auth, oauth2/token, oauth2/revoke), kept in memory and served on 127.0.0.1.
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace Cloudflare.Stub;

public sealed class CloudflareServer : IDisposable
{
    private static readonly string[] Collections = ["cfd_tunnel", "dns_records", "apps", "policies", "service_tokens"];
    private readonly HttpListener listener = new();
    private readonly object gate = new();
    private readonly Dictionary<string, List<JsonObject>> store = [];
    private readonly Dictionary<string, JsonNode?> configurations = [];
    private readonly Dictionary<string, string> tunnelTokens = [];
    private readonly Dictionary<string, PendingCode> codes = [];
    private readonly List<Grant> grants = [];

    public string AccountId { get; init; } = "0123456789abcdef0123456789abcdef";
    public string ZoneId { get; init; } = "fedcba9876543210fedcba9876543210";
    public string ZoneName { get; init; } = "example.test";
    public string ClientId { get; init; } = "provisioner-desktop";
    /// <summary>The redirect URI registered for the OAuth client.</summary>
    public string RedirectUri { get; set; } = "http://127.0.0.1:53219/oauth/callback/";
    /// <summary>The signed-in member's answer on the consent page.</summary>
    public bool Consent { get; set; } = true;
    /// <summary>Scopes the member grants; null grants every requested scope.</summary>
    public string[]? GrantedScopes { get; set; }
    /// <summary>Whether the member may create Access applications at account level.</summary>
    public bool AccountAccessAdmin { get; set; } = true;
    public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
    public Uri BaseAddress { get; }
    public Uri ApiBase => new(BaseAddress, "client/v4/");
    private string Tunnels => $"accounts/{AccountId}/cfd_tunnel";

    public CloudflareServer(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseAddress = new Uri($"http://127.0.0.1:{port}/");
        listener.Prefixes.Add(BaseAddress.AbsoluteUri);
        listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>Copies of the items of one collection, e.g. "accounts/{id}/cfd_tunnel".</summary>
    public List<JsonObject> Items(string collection)
    {
        lock (gate) return store.TryGetValue(collection, out var items) ? items.Select(i => (JsonObject)i.DeepClone()).ToList() : [];
    }

    /// <summary>A cloudflared connector comes up for the tunnel.</summary>
    public void Connect(string tunnelId)
    {
        lock (gate)
        {
            var tunnel = Find(Tunnels, tunnelId) ?? throw new KeyNotFoundException(tunnelId);
            tunnel["connections"] = new JsonArray(new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["colo_name"] = "lis01" });
            tunnel["status"] = "healthy";
        }
    }

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Handle(context);
            }
            catch (Exception ex)
            {
                Write(context, 500, Envelope(null, 500, ex.Message));
            }
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url!.AbsolutePath.Trim('/');
        var query = HttpUtility.ParseQueryString(request.Url.Query);
        var body = new StreamReader(request.InputStream).ReadToEnd();
        var method = request.HttpMethod;
        lock (gate)
        {
            if (path == "oauth2/auth" && method == "GET") Authorize(context, query);
            else if (path == "oauth2/token" && method == "POST") Token(context, HttpUtility.ParseQueryString(body));
            else if (path == "oauth2/revoke" && method == "POST") Revoke(context, HttpUtility.ParseQueryString(body));
            else if (path.StartsWith("client/v4/"))
            {
                var token = request.Headers["Authorization"] is { } header && header.StartsWith("Bearer ") ? header[7..] : null;
                var (status, answer) = Api(method, path["client/v4/".Length..], query, body, token);
                Write(context, status, answer);
            }
            else Write(context, 404, Envelope(null, 7000, "No route for that URI"));
        }
    }

    private (int, JsonObject) Api(string method, string path, NameValueCollection query, string body, string? token)
    {
        // Only whether the bearer token belongs to a live grant is checked; a grant's scopes are
        // never compared with the route. Cloudflare, by contrast, refuses calls outside a token's
        // permissions and also accepts API tokens it issued itself.
        if (!grants.Any(g => g.Access == token && !g.Revoked && g.Expires > DateTimeOffset.UtcNow))
            return (401, Envelope(null, 10000, "Authentication error"));
        var s = path.Split('/');
        if (s.Length < 2 || !(s[0] == "accounts" && s[1] == AccountId || s[0] == "zones" && s[1] == ZoneId))
            return (403, Envelope(null, 9109, "Unauthorized to access requested resource"));
        if (s.Length == 2 && method == "GET")
            return Ok(s[0] == "accounts"
                ? new JsonObject { ["id"] = AccountId, ["name"] = "Stand-in account" }
                : new JsonObject { ["id"] = ZoneId, ["name"] = ZoneName, ["status"] = "active", ["account"] = new JsonObject { ["id"] = AccountId } });
        if (s.Length == 5 && s[2] == "cfd_tunnel")
            return TunnelPart(method, s[3], s[4], body);
        if (Collections.Contains(s[^1]))
            return Collection(method, path, s[^1], query, body);
        if (s.Length >= 4 && Collections.Contains(s[^2]))
            return Item(method, string.Join('/', s[..^1]), s[^2], s[^1]);
        return (404, Envelope(null, 7003, "Could not route to " + path));
    }

    private (int, JsonObject) TunnelPart(string method, string id, string part, string body)
    {
        var tunnel = Find(Tunnels, id);
        if (tunnel is null) return NotFound("tunnel");
        switch (part, method)
        {
            case ("token", "GET"):
                return Ok(JsonValue.Create(tunnelTokens[id]));
            case ("configurations", "PUT"):
                configurations[id] = JsonNode.Parse(body)?["config"]?.DeepClone();
                return Ok(new JsonObject { ["tunnel_id"] = id, ["config"] = configurations[id]?.DeepClone() });
            case ("configurations", "GET"):
                return Ok(new JsonObject { ["tunnel_id"] = id, ["config"] = configurations.GetValueOrDefault(id)?.DeepClone() });
            case ("connections", "DELETE"):
                if (tunnel["connections"] is JsonArray { Count: > 0 }) tunnel["status"] = "down";
                tunnel["connections"] = new JsonArray();
                return Ok(null);
            default:
                return (405, Envelope(null, 10405, "Method not allowed"));
        }
    }

    private (int, JsonObject) Collection(string method, string path, string kind, NameValueCollection query, string body)
    {
        var items = store.TryGetValue(path, out var list) ? list : store[path] = [];
        var parts = path.Split('/');
        if (kind == "policies" && Find(string.Join('/', parts[..^2]), parts[^2]) is null)
            return NotFound("application");
        if (method == "GET")
        {
            IEnumerable<JsonObject> found = items;
            // page and per_page are skipped, and every match comes back in one answer without
            // result_info. Cloudflare's API pages list results and reports the paging in
            // result_info.
            foreach (var key in query.AllKeys.OfType<string>().Where(k => k is not ("page" or "per_page")))
                found = key == "is_deleted"
                    ? found.Where(i => (Text(i, "deleted_at") is not null) == (query[key] == "true"))
                    : found.Where(i => string.Equals(Text(i, key), query[key], StringComparison.OrdinalIgnoreCase));
            return Ok(new JsonArray(found.Select(i => (JsonNode)i.DeepClone()).ToArray()));
        }
        if (method != "POST") return (405, Envelope(null, 10405, "Method not allowed"));
        if (JsonNode.Parse(body) is not JsonObject input) return (400, Envelope(null, 1001, "Invalid request body"));
        var now = DateTimeOffset.UtcNow.ToString("O");
        var name = Text(input, "name");
        JsonObject item;
        switch (kind)
        {
            case "cfd_tunnel":
                if (name is null) return Invalid("name");
                if (items.Any(t => Text(t, "name") == name && Text(t, "deleted_at") is null))
                    return (409, Envelope(null, 1013, "You already have a tunnel with this name"));
                var tunnelId = Guid.NewGuid().ToString();
                item = new JsonObject
                {
                    ["id"] = tunnelId, ["name"] = name, ["status"] = "inactive", ["connections"] = new JsonArray(),
                    ["config_src"] = Text(input, "config_src") ?? "local", ["created_at"] = now, ["deleted_at"] = null
                };
                var secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                tunnelTokens[tunnelId] = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JsonObject { ["a"] = AccountId, ["t"] = tunnelId, ["s"] = secret }.ToJsonString()));
                break;
            case "dns_records":
                if (name is null || Text(input, "type") is null || Text(input, "content") is null) return Invalid("type, name and content");
                // Any record with the same name is refused here, whatever its type. Cloudflare
                // lets several records share a name, for example several A or TXT records, and
                // refuses mainly clashes with a CNAME.
                if (items.Any(r => string.Equals(Text(r, "name"), name, StringComparison.OrdinalIgnoreCase)))
                    return (400, Envelope(null, 81053, "An A, AAAA, or CNAME record with that host already exists."));
                item = (JsonObject)input.DeepClone();
                item["id"] = Hex(16);
                item["created_on"] = now;
                break;
            case "apps":
                if (path.StartsWith("accounts/") && !AccountAccessAdmin) return (403, Envelope(null, 12000, "Access: not authorized to edit applications"));
                if (Text(input, "domain") is not { } appDomain) return Invalid("domain");
                if (items.Any(a => string.Equals(Text(a, "domain"), appDomain, StringComparison.OrdinalIgnoreCase)))
                    return (409, Envelope(null, 12130, "An application with this domain already exists"));
                item = (JsonObject)input.DeepClone();
                item["id"] = Guid.NewGuid().ToString();
                item["aud"] = Hex(32);
                item["created_at"] = now;
                break;
            case "policies":
                if (Text(input, "decision") is null || input["include"] is not JsonArray) return Invalid("decision and include");
                item = (JsonObject)input.DeepClone();
                item["id"] = Guid.NewGuid().ToString();
                break;
            default:
                if (name is null) return Invalid("name");
                var hours = int.TryParse(Text(input, "duration")?.TrimEnd('h'), out var h) ? h : 8760;
                item = new JsonObject
                {
                    ["id"] = Guid.NewGuid().ToString(), ["name"] = name, ["client_id"] = Hex(16) + ".access",
                    ["created_at"] = now, ["expires_at"] = DateTimeOffset.UtcNow.AddHours(hours).ToString("O")
                };
                items.Add(item);
                // The secret is shown once, in the creation answer, and never kept.
                var created = (JsonObject)item.DeepClone();
                created["client_secret"] = Hex(32);
                return Ok(created);
        }
        items.Add(item);
        return Ok(item.DeepClone());
    }

    private (int, JsonObject) Item(string method, string collection, string kind, string id)
    {
        var item = Find(collection, id);
        if (item is null || method == "DELETE" && Text(item, "deleted_at") is not null) return NotFound(kind);
        if (method == "GET") return Ok(item.DeepClone());
        // Items can only be read or deleted here; PUT and PATCH get 405. Cloudflare's API updates
        // DNS records and Access applications with those methods.
        if (method != "DELETE") return (405, Envelope(null, 10405, "Method not allowed"));
        if (kind == "cfd_tunnel")
        {
            if (item["connections"] is JsonArray { Count: > 0 }) return (400, Envelope(null, 1022, "Cannot delete tunnel because it has active connections"));
            // Deleted tunnels stay listed with deleted_at set, as Cloudflare keeps them.
            item["deleted_at"] = DateTimeOffset.UtcNow.ToString("O");
            return Ok(item.DeepClone());
        }
        store[collection].Remove(item);
        store.Remove($"{collection}/{id}/policies");
        return Ok(new JsonObject { ["id"] = id });
    }

    private void Authorize(HttpListenerContext context, NameValueCollection query)
    {
        var redirect = query["redirect_uri"];
        if (query["client_id"] != ClientId || redirect != RedirectUri)
        {
            Write(context, 400, new JsonObject { ["error"] = "invalid_request", ["error_description"] = "Unknown client or redirect URI" });
            return;
        }
        string answer;
        if (query["response_type"] != "code" || query["code_challenge_method"] != "S256" || string.IsNullOrEmpty(query["code_challenge"]))
            answer = "error=invalid_request";
        else if (!Consent)
            answer = "error=access_denied";
        else
        {
            var requested = (query["scope"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var code = Hex(16);
            codes[code] = new PendingCode(query["code_challenge"]!, redirect, GrantedScopes is null ? requested : requested.Intersect(GrantedScopes).ToArray(), DateTimeOffset.UtcNow.AddMinutes(1));
            answer = "code=" + code;
        }
        context.Response.StatusCode = 302;
        context.Response.RedirectLocation = $"{redirect}?{answer}&state={Uri.EscapeDataString(query["state"] ?? "")}";
        context.Response.Close();
    }

    private void Token(HttpListenerContext context, NameValueCollection form)
    {
        if (form["client_id"] != ClientId)
        {
            Write(context, 401, new JsonObject { ["error"] = "invalid_client" });
            return;
        }
        string[] scopes;
        switch (form["grant_type"])
        {
            case "authorization_code":
                // A code is single use, short lived, bound to its redirect URI and to the PKCE verifier.
                if (form["code"] is not { } code || !codes.Remove(code, out var pending) || pending.Expires < DateTimeOffset.UtcNow ||
                    pending.RedirectUri != form["redirect_uri"] || form["code_verifier"] is not { } verifier ||
                    Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_') != pending.Challenge)
                {
                    Write(context, 400, new JsonObject { ["error"] = "invalid_grant" });
                    return;
                }
                scopes = pending.Scopes;
                break;
            case "refresh_token":
                var grant = grants.FirstOrDefault(g => g.Refresh == form["refresh_token"] && !g.Revoked);
                if (grant is null)
                {
                    Write(context, 400, new JsonObject { ["error"] = "invalid_grant" });
                    return;
                }
                // Refresh tokens rotate: the old pair stops working.
                grant.Revoked = true;
                scopes = grant.Scopes;
                break;
            default:
                Write(context, 400, new JsonObject { ["error"] = "unsupported_grant_type" });
                return;
        }
        var issued = new Grant(Hex(24), Hex(24), DateTimeOffset.UtcNow + TokenLifetime, scopes);
        grants.Add(issued);
        Write(context, 200, new JsonObject
        {
            ["access_token"] = issued.Access, ["token_type"] = "bearer", ["expires_in"] = (int)TokenLifetime.TotalSeconds,
            ["refresh_token"] = issued.Refresh, ["scope"] = string.Join(' ', scopes)
        });
    }

    private void Revoke(HttpListenerContext context, NameValueCollection form)
    {
        if (form["client_id"] != ClientId)
        {
            Write(context, 401, new JsonObject { ["error"] = "invalid_client" });
            return;
        }
        // Either token of a grant revokes the whole grant; an unknown token is no error (RFC 7009).
        foreach (var grant in grants.Where(g => g.Access == form["token"] || g.Refresh == form["token"])) grant.Revoked = true;
        Write(context, 200, null);
    }

    private JsonObject? Find(string collection, string id) =>
        store.TryGetValue(collection, out var items) ? items.FirstOrDefault(i => Text(i, "id") == id) : null;

    private static (int, JsonObject) Ok(JsonNode? result) => (200, Envelope(result, 0, null));

    private static (int, JsonObject) NotFound(string kind) => (404, Envelope(null, 1003, $"The {kind} was not found"));

    private static (int, JsonObject) Invalid(string fields) => (400, Envelope(null, 1001, $"Missing {fields}"));

    private static JsonObject Envelope(JsonNode? result, int code, string? error) => new()
    {
        ["success"] = error is null,
        ["errors"] = error is null ? new JsonArray() : new JsonArray(new JsonObject { ["code"] = code, ["message"] = error }),
        ["messages"] = new JsonArray(),
        ["result"] = result
    };

    private static void Write(HttpListenerContext context, int status, JsonNode? body)
    {
        var bytes = body is null ? [] : Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private static string? Text(JsonNode? node, string field) =>
        node?[field] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    private static string Hex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

    public void Dispose() => listener.Close();

    private sealed record PendingCode(string Challenge, string RedirectUri, string[] Scopes, DateTimeOffset Expires);

    private sealed record Grant(string Access, string Refresh, DateTimeOffset Expires, string[] Scopes)
    {
        public bool Revoked { get; set; }
    }
}
