// Stand-in for the Nakama game server: the realtime socket (/ws) with a two-player matchmaker and
// relayed matches. Envelopes are Nakama's JSON ones: requests carry "cid", answers repeat it.
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

class Conn
{
    public WebSocket Ws; public Acc User; public string SessionId = Guid.NewGuid().ToString();
    public readonly SemaphoreSlim SendLock = new(1, 1);
    public JsonObject Presence() => new()
    {
        ["user_id"] = User.Id, ["session_id"] = SessionId, ["username"] = User.Username, ["persistence"] = false, ["status"] = ""
    };
}

class Ticket { public string Id; public Conn C; public string Query; public JsonObject Sp, Np; }
class RtMatch { public string Id, Token; public bool Joined; public List<Conn> Members = new(); }

class Realtime
{
    readonly State s;
    readonly List<Ticket> tickets = new();
    readonly Dictionary<string, RtMatch> matches = new();
    public Realtime(State s) { this.s = s; }

    public async Task Handle(HttpContext ctx)
    {
        if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
        var (acc, _) = s.FromToken(ctx.Request.Query["token"]);
        if (acc == null) { ctx.Response.StatusCode = 401; return; }
        var c = new Conn { Ws = await ctx.WebSockets.AcceptWebSocketAsync(), User = acc };
        lock (s.L) acc.Sockets++;
        var outbox = new List<(Conn, JsonObject)>();
        try
        {
            var buf = new byte[64 * 1024];
            var ms = new MemoryStream();
            while (c.Ws.State == WebSocketState.Open)
            {
                var r = await c.Ws.ReceiveAsync(buf, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) break;
                ms.Write(buf, 0, r.Count);
                if (!r.EndOfMessage) continue;
                var env = JsonNode.Parse(Encoding.UTF8.GetString(ms.ToArray())) as JsonObject;
                ms.SetLength(0);
                lock (s.L) outbox = OnEnvelope(c, env);
                foreach (var (to, e) in outbox) await Send(to, e);
            }
        }
        catch (WebSocketException) { }
        finally
        {
            lock (s.L) { acc.Sockets--; outbox = Drop(c); }
            foreach (var (to, e) in outbox) await Send(to, e);
            try { await c.Ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); } catch { }
        }
    }

    static async Task Send(Conn c, JsonObject env)
    {
        var bytes = Encoding.UTF8.GetBytes(State.Js(env));
        await c.SendLock.WaitAsync();
        try { if (c.Ws.State == WebSocketState.Open) await c.Ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (Exception) { }
        finally { c.SendLock.Release(); }
    }

    List<(Conn, JsonObject)> OnEnvelope(Conn c, JsonObject e)
    {
        var o = new List<(Conn, JsonObject)>();
        var cid = (string)e["cid"];
        JsonObject Reply(string key = null, JsonNode body = null)
        {
            var r = new JsonObject { ["cid"] = cid };
            if (key != null) r[key] = body;
            return r;
        }

        if (e["matchmaker_add"] is JsonObject ma)
        {
            var t = new Ticket
            {
                Id = Guid.NewGuid().ToString(), C = c, Query = (string)ma["query"] ?? "*",
                Sp = ma["string_properties"]?.DeepClone() as JsonObject ?? new(), Np = ma["numeric_properties"]?.DeepClone() as JsonObject ?? new()
            };
            o.Add((c, Reply("matchmaker_ticket", new JsonObject { ["ticket"] = t.Id })));
            // This pairs the new ticket at once with the first waiting ticket of another user
            // where each query holds on the other. Nakama instead matches tickets on a periodic
            // pass and honours min_count and max_count, while here every match has exactly two
            // players.
            var other = tickets.FirstOrDefault(x => x.C.User != c.User && Fits(t, x) && Fits(x, t));
            if (other == null) tickets.Add(t);
            else
            {
                tickets.Remove(other);
                var m = new RtMatch { Id = Guid.NewGuid() + ".", Token = Guid.NewGuid().ToString("N") };
                matches[m.Id] = m;
                var users = new JsonArray(User(other), User(t));     // same order for both players
                foreach (var tk in new[] { other, t })
                    o.Add((tk.C, new JsonObject
                    {
                        ["matchmaker_matched"] = new JsonObject
                        {
                            ["ticket"] = tk.Id, ["token"] = m.Token, ["users"] = users.DeepClone(), ["self"] = User(tk)
                        }
                    }));
            }
        }
        else if (e["matchmaker_remove"] is JsonObject mr)
        {
            tickets.RemoveAll(x => x.C == c && x.Id == (string)mr["ticket"]);
            o.Add((c, Reply()));
        }
        else if (e["match_join"] is JsonObject mj)
        {
            var token = (string)mj["token"];
            var m = token != null ? matches.Values.FirstOrDefault(x => x.Token == token) : matches.GetValueOrDefault((string)mj["match_id"] ?? "");
            if (m == null) o.Add((c, Reply("error", new JsonObject { ["code"] = 4, ["message"] = "Match not found" })));
            else
            {
                if (!m.Members.Contains(c))
                {
                    foreach (var x in m.Members) o.Add((x, PresenceEvent(m, "joins", c)));
                    m.Members.Add(c);
                    m.Joined = true;
                }
                o.Add((c, Reply("match", new JsonObject
                {
                    ["match_id"] = m.Id, ["authoritative"] = false, ["label"] = "", ["size"] = m.Members.Count,
                    ["self"] = c.Presence(), ["presences"] = new JsonArray(m.Members.Where(x => x != c).Select(x => (JsonNode)x.Presence()).ToArray())
                })));
            }
        }
        else if (e["match_leave"] is JsonObject ml)
        {
            if (matches.GetValueOrDefault((string)ml["match_id"] ?? "") is { } m) o.AddRange(Leave(m, c));
            o.Add((c, Reply()));
        }
        else if (e["match_data_send"] is JsonObject md)
        {
            if (matches.GetValueOrDefault((string)md["match_id"] ?? "") is { } m && m.Members.Contains(c))
            {
                var only = (md["presences"] as JsonArray)?.Select(p => (string)p?["session_id"]).ToHashSet();
                // Nakama passes on the sender's reliable flag with relayed match data. This stub
                // always sends reliable as true, whatever the sender asked.
                foreach (var x in m.Members.Where(x => x != c && (only == null || only.Count == 0 || only.Contains(x.SessionId))))
                    o.Add((x, new JsonObject
                    {
                        ["match_data"] = new JsonObject
                        {
                            ["match_id"] = m.Id, ["presence"] = c.Presence(), ["op_code"] = md["op_code"]?.ToString() ?? "0",
                            ["data"] = (string)md["data"] ?? "", ["reliable"] = true
                        }
                    }));
            }
        }
        else if (e["ping"] != null) o.Add((c, Reply("pong", new JsonObject())));
        else if (cid != null) o.Add((c, Reply()));                     // status_update and the rest: plain ack
        return o;
    }

    static JsonNode User(Ticket t) => new JsonObject
    {
        ["presence"] = t.C.Presence(), ["string_properties"] = t.Sp.DeepClone(), ["numeric_properties"] = t.Np.DeepClone()
    };

    static JsonObject PresenceEvent(RtMatch m, string kind, Conn c) => new()
    {
        ["match_presence_event"] = new JsonObject { ["match_id"] = m.Id, [kind] = new JsonArray(c.Presence()) }
    };

    List<(Conn, JsonObject)> Leave(RtMatch m, Conn c)
    {
        if (!m.Members.Remove(c)) return new();
        if (m.Members.Count == 0 && m.Joined) matches.Remove(m.Id);
        return m.Members.Select(x => (x, PresenceEvent(m, "leaves", c))).ToList();
    }

    List<(Conn, JsonObject)> Drop(Conn c)
    {
        tickets.RemoveAll(x => x.C == c);
        return matches.Values.ToList().SelectMany(m => Leave(m, c)).ToList();
    }

    // Two tickets fit when each one's query holds on the other's properties and both name the same
    // "board". Query terms: [+|-]properties.NAME:VALUE, VALUE may start with >=, <=, > or <.
    static bool Fits(Ticket a, Ticket b)
    {
        // Unlike Nakama, where only the queries decide, tickets whose "board" string properties
        // differ never match here. Query terms with no colon or no "properties." prefix are
        // skipped rather than parsed.
        if ((string)a.Sp["board"] != (string)b.Sp["board"]) return false;
        foreach (var raw in a.Query.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var term = raw.TrimStart('+');
            bool neg = term.StartsWith('-');
            if (neg) term = term[1..];
            int i = term.IndexOf(':');
            if (i < 0 || !term.StartsWith("properties.")) continue;
            if (Holds(b, term[11..i], term[(i + 1)..].Trim('"')) == neg) return false;
        }
        return true;
    }

    static bool Holds(Ticket b, string f, string v)
    {
        var n = b.Np[f] == null ? (double?)null : (double)b.Np[f];
        foreach (var op in new[] { ">=", "<=", ">", "<" })
            if (v.StartsWith(op))
                return n != null && double.TryParse(v[op.Length..], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    && op switch { ">=" => n >= x, "<=" => n <= x, ">" => n > x, _ => n < x };
        if (n != null && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var y)) return n == y;
        return (string)b.Sp[f] == v;
    }

    public string List(JsonObject p)
    {
        int limit = (int?)p["limit"] ?? 10, min = (int?)p["min_size"] ?? 0, max = (int?)p["max_size"] ?? 100;
        var list = (bool?)p["isAuthoritative"] == true ? new List<RtMatch>()
            : matches.Values.Where(m => m.Members.Count >= min && m.Members.Count <= max).Take(limit).ToList();
        return State.Js(new JsonObject
        {
            ["matches"] = new JsonArray(list.Select(m => (JsonNode)new JsonObject
            {
                ["match_id"] = m.Id, ["authoritative"] = false, ["label"] = "", ["size"] = m.Members.Count
            }).ToArray())
        });
    }
}
