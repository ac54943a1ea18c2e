/*
 * Stand-in for the proxy service's server, so that the client can run without it. It registers
 * users, signs them in with an HS256 JWT carrying their role, filters and pages proxies, history
 * and announcements, keeps each user's history with remarks, and sells tunnel tokens for balance.
 * Every distinct HostAddress:Port of its proxies is a tunnel endpoint: it accepts
 * "CONNECT host:port" with a token it issued (Proxy-Authorization: Bearer) and relays to the target.
 * Data (users, proxies, announcements) comes from a JSON file and lives in memory.
 *
 *   dotnet run --project stubs/Server -- --port 5080 --data data.json  (dotnet run starts in stubs/Server)
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lantatro.StandInServer;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var port = int.Parse(args[Array.IndexOf(args, "--port") + 1]);
        var data = args[Array.IndexOf(args, "--data") + 1];
        await Build(port, data).RunAsync();
    }

    public static WebApplication Build(int port, string dataFile)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var store = new Store(JsonNode.Parse(File.ReadAllText(dataFile)).AsObject());

        app.MapGet("/api/ping", () => Results.Ok("pong"));
        app.MapPost("/api/account/register", (JsonObject body) => store.Register(body) ? Results.Ok() : Results.BadRequest());
        app.MapPost("/api/account/login", (JsonObject body) =>
        {
            var user = store.Find((string)body["UserName"]);
            return user is not null && (string)user["Password"] == (string)body["Password"]
                ? Results.Ok(new { AccessToken = store.Sign(user) })
                : Results.Unauthorized();
        });
        app.MapGet("/api/profile", (HttpContext http) => Signed(store, http, user => Results.Ok(new
        {
            UserName = (string)user["UserName"], Email = (string)user["Email"],
            Name = (string)user["Name"], Surname = (string)user["Surname"], PhoneNumber = (string)user["PhoneNumber"]
        })));
        app.MapGet("/api/customer/me", (HttpContext http) => Signed(store, http, user => Results.Ok(Store.Customer(user))));
        app.MapGet("/api/proxies", (HttpContext http) => Signed(store, http, _ =>
            Page(http, store.Proxies.Where(x => Matches(http, x, "Address:RealAddress", "Country", "Region", "City", "ZipCode", "TimeZone", "ISP")))));
        app.MapGet("/api/histories", (HttpContext http) => Signed(store, http, user =>
            Page(http, store.Histories(user).Where(x => Matches(http, x["Proxy"].AsObject(), "Address:RealAddress", "Country") && Matches(http, x, "Remark")))));
        app.MapPut("/api/histories/{id:guid}/remark", (HttpContext http, Guid id, JsonObject body) => Signed(store, http, user =>
        {
            var history = store.Histories(user).FirstOrDefault(x => (Guid)x["Id"] == id);
            if (history is null) return Results.NotFound();
            history["Remark"] = (string)body["Remark"];
            return Results.Ok(history);
        }));
        app.MapGet("/api/announcements", (HttpContext http) => Signed(store, http, _ =>
            Page(http, store.Data["Announcements"].AsArray().Select(x => x.AsObject()).OrderByDescending(x => (DateTime)x["ReleaseTime"]))));
        app.MapPost("/api/proxies/{id:guid}/tunnel-token", (HttpContext http, Guid id) => Signed(store, http, user =>
        {
            var proxy = store.Proxies.FirstOrDefault(x => (Guid)x["Id"] == id);
            if (proxy is null) return Results.NotFound();
            var token = store.Charge(user, proxy);
            return token is null ? Results.StatusCode(402) : Results.Ok(new { Customer = Store.Customer(user), Token = token });
        }));

        foreach (var endPoint in store.Proxies.Select(x => $"{x["HostAddress"]}:{x["Port"]}").Distinct())
        {
            var listener = new TcpListener(IPEndPoint.Parse(endPoint));
            app.Lifetime.ApplicationStarted.Register(() => _ = Tunnel.ServeAsync(listener, store, app.Lifetime.ApplicationStopping));
            app.Lifetime.ApplicationStopping.Register(listener.Stop);
        }
        return app;
    }

    private static IResult Signed(Store store, HttpContext http, Func<JsonObject, IResult> action)
    {
        var header = http.Request.Headers.Authorization.ToString();
        var user = header.StartsWith("Bearer ") ? store.Verify(header.Substring(7)) : null;
        return user is null ? Results.Unauthorized() : action(user);
    }

    /// <summary>
    /// Each "Field" or "Query:Field" given in the query must be contained in the item's field.
    /// </summary>
    private static bool Matches(HttpContext http, JsonObject item, params string[] fields) => fields.All(field =>
    {
        var names = field.Split(':');
        var value = http.Request.Query[names[0]].ToString();
        return value.Length == 0 || ((string)item[names[^1]] ?? "").Contains(value, StringComparison.OrdinalIgnoreCase);
    });

    private static IResult Page(HttpContext http, IEnumerable<JsonObject> items)
    {
        var list = items.ToList();
        int.TryParse(http.Request.Query["SkipCount"], out var skip);
        if (!int.TryParse(http.Request.Query["MaxResultCount"], out var max)) max = 10;
        return Results.Ok(new { TotalCount = list.Count, Items = list.Skip(skip).Take(max) });
    }
}

public class Store
{
    private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);
    private readonly ConcurrentDictionary<string, JsonObject> _tunnelTokens = new();

    public JsonObject Data { get; }

    public Store(JsonObject data)
    {
        Data = data;
        Data["Users"] ??= new JsonArray();
    }

    public IEnumerable<JsonObject> Proxies => Data["Proxies"].AsArray().Select(x => x.AsObject());

    public JsonObject Find(string userName) =>
        Data["Users"].AsArray().Select(x => x.AsObject()).FirstOrDefault(x => string.Equals((string)x["UserName"], userName, StringComparison.OrdinalIgnoreCase));

    public IEnumerable<JsonObject> Histories(JsonObject user) => (user["Histories"] ??= new JsonArray()).AsArray().Select(x => x.AsObject());

    /// <summary>
    /// A new user starts unpaid: customer role, balance 0.
    /// </summary>
    public bool Register(JsonObject body)
    {
        var userName = (string)body["UserName"] ?? "";
        var password = (string)body["Password"] ?? "";
        var email = (string)body["Email"] ?? "";
        lock (Data)
        {
            if (userName.Length < 3 || password.Length < 6 || !email.Contains('@') || Find(userName) is not null)
            {
                return false;
            }
            Data["Users"].AsArray().Add(new JsonObject
            {
                ["UserName"] = userName, ["Password"] = password, ["Email"] = email, ["Role"] = "Customer", ["Balance"] = 0L
            });
            return true;
        }
    }

    public static object Customer(JsonObject user) => new
    {
        Balance = (long?)user["Balance"] ?? 0,
        TotalUsedProxy = (long?)user["TotalUsedProxy"] ?? 0,
        TodayUsedProxy = (long?)user["TodayUsedProxy"] ?? 0,
        LastUsedTime = (DateTime?)user["LastUsedTime"]
    };

    /// <summary>
    /// Takes one from the balance for a tunnel token, counts the use and records the proxy in the
    /// history; null when the balance is spent.
    /// </summary>
    public string Charge(JsonObject user, JsonObject proxy)
    {
        lock (Data)
        {
            var balance = (long?)user["Balance"] ?? 0;
            if (balance <= 0)
            {
                return null;
            }
            var now = DateTime.Now;
            var today = ((DateTime?)user["LastUsedTime"])?.Date == now.Date ? (long?)user["TodayUsedProxy"] ?? 0 : 0;
            user["Balance"] = balance - 1;
            user["TodayUsedProxy"] = today + 1;
            user["TotalUsedProxy"] = ((long?)user["TotalUsedProxy"] ?? 0) + 1;
            user["LastUsedTime"] = now;
            if (!Histories(user).Any(x => (Guid)x["Proxy"]["Id"] == (Guid)proxy["Id"]))
            {
                user["Histories"].AsArray().Add(new JsonObject
                {
                    ["Id"] = Guid.NewGuid(), ["Proxy"] = proxy.DeepClone(), ["Remark"] = "", ["CreationTime"] = now
                });
            }
        }
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        _tunnelTokens[token] = proxy;
        return token;
    }

    public bool IsTunnelToken(string token) => token is not null && _tunnelTokens.ContainsKey(token);

    public string Sign(JsonObject user)
    {
        var header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
        var payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new
        {
            sub = (string)user["UserName"],
            role = (string)user["Role"],
            exp = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds()
        }));
        return $"{header}.{payload}.{Base64Url(HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes($"{header}.{payload}")))}";
    }

    /// <summary>
    /// The user of a token this store signed and that has not expired, else null.
    /// </summary>
    public JsonObject Verify(string token)
    {
        var parts = token.Split('.');
        if (parts.Length != 3 || parts[2] != Base64Url(HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}"))))
        {
            return null;
        }
        var payload = JsonNode.Parse(Convert.FromBase64String(parts[1].Replace('-', '+').Replace('_', '/').PadRight((parts[1].Length + 3) / 4 * 4, '=')));
        return (long)payload["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? Find((string)payload["sub"]) : null;
    }

    private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}

public static class Tunnel
{
    public static async Task ServeAsync(TcpListener listener, Store store, CancellationToken stopping)
    {
        listener.Start();
        while (!stopping.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(stopping);
            }
            catch (Exception)
            {
                return;
            }
            _ = RelayAsync(client, store, stopping);
        }
    }

    private static async Task RelayAsync(TcpClient client, Store store, CancellationToken stopping)
    {
        using (client)
        using (var upstream = new TcpClient())
        {
            try
            {
                var stream = client.GetStream();
                var lines = (await ReadHeaderAsync(stream)).Split("\r\n");
                var request = lines[0].Split(' ');
                var token = lines.FirstOrDefault(x => x.StartsWith("Proxy-Authorization: Bearer ", StringComparison.OrdinalIgnoreCase))?.Substring(28);
                if (request.Length != 3 || request[0] != "CONNECT" || !store.IsTunnelToken(token))
                {
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\nContent-Length: 0\r\n\r\n"), stopping);
                    return;
                }
                var target = new Uri($"tcp://{request[1]}");
                await upstream.ConnectAsync(target.DnsSafeHost, target.Port, stopping);
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"), stopping);
                await Task.WhenAny(stream.CopyToAsync(upstream.GetStream(), stopping), upstream.GetStream().CopyToAsync(stream, stopping));
            }
            catch (Exception)
            {
            }
        }
    }

    private static async Task<string> ReadHeaderAsync(Stream stream)
    {
        var header = new StringBuilder();
        var one = new byte[1];
        while (!header.ToString().EndsWith("\r\n\r\n") && header.Length < 65536 && await stream.ReadAsync(one) > 0)
        {
            header.Append((char)one[0]);
        }
        return header.ToString();
    }
}
