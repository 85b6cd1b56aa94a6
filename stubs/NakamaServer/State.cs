// Stand-in for the Nakama game server: in-memory state (accounts, sessions, friends, towers,
// leaderboards, storage) plus the data files it reads at start.
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

class ApiError : Exception
{
    public int Status, Code;
    public ApiError(int status, int code, string message) : base(message) { Status = status; Code = code; }
}

class Acc
{
    public string Id, Username, DisplayName, AvatarUrl = "1", Location = "", Timezone = "", CustomId;
    public DateTime Created = DateTime.UtcNow;
    public Dictionary<string, int> Wallet = new();
    public JsonObject Meta = new();
    public int Sockets;                                              // open realtime sockets
    public Dictionary<string, int[]> Boards = new();                 // board id -> win, lose, step
    public Dictionary<string, Fortune> Fortunes = new();
    public HashSet<string> Receipts = new();                         // purchase tokens already granted
    public Dictionary<string, (string Period, int Health, int Step)> Towers = new();   // tower id -> progress
    public int W(string k) => Wallet.TryGetValue(k, out var v) ? v : 0;
    public void Add(string k, int v) => Wallet[k] = W(k) + v;
    public bool Has(JsonObject cost) => cost == null || cost.All(kv => W(kv.Key) >= (int)kv.Value);
}

class Fortune { public int Availables, Usages, Item, Prize; public long UsedAt; public bool Vip; }

class State
{
    public readonly object L = new();
    public readonly JsonObject Config, Server, Storage;
    public readonly JsonArray Towers;
    public readonly bool Ban, ForceBot;
    public readonly int TokenExpiry;
    public readonly string DataDir, StartWallet;
    public readonly Dictionary<string, Acc> Users = new();
    public readonly Dictionary<string, string> ByCustom = new();
    // Edges[a][b] = b's state seen from a, numbered as the game's FriendAccount.State:
    // 0 friend, 1 request received (pending), 2 blocked, 3 request sent.
    public readonly Dictionary<string, Dictionary<string, int>> Edges = new();
    public readonly Dictionary<string, List<JsonNode>> Pushes = new();
    public readonly Random Rng = new();
    /// <summary>
    /// A fresh random key at each start signs both session and refresh tokens here, so no token
    /// outlives the process. Nakama instead signs with the encryption keys set in its
    /// configuration, a separate one for refresh tokens.
    /// </summary>
    readonly byte[] key = RandomNumberGenerator.GetBytes(32);
    readonly Dictionary<string, JsonObject> locales = new();
    public static readonly JsonSerializerOptions JO = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public State(Func<string, string> opt, string contentRoot)
    {
        DataDir = opt("data") ?? new[] { Path.Combine(AppContext.BaseDirectory, "data"), Path.Combine(contentRoot, "data") }
            .First(Directory.Exists);
        Ban = opt("ban") == "true";
        ForceBot = opt("force-bot") == "true";
        TokenExpiry = int.TryParse(opt("token-expiry"), out var e) ? e : 7200;
        StartWallet = opt("start-wallet");
        Config = Load("config.json").AsObject();
        Server = Load("server.json").AsObject();
        Towers = Load("towers.json").AsArray();
        Storage = Load("storage.json").AsObject();
    }

    JsonNode Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, name)));
    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    public static string Time(DateTime t) => t.ToString("yyyy-MM-ddTHH:mm:ssZ");
    public static string Js(JsonNode n) => n?.ToJsonString(JO) ?? "null";

    // Locale by the player's location code (data/locale/<code>.json), English otherwise.
    public JsonObject Locale(string code)
    {
        code = string.IsNullOrEmpty(code) ? "en" : code.ToLowerInvariant();
        if (!File.Exists(Path.Combine(DataDir, "locale", code + ".json"))) code = "en";
        if (!locales.TryGetValue(code, out var l))
            locales[code] = l = Load(Path.Combine("locale", code + ".json")).AsObject();
        return l;
    }

    // ---- sessions: HS256 JWTs carrying uid, usn, vrs, exp, iat ----
    static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    static byte[] UnB64(string s) => Convert.FromBase64String(s.Replace('-', '+').Replace('_', '/').PadRight((s.Length + 3) / 4 * 4, '='));

    public string Jwt(Acc a, JsonNode vars, long life, bool refresh)
    {
        var now = Now();
        var p = new JsonObject { ["tid"] = Guid.NewGuid().ToString(), ["uid"] = a.Id, ["usn"] = a.Username,
            ["vrs"] = vars?.DeepClone() ?? new JsonObject(), ["exp"] = now + life, ["iat"] = now };
        if (refresh) p["rfs"] = true;
        var hp = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(Js(p)));
        return hp + "." + B64(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(hp)));
    }

    public (Acc, JsonNode) FromToken(string token, bool refresh = false)
    {
        var parts = token?.Split('.');
        if (parts?.Length != 3 || B64(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]))) != parts[2])
            return (null, null);
        var p = JsonNode.Parse(UnB64(parts[1]));
        if ((long)p["exp"] < Now() || (p["rfs"] != null) != refresh) return (null, null);
        lock (L) return (Users.GetValueOrDefault((string)p["uid"]), p["vrs"]);
    }

    /// <summary>
    /// Here the refresh token lives one hour longer than the session token; Nakama takes that
    /// lifetime from its own refresh-token expiry setting.
    /// </summary>
    public JsonObject Session(Acc a, JsonNode vars, bool created) => new()
    {
        ["token"] = Jwt(a, vars, TokenExpiry, false),
        ["refresh_token"] = Jwt(a, vars, TokenExpiry + 3600, true),
        ["created"] = created
    };

    // ---- accounts ----
    public (Acc, bool) Login(string customId, string username, JsonObject vars, bool create)
    {
        if (Ban) throw new ApiError(403, 7, "User account banned.");
        if (string.IsNullOrEmpty(customId)) throw new ApiError(400, 3, "Custom ID is required.");
        lock (L)
        {
            var created = false;
            if (!ByCustom.TryGetValue(customId, out var id))
            {
                if (!create) throw new ApiError(404, 5, "User account not found.");
                if (username != null && Users.Values.Any(u => u.Username == username))
                    throw new ApiError(409, 6, "Username is already in use.");
                var a = new Acc
                {
                    Id = Guid.NewGuid().ToString(), CustomId = customId,
                    Username = username ?? NewUsername(),
                    Location = (string)vars?["location"] ?? "", Timezone = (string)vars?["timezone"] ?? "",
                    Wallet = Server["startWallet"].Deserialize<Dictionary<string, int>>(),
                    Meta = Server["startMetadata"].DeepClone().AsObject()
                };
                a.DisplayName = (string)Locale(a.Location)["guest"];
                foreach (var kv in (StartWallet ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')))
                    a.Wallet[kv[0]] = int.Parse(kv[1]);
                Users[a.Id] = a; ByCustom[customId] = id = a.Id; created = true;
            }
            var acc = Users[id];
            if (vars?["location"] != null) acc.Location = (string)vars["location"];
            if (vars?["timezone"] != null) acc.Timezone = (string)vars["timezone"];
            return (acc, created);
        }
    }

    string NewUsername()
    {
        string n;
        do n = new string(Enumerable.Range(0, 10).Select(_ => (char)('a' + Rng.Next(26))).ToArray());
        while (Users.Values.Any(u => u.Username == n));
        return n;
    }

    public static JsonObject WalletNode(Acc a) => new(a.Wallet.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value)));

    // The game's Account shape (Account.cs).
    public static JsonObject GameAccount(Acc a) => new()
    {
        ["user_id"] = a.Id, ["username"] = a.Username, ["display_name"] = a.DisplayName, ["avatar_url"] = a.AvatarUrl,
        ["timezone"] = a.Timezone, ["location"] = a.Location, ["online"] = a.Sockets > 0,
        ["wallet"] = WalletNode(a), ["metadata"] = a.Meta.DeepClone()
    };

    // Nakama's GET /v2/account shape (ApiAccount / ApiUser).
    public JsonObject ApiAccount(Acc a) => new()
    {
        ["user"] = new JsonObject
        {
            ["id"] = a.Id, ["username"] = a.Username, ["display_name"] = a.DisplayName, ["avatar_url"] = a.AvatarUrl,
            ["lang_tag"] = "en", ["location"] = a.Location, ["timezone"] = a.Timezone, ["metadata"] = Js(a.Meta),
            ["online"] = a.Sockets > 0, ["edge_count"] = Edges.GetValueOrDefault(a.Id)?.Count(kv => kv.Value == 0) ?? 0,
            ["create_time"] = Time(a.Created), ["update_time"] = Time(DateTime.UtcNow)
        },
        ["wallet"] = Js(WalletNode(a)),
        ["custom_id"] = a.CustomId
    };

    // ---- friends ----
    public int? Edge(string a, string b) => Edges.TryGetValue(a, out var d) && d.TryGetValue(b, out var s) ? s : null;
    void Set(string a, string b, int s) { if (!Edges.ContainsKey(a)) Edges[a] = new(); Edges[a][b] = s; }
    void Unset(string a, string b) => Edges.GetValueOrDefault(a)?.Remove(b);

    public List<Acc> Resolve(string[] ids, string[] names) =>
        ids.Select(i => Users.GetValueOrDefault(i))
           .Concat(names.Select(n => Users.Values.FirstOrDefault(u => u.Username == n)))
           .Where(u => u != null).Distinct().ToList();

    public void AddFriend(Acc a, Acc b)
    {
        if (a == b || Edge(b.Id, a.Id) == 2) return;                      // self, or blocked by b
        var ab = Edge(a.Id, b.Id);
        if (ab == 1) { Set(a.Id, b.Id, 0); Set(b.Id, a.Id, 0); }          // accept b's request
        else if (ab == null || ab == 2) { Set(a.Id, b.Id, 3); Set(b.Id, a.Id, 1); }
    }

    public void DeleteFriend(Acc a, Acc b)
    {
        Unset(a.Id, b.Id);
        if (Edge(b.Id, a.Id) != 2) Unset(b.Id, a.Id);
    }

    public void BlockFriend(Acc a, Acc b)
    {
        if (a == b) return;
        Set(a.Id, b.Id, 2);
        if (Edge(b.Id, a.Id) != 2) Unset(b.Id, a.Id);
    }

    // ---- leaderboards: every account, ranked by the wallet key server.json names for the id ----
    public JsonObject Leaderboard(string id, string[] owners, int limit)
    {
        var key = (string)Server["leaderboards"]?[id] ?? (string)Server["leaderboards"]?["*"];
        var ranked = Users.Values.OrderByDescending(u => u.W(key)).ThenBy(u => u.Created).ToList();
        // Subscore, num_score and max_num_score are fixed and update_time is the moment of the
        // call, where Nakama returns what was stored with each submitted record.
        JsonNode Rec(Acc u) => new JsonObject
        {
            ["leaderboard_id"] = id, ["owner_id"] = u.Id, ["username"] = u.Username,
            ["score"] = u.W(key).ToString(), ["subscore"] = "0", ["num_score"] = 1, ["max_num_score"] = 1000000,
            ["metadata"] = Js(new JsonObject { ["level"] = u.W("level"), ["avatar"] = int.TryParse(u.AvatarUrl, out var av) ? av : 1 }),
            ["create_time"] = Time(u.Created), ["update_time"] = Time(DateTime.UtcNow),
            ["rank"] = (ranked.IndexOf(u) + 1).ToString()
        };
        return new JsonObject
        {
            ["records"] = new JsonArray(ranked.Take(limit).Select(Rec).ToArray()),
            ["owner_records"] = new JsonArray(owners.Select(o => Users.GetValueOrDefault(o)).Where(u => u != null).Select(Rec).ToArray()),
            ["rank_count"] = ranked.Count.ToString()
        };
    }

    // ---- storage: data/storage.json (collection -> key -> value), listed as owned by the asking user
    // (the client lists with its own user id); "towers" values carry that user's progress ----
    public JsonObject ListStorage(string collection, Acc me, int limit, string cursor)
    {
        var all = (Storage[collection] as JsonObject)?.ToList() ?? new();
        // The cursor here is a plain offset into the collection, while Nakama hands out opaque
        // cursors. With 25 objects and a limit of 10, pages start at 0, "10" and "20", and the
        // third page carries no cursor.
        int skip = int.TryParse(cursor, out var c) ? c : 0;
        var objs = all.Skip(skip).Take(limit).Select(kv =>
        {
            var v = kv.Value.DeepClone().AsObject();
            if (collection == "towers") v = TowerView(v, me);
            var text = Js(v);
            return (JsonNode)new JsonObject
            {
                ["collection"] = collection, ["key"] = kv.Key, ["user_id"] = me.Id, ["value"] = text,
                ["version"] = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant(),
                ["permission_read"] = 2, ["permission_write"] = 0,
                ["create_time"] = Time(DateTime.UtcNow), ["update_time"] = Time(DateTime.UtcNow)
            };
        }).ToArray();
        var r = new JsonObject { ["objects"] = new JsonArray(objs) };
        if (skip + limit < all.Count) r["cursor"] = (skip + limit).ToString();
        return r;
    }

    // ---- towers: a tower runs in periods of "duration" seconds; progress resets each period ----
    // The current tower of a type: towers.json first, then the "towers" storage objects.
    public JsonObject TowerDef(int type) => Towers.Concat((Storage["towers"] as JsonObject)?.Select(kv => kv.Value) ?? [])
        .Select(t => t.AsObject()).FirstOrDefault(t => (int)t["type"] == type);
    public static long PeriodEnd(JsonObject def) { long d = (long)def["duration"]; return (Now() / d + 1) * d; }

    public (string Period, int Health, int Step) Progress(Acc a, JsonObject def)
    {
        var id = (string)def["id"]; var period = PeriodEnd(def).ToString();
        if (!a.Towers.TryGetValue(id, out var p) || p.Period != period) a.Towers[id] = p = (period, (int)def["health"], 0);
        return p;
    }

    public JsonObject TowerView(JsonObject def, Acc a)
    {
        var t = def.DeepClone().AsObject();
        t.Remove("duration");
        var p = Progress(a, def);
        t["health"] = p.Health; t["step"] = p.Step; t["expireAt"] = PeriodEnd(def);
        return t;
    }
}
