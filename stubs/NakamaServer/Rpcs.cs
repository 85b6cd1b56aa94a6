// Stand-in for the Nakama game server: the game's RPCs, answered from the in-memory state and the
// data files in the shapes their callers in src/ parse.
using System.Text.Json.Nodes;

static class Rpcs
{
    static JsonObject RN(int response, JsonNode data = null)
    {
        var o = new JsonObject { ["response"] = response };
        if (data != null) o["data"] = data;
        return o;
    }

    static string R(int response, JsonNode data = null) => State.Js(RN(response, data));

    static JsonObject P(string payload) =>
        string.IsNullOrWhiteSpace(payload) ? new JsonObject() : JsonNode.Parse(payload) as JsonObject ?? new JsonObject();

    static JsonObject Obj(JsonNode n) => n?.DeepClone() as JsonObject ?? new JsonObject();

    public static string Call(State s, Realtime rt, Acc me, string id, string payload)
    {
        lock (s.L) return id switch
        {
            "get_config_data" => ConfigData(s, payload),
            "tower_get_current" => TowerCurrent(s, me, P(payload)),
            "account_get" => AccountGet(s, payload),
            "account_update" => AccountUpdate(me, P(payload)),
            "account_search" => AccountSearch(s, P(payload)),
            "account_exchange" => Exchange(s, me, P(payload)),
            "account_friends" => Friends(s, me),
            "match_get_bot" => Bot(s, me, P(payload)),
            "match_end" => MatchEnd(s, me, P(payload)),
            "match_list" => rt.List(P(payload)),
            "board_records_get" => State.Js(new JsonObject(me.Boards.Select(kv => KeyValuePair.Create(kv.Key,
                (JsonNode)new JsonObject { ["win"] = kv.Value[0], ["lose"] = kv.Value[1], ["step"] = kv.Value[2] })))),
            "message_get" => Messages(s, me),
            "fortune_get" => FortuneGet(s, me, P(payload)),
            "fortune_perform" => FortunePerform(s, me, P(payload)),
            "update_level" => UpdateLevel(s, me),
            "push_message" => Push(s, me, P(payload)),
            "is_force_bot" => s.ForceBot ? "true" : "false",
            "purchase_verify" => Verify(s, me, P(payload)),
            _ => throw new ApiError(404, 5, "RPC function not found")
        };
    }

    static string ConfigData(State s, string location)
    {
        var c = Obj(s.Config);
        c["locale"] = s.Locale(location).DeepClone();
        return State.Js(c);
    }

    static string TowerCurrent(State s, Acc me, JsonObject p)
    {
        var def = s.TowerDef((int?)p["type"] ?? 0);
        return def == null ? R(-5) : R(0, s.TowerView(def, me));
    }

    static string AccountGet(State s, string userId)
    {
        var a = s.Users.GetValueOrDefault(userId?.Trim('"') ?? "") ?? throw new ApiError(404, 5, "User not found.");
        return State.Js(State.GameAccount(a));
    }

    static string AccountUpdate(Acc me, JsonObject p)
    {
        if (p["display_name"] is JsonValue dn) me.DisplayName = (string)dn;
        if (p["avatar_url"] is JsonValue av) me.AvatarUrl = (string)av;
        if (p["timezone"] is JsonValue tz) me.Timezone = (string)tz;
        if (p["location"] is JsonValue lo) me.Location = (string)lo;
        if (p["metadata"] is JsonObject md)
            foreach (var kv in md) me.Meta[kv.Key] = kv.Value?.DeepClone();
        return "true";
    }

    static string AccountSearch(State s, JsonObject p)
    {
        var q = ((string)p["p"] ?? "").Trim();
        if (q.Length == 0) return R(-1, new JsonArray());
        var found = s.Users.Values.Where(u => string.Equals(u.Username, q, StringComparison.OrdinalIgnoreCase)
                                              || (u.DisplayName ?? "").Contains(q, StringComparison.OrdinalIgnoreCase))
            .Take(20).Select(u => (JsonNode)State.GameAccount(u)).ToArray();
        return R(0, new JsonArray(found));
    }

    // A shop item by id (its costs and outcomes), or the caller's own costs/outcomes when id is empty.
    static string Exchange(State s, Acc me, JsonObject p)
    {
        var id = (string)p["id"] ?? "";
        JsonObject costs, outcomes; string category = (string)p["category"];
        if (id != "")
        {
            if (s.Config["shop"]["items"][id] is not JsonObject item) return R(-1);
            costs = Obj(item["costs"]); outcomes = Obj(item["outcomes"]); category = (string)item["category"];
        }
        else { costs = Obj(p["costs"]); outcomes = Obj(p["outcomes"]); }
        if (!me.Has(costs)) return R(-3);
        foreach (var kv in costs) me.Add(kv.Key, -(int)kv.Value);
        foreach (var kv in outcomes) me.Add(kv.Key, (int)kv.Value);
        return R(0, new JsonObject { ["id"] = id, ["category"] = category, ["costs"] = costs, ["outcomes"] = outcomes });
    }

    // The store's receipt is taken as it comes (no store to ask here); 200 with the item's outcomes,
    // times its outcomesCoef, credited.
    static string Verify(State s, Acc me, JsonObject p)
    {
        if (string.IsNullOrEmpty((string)p["receipt"]) || s.Config["shop"]["items"][(string)p["sku"] ?? ""] is not JsonObject item) return R(-1);
        var outcomes = Obj(item["outcomes"]);
        foreach (var kv in outcomes.ToList())
        {
            var credit = (int)Math.Round((int)kv.Value * ((double?)item["outcomesCoef"] ?? 1));
            me.Add(kv.Key, credit);
            outcomes[kv.Key] = credit;
        }
        return R(200, outcomes);
    }

    // Read with Newtonsoft by FriendAccount.FromJson: wallet and metadata as JSON text.
    static string Friends(State s, Acc me)
    {
        var list = (s.Edges.GetValueOrDefault(me.Id) ?? new()).Select(kv =>
        {
            var u = s.Users[kv.Key];
            var o = State.GameAccount(u);
            o.Remove("wallet"); o.Remove("metadata");
            o["_wallet"] = State.Js(State.WalletNode(u));
            o["_metadata"] = State.Js(u.Meta);
            o["state"] = kv.Value;
            return (JsonNode)o;
        }).ToArray();
        return State.Js(new JsonArray(list));
    }

    static JsonObject Board(State s, string id) => s.Config["boards"]["items"][id ?? ""] as JsonObject;

    static string Bot(State s, Acc me, JsonObject p)
    {
        var board = Board(s, (string)p["board"]);
        if (board == null) return R(-1);
        if (!me.Has(board["cost"] as JsonObject)) return R(-3);
        var cfg = s.Server["bot"];
        int order = (int)board["order"];
        JsonNode Pick(string k) { var a = cfg[k].AsArray(); return a[Math.Min(order, a.Count - 1)].DeepClone(); }
        var names = cfg["names"].AsArray();
        var cue = (string)Pick("cues");
        var wallet = new JsonObject();
        foreach (var k in new[] { "coin", "level", "xp", "maxTrophy", "wins", "matchs", "totalCoin", "pottes" }) wallet[k] = me.W(k);
        wallet["trophy"] = Math.Max(0, me.W("trophy") + s.Rng.Next(-20, 21));
        wallet[cue] = 1;
        var account = new JsonObject
        {
            ["user_id"] = Guid.NewGuid().ToString(), ["username"] = "bot" + s.Rng.Next(100000, 999999),
            ["display_name"] = (string)names[s.Rng.Next(names.Count)], ["avatar_url"] = s.Rng.Next(16).ToString(),
            ["timezone"] = me.Timezone, ["location"] = me.Location, ["online"] = true,
            ["wallet"] = wallet, ["metadata"] = new JsonObject { ["cue"] = cue }
        };
        return R(0, new JsonObject
        {
            ["account"] = account, ["precision"] = Pick("precision"), ["mistakePercent"] = Pick("mistakePercent"),
            ["mistakeMinRageNormalized"] = cfg["mistakeMinRageNormalized"].DeepClone(),
            ["mistakeMaxRageNormalized"] = cfg["mistakeMaxRageNormalized"].DeepClone()
        });
    }

    // Takes the board's cost, pays its win or lose prizes (and the goal prize once its step count is
    // reached), updates the stats, then moves the current tower (towerType) on a step or a life.
    static string MatchEnd(State s, Acc me, JsonObject p)
    {
        var board = Board(s, (string)p["selectedBoard"]);
        bool win = (bool?)p["isWinner"] ?? false;
        var result = new JsonObject();
        JsonNode boardResult;
        if (board == null) boardResult = RN(-1, new JsonObject());
        else
        {
            foreach (var kv in (JsonObject)board["cost"]) me.Wallet[kv.Key] = Math.Max(0, me.W(kv.Key) - (int)kv.Value);
            var prizes = Obj(board[win ? "winPrizes" : "losePrizes"]);
            foreach (var kv in prizes) me.Add(kv.Key, (int)kv.Value);
            me.Wallet["trophy"] = Math.Max(0, me.W("trophy"));
            me.Wallet["maxTrophy"] = Math.Max(me.W("maxTrophy"), me.W("trophy"));
            me.Add("matchs", 1);
            if (win) { me.Add("wins", 1); me.Add("totalCoin", Math.Max(0, (int?)prizes["coin"] ?? 0)); }
            me.Add("pottes", (int?)p["pottes"] ?? 0);
            var id = (string)board["id"];
            if (!me.Boards.TryGetValue(id, out var rec)) me.Boards[id] = rec = new int[3];
            rec[win ? 0 : 1]++;
            rec[2] = Math.Max(0, rec[2] + ((int?)prizes["trophy"] ?? 0));
            var goal = (JsonObject)board["goalPrizes"];
            if (rec[2] >= (int)goal["length"] && goal.Where(kv => kv.Key.StartsWith("inv_")).Any(kv => me.W(kv.Key) == 0))
                foreach (var kv in goal.Where(kv => kv.Key != "length"))
                {
                    me.Add(kv.Key, (int)kv.Value);
                    prizes[kv.Key] = (int)kv.Value;
                }
            boardResult = RN(0, prizes);
        }
        result["board"] = boardResult;

        var def = s.TowerDef((int?)p["towerType"] ?? 0);
        JsonNode tower;
        if (def == null || me.W("maxTrophy") < (int)def["unlockAt"]) tower = RN(-5);
        else
        {
            var (period, health, step) = s.Progress(me, def);
            var steps = def["steps"].AsArray();
            int code = health <= 0 || step >= steps.Count ? -5 : win ? 0 : -7;
            if (code == 0) me.Add("coin", (int?)steps[step++]?["coin"] ?? 0);
            if (code == -7) health--;
            me.Towers[(string)def["id"]] = (period, health, step);
            tower = RN(code, s.TowerView(def, me));
        }
        result["tower"] = tower;
        return State.Js(result);
    }

    static string Messages(State s, Acc me)
    {
        var text = (string)s.Locale(me.Location)["message_friend_request"] ?? "{0}";
        var list = (s.Edges.GetValueOrDefault(me.Id) ?? new()).Where(kv => kv.Value == 1).Select(kv =>
        {
            var u = s.Users[kv.Key];
            return (JsonNode)new JsonObject
            {
                ["type"] = 0, ["text"] = string.Format(text, u.DisplayName), ["data"] = u.Id,
                ["sender"] = u.DisplayName, ["sender_id"] = u.Id, ["receiver_id"] = me.Id
            };
        }).ToArray();
        return State.Js(new JsonArray(list));
    }

    // ---- fortunes (wheel, luckyShot): server.json "fortunes" ----
    static JsonObject FortuneCfg(State s, string type) =>
        s.Server["fortunes"][type ?? ""] as JsonObject ?? throw new ApiError(400, 3, "Unknown fortune type.");

    static void PickItem(State s, Fortune f, string type, JsonObject cfg) =>
        f.Item = type == "luckyShot" ? s.Rng.Next(cfg["items"].AsArray().Count) : s.Rng.Next(cfg["prizes"].AsArray().Count) + 1;

    static Fortune FortuneState(State s, Acc me, string type, JsonObject cfg)
    {
        if (!me.Fortunes.TryGetValue(type, out var f))
        {
            me.Fortunes[type] = f = new Fortune { Availables = (int)cfg["availables"] };
            PickItem(s, f, type, cfg);
        }
        if (f.Availables <= 0 && State.Now() >= f.UsedAt + (int)cfg["duration"])
        {
            f.Availables = (int)cfg["availables"];
            f.Vip = false;
        }
        return f;
    }

    static JsonObject FortuneView(string type, Fortune f, JsonObject cfg) => new()
    {
        ["type"] = type, ["index"] = f.Usages, ["usages"] = f.Usages, ["availables"] = f.Availables,
        ["duration"] = (int)cfg["duration"], ["usedAt"] = f.UsedAt, ["isVIP"] = f.Vip, ["vipCoef"] = cfg["vipCoef"].DeepClone(),
        ["prize"] = f.Prize, ["prizes"] = cfg["prizes"].DeepClone(),
        ["item"] = type == "luckyShot" ? cfg["items"][f.Item].DeepClone() : f.Item
    };

    // A purchase token in vipCost grants the golden plays of the fortune's shop item, once per token.
    static string FortuneGet(State s, Acc me, JsonObject p)
    {
        var type = (string)p["type"];
        var cfg = FortuneCfg(s, type);
        var f = FortuneState(s, me, type, cfg);
        var token = (string)p["vipCost"]?["token"];
        if (!string.IsNullOrEmpty(token) && me.Receipts.Add(token))
        {
            f.Availables += (int?)s.Config["shop"]["items"][(string)cfg["sku"]]?["outcomes"]?[type] ?? 1;
            f.Vip = true;
        }
        return State.Js(FortuneView(type, f, cfg));
    }

    // wheel: pays the chosen item; luckyShot: pays prize (1..n, -1 a miss, 0 only reads the state).
    static string FortunePerform(State s, Acc me, JsonObject p)
    {
        var type = (string)p["type"];
        var cfg = FortuneCfg(s, type);
        var f = FortuneState(s, me, type, cfg);
        int prize = (int?)p["prize"] ?? 0;
        if (type == "luckyShot" && prize == 0) return R(0, FortuneView(type, f, cfg));
        if (f.Availables <= 0) return R(-1, FortuneView(type, f, cfg));
        int index = type == "wheel" ? f.Item : prize;
        var prizes = cfg["prizes"].AsArray();
        if (index >= 1 && index <= prizes.Count)
            foreach (var kv in prizes[index - 1].AsObject())
                me.Add(kv.Key, (int)((int)kv.Value * (f.Vip ? (double)cfg["vipCoef"] : 1)));
        f.Prize = index; f.Usages++;
        if (--f.Availables == 0) { f.UsedAt = State.Now(); f.Vip = false; }
        PickItem(s, f, type, cfg);
        return R(0, FortuneView(type, f, cfg));
    }

    // Levels come from config "levels": entry i is level i+1, reached at its "xp", paying its "coin".
    static string UpdateLevel(State s, Acc me)
    {
        var levels = s.Config["levels"].AsArray();
        int reached = Math.Max(1, levels.Count(l => me.W("xp") >= (int)l["xp"]));
        if (reached <= me.W("level")) return R(-1, new JsonObject());
        int paid = 0;
        for (int l = me.W("level") + 1; l <= reached; l++) paid += (int?)levels[l - 1]["coin"] ?? 0;
        me.Add("coin", paid);
        me.Wallet["level"] = reached;
        return R(0, new JsonObject { ["level"] = reached, ["coin"] = paid });
    }

    // Kept for the receiver; a host reads (and empties) them with GET /pushes/{userId}.
    static string Push(State s, Acc me, JsonObject p)
    {
        var to = (string)p["to"];
        if (to == null || !s.Users.ContainsKey(to)) return R(-1);
        p["sender_id"] = me.Id;
        if (!s.Pushes.ContainsKey(to)) s.Pushes[to] = new();
        s.Pushes[to].Add(p);
        return R(0);
    }
}
