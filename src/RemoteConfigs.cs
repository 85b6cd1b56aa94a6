/*
 * Game configuration: level tables, UI locale strings with built-in English defaults, cue stats,
 * shop, boards and match settings. Init must run after loading so the boards are ordered before
 * GetHighestActive walks them. Boards and prize maps use the same string-to-int shape as the
 * account wallet, with "inv_" keys naming inventory items.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RemoteConfigs
{
    public List<Dictionary<string, int>> levels;
    /// <summary>
    /// Default English strings. "dir" holds the text direction, here left to right.
    /// </summary>
    public Dictionary<string, string> locale = new()
    {
        {"code", "en"},
        {"dir", "ltr"},
        {"support_email", "support@poolclub.example"},
        {"profile", "Profile"},
        {"profile_id", "Unique ID:"},
        {"profile_rename", "Change Name"},
        {"profile_xp", "Level progress:"},
        {"profile_trophy", "Trophies:"},
        {"profile_stats", "Player Stats:"},
        {"profile_winnings", "Total Winnings:"},
        {"profile_rank", "Rank:"},
        {"profile_wons", "Games Won:"},
        {"profile_percent", "Win Percentage:"},
        {"profile_potted", "Ball Potted:"},
        {"rename_intro", "Everyone goes by a nickname in this club, what do you wanna be called?"},
        {"rename_title", "Select new Name"},
        {"rename_prompt", "Insert new Name"},
        {"button_back", "Back"},
        {"button_accept", "Accept"},
        {"button_decline", "No"},
        {"please_wait", "Please Wait ..."},
        {"popup_confirm_message", "Are you sure?"},
        {"popup_update_message", "Attention\nUpdate your game!"},
        {"popup_update_accept", "Update"},
        {"popup_ban_message", "Your account is banned!. Contact Us."},
        {"popup_ban_submit", "Support"},
        {"popup_exit_message", "Exit the game?"},
        {"popup_exit_submit", "Exit"},
        {"popup_unknown_error", "Unknown Error!"},
        {"connect_problem", "Connection Problem!"},
        {"retry_l", "Retry"},
        {"offline_mode", "Offline Mode"},
        {"ok_l", "OK"}
    };

    public Dictionary<string, CueStickPowerData> cues;
    public List<int> stages;
    public ShopData shop;
    public Boards boards;
    public GameMatch match;
    public CueStickConfigs defaultCueStickConfigs;


    public void Init()
    {
        boards.sort();
    }
}

public class ExchangePack
{
    public string id;
    public string category;
    /// <summary>
    /// Resources spent and gained, keyed like wallet entries.
    /// </summary>
    public Dictionary<string, int> costs;
    public Dictionary<string, int> outcomes;
}

public class Result<T>
{
    public int response;
    public T data;
}

public class Boards
{
    public Dictionary<string, Board> items;

    public Boards sort()
    {
        // Rebuilds the map in ascending order of the order field, so later enumeration walks the
        // boards in that sequence.
        items = items.OrderBy(i => i.Value.order).ToDictionary(i => i.Key, i => i.Value);
        return this;
    }

    public Board GetHighestActive(int maxTrophy)
    {
        // Starts from "board_0", which must exist or the indexer throws.
        var active = items["board_0"];
        foreach (var kv in items)
        {
            Debug.Log($"{kv.Value.id} =={kv.Value.unlockAt}");
            // Stops at the first board whose unlockAt exceeds maxTrophy, so unlock thresholds must
            // rise in the sorted order. With thresholds 0, 100 and 300, 150 trophies returns the
            // second board.
            if (kv.Value.unlockAt > maxTrophy) break;
            active = kv.Value;
        }

        return active;
    }
}

[System.Serializable]
public class Card
{
    public string id;
    public int badge;
    public Sprite sprite;
}

public class BoardRecord
{
    public int win;
    public int lose;
    public int step;
}

public class Board : Card
{
    public int unlockAt;
    public int order;
    public BoardRecord record;
    public Dictionary<string, int> cost;

    public Dictionary<string, int> winPrizes;
    public Dictionary<string, int> losePrizes;
    public Dictionary<string, int> goalPrizes;

    /// <summary>
    /// Key of the first goal prize containing "inv_". First throws if no key contains it.
    /// </summary>
    public string goalPrize => goalPrizes.First(kv => kv.Key.IndexOf("inv_") > -1).Key;
}
