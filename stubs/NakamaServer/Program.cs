// Stand-in for the Nakama game server: options and the HTTP API routes the NakamaClient uses.
// Start: dotnet run --project stubs/NakamaServer -- --urls http://127.0.0.1:7350 [--ban true] [--force-bot true]
//        [--token-expiry SECONDS] [--data DIR] [--start-wallet KEY=N,...]
//        (or env NAKAMA_BAN, NAKAMA_FORCE_BOT, NAKAMA_TOKEN_EXPIRY, NAKAMA_DATA, NAKAMA_START_WALLET)
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
string Opt(string n) => builder.Configuration[n] ?? Environment.GetEnvironmentVariable("NAKAMA_" + n.ToUpperInvariant().Replace('-', '_'));
if (Opt("urls") == null && Environment.GetEnvironmentVariable("ASPNETCORE_URLS") == null)
    builder.WebHost.UseUrls("http://127.0.0.1:7350");
var app = builder.Build();
var st = new State(Opt, builder.Environment.ContentRootPath);
var rt = new Realtime(st);

app.Use(async (c, next) =>
{
    try { await next(c); }
    catch (Exception e) when (!c.Response.HasStarted)
    {
        var (status, code) = e switch { ApiError a => (a.Status, a.Code), JsonException => (400, 3), _ => (500, 13) };
        c.Response.StatusCode = status;
        c.Response.ContentType = "application/json";
        await c.Response.WriteAsync(State.Js(new JsonObject { ["error"] = e.Message, ["code"] = code, ["message"] = e.Message }));
    }
});
app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(15) });

IResult J(JsonNode n) => Results.Text(State.Js(n), "application/json");
async Task<string> Body(HttpContext c) => await new StreamReader(c.Request.Body).ReadToEndAsync();
Acc Me(HttpContext c)
{
    var h = (string)c.Request.Headers.Authorization;
    var (a, _) = st.FromToken(h != null && h.StartsWith("Bearer ") ? h[7..] : null);
    return a ?? throw new ApiError(401, 16, "Auth token invalid");
}
string[] Q(HttpContext c, string k) => c.Request.Query[k].Where(v => !string.IsNullOrEmpty(v)).ToArray();

// Nakama requires HTTP Basic auth with the server key on its authenticate routes. This stub reads
// no Authorization header here, and none on session refresh either.
app.MapPost("/v2/account/authenticate/custom", async (HttpContext c) =>
{
    var body = JsonNode.Parse(await Body(c)) as JsonObject;
    var vars = body?["vars"] as JsonObject;
    var (a, created) = st.Login((string)body?["id"], Q(c, "username").FirstOrDefault(), vars, c.Request.Query["create"] != "false");
    lock (st.L) return J(st.Session(a, vars, created));
});

app.MapPost("/v2/account/session/refresh", async (HttpContext c) =>
{
    var body = JsonNode.Parse(await Body(c));
    var (a, vrs) = st.FromToken((string)body?["token"], refresh: true);
    if (a == null) throw new ApiError(401, 16, "Refresh token invalid or expired.");
    lock (st.L) return J(st.Session(a, body?["vars"] ?? vrs, false));
});

app.MapGet("/v2/account", (HttpContext c) => { var me = Me(c); lock (st.L) return J(st.ApiAccount(me)); });

// POST bodies are a JSON string holding the payload (GET takes ?payload=); the answer is {id, payload}.
app.MapMethods("/v2/rpc/{id}", new[] { "GET", "POST" }, async (HttpContext c, string id) =>
{
    var me = Me(c);
    string payload = Q(c, "payload").FirstOrDefault() ?? "";
    if (HttpMethods.IsPost(c.Request.Method))
    {
        var raw = await Body(c);
        payload = raw.Trim().Length == 0 ? "" : JsonNode.Parse(raw) is JsonValue v && v.TryGetValue<string>(out var str) ? str : raw;
    }
    return J(new JsonObject { ["id"] = id, ["payload"] = Rpcs.Call(st, rt, me, id, payload) });
});

app.MapGet("/v2/storage/{collection}", (HttpContext c, string collection) =>
{
    var me = Me(c);
    int limit = int.TryParse(c.Request.Query["limit"], out var l) ? l : 100;
    lock (st.L) return J(st.ListStorage(collection, me, limit, Q(c, "cursor").FirstOrDefault()));
});

app.MapGet("/v2/leaderboard/{id}", (HttpContext c, string id) =>
{
    Me(c);
    int limit = int.TryParse(c.Request.Query["limit"], out var l) ? l : 10;
    lock (st.L) return J(st.Leaderboard(id, Q(c, "owner_ids"), limit));
});

IResult Friend(HttpContext c, Action<Acc, Acc> op)
{
    var me = Me(c);
    lock (st.L) foreach (var u in st.Resolve(Q(c, "ids"), Q(c, "usernames"))) op(me, u);
    return J(new JsonObject());
}
app.MapPost("/v2/friend", (HttpContext c) => Friend(c, st.AddFriend));
app.MapDelete("/v2/friend", (HttpContext c) => Friend(c, st.DeleteFriend));
app.MapPost("/v2/friend/block", (HttpContext c) => Friend(c, st.BlockFriend));

// Push messages kept by the push_message RPC, handed over (and forgotten) here for a host to deliver.
app.MapGet("/pushes/{userId}", (string userId) =>
{
    lock (st.L)
    {
        var kept = st.Pushes.GetValueOrDefault(userId) ?? new();
        st.Pushes.Remove(userId);
        return J(new JsonArray(kept.ToArray()));
    }
});

app.Map("/ws", (HttpContext c) => rt.Handle(c));

app.Run();
