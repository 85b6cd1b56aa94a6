/*
 * Holds a player's profile, an integer wallet and a loosely typed metadata map, and reads game
 * values out of them. Named wallet keys give coins, level, XP and wins. Keys containing "cue_" or
 * "inv_" mark owned cues and inventory items, and cues are resolved against remote configs.
 * FriendAccount parses friend lists whose wallet and metadata arrive as embedded JSON strings,
 * which a second pass deserializes.
 */
using System.Collections.Generic;
using System.Linq;

public class AbstractAccount
{
    public string avatar_url;
    public string timezone;
    public string location;
    public string display_name;

    public Dictionary<string, object> metadata;
}

public class Account : AbstractAccount
{
    public bool online;
    public string user_id;
    public string username;

    public Dictionary<string, int> wallet;

    public int GetAvatar()
    {
        // An empty or null avatar_url falls back to 1. Any other value must parse as an integer,
        // so "7" gives 7, or int.Parse throws.
        return !string.IsNullOrEmpty(avatar_url) ? int.Parse(avatar_url) : 1;
    }

    public int GetCoin()
    {
        return wallet["coin"];
    }

    public int GetLevel()
    {
        return wallet["level"];
    }

    public int GetXP()
    {
        return wallet["xp"];
    }

    public int MetaAsInt(string key)
    {
        return System.Convert.ToInt32(metadata[key]);
    }

    public int GetWins()
    {
        return wallet["wins"];
    }

    public string MetaAsString(string key)
    {
        return (string) metadata[key];
    }

    public bool MetaContain(string key)
    {
        return metadata.ContainsKey(key);
    }

    public Dictionary<string, CueStickPowerData> GetCues(RemoteConfigs configs)
    {
        var cues = new Dictionary<string, CueStickPowerData>();
        // Every wallet key containing "cue_" must also exist in configs.cues, or the indexer
        // throws.
        foreach (var kv in wallet.Where(kv => kv.Key.Contains("cue_")))
            cues.Add(kv.Key, configs.cues[kv.Key]);
        return cues;
    }

    public CueStickPowerData GetSelectedCuePowerData(RemoteConfigs configs)
    {
        return configs.cues[metadata["cue"].ToString()];
    }

    public PlayerCueStick GetSelectedPlayerCueStick(RemoteConfigs configs)
    {
        return Utils.ConvertToPlayerCueStick(GetSelectedCuePowerData(Singleton<NakamaConnection>.Instance.remoteConfigs), configs);
    }

    public bool Has(Dictionary<string, int> cost)
    {
        // Each cost entry must be present and at least as large, so coin 50 against a cost of 100
        // gives false. An empty cost returns true.
        return cost.All(c => wallet.ContainsKey(c.Key) && wallet[c.Key] >= c.Value);
    }

    public HashSet<string> Inventory()
    {
        return new HashSet<string>(wallet.Keys.Where(x => x.Contains("inv_")).ToList());
    }
}

public class FriendAccount : Account
{
    public string _metadata;
    public string _wallet;

    public State state;

    public static List<FriendAccount> FromJson(string json)
    {
        var friends = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FriendAccount>>(json);
        foreach (var f in friends)
        {
            f.wallet = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(f._wallet);
            f.metadata = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(f._metadata);
        }

        return friends;
    }

    public enum State
    {
        Normal,
        RequestPending,
        Block,
        RequestSent,
        None
    }
}
