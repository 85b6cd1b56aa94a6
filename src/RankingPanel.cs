/*
 * Lists leaderboard rows per tab. Each tab's GameObject name is used as the ranking type, its
 * lowercase form as the server key, and as the suffix of its label key. Show clears the rows,
 * disables the chosen tab, awaits up to 50 records and builds one row per record.
 */
using System.Collections.Generic;
using Nakama.TinyJson;
using UnityEngine;
using UnityEngine.UI;

public class RankingPanel : Page
{
    [SerializeField] Button[] tabs;
    [SerializeField] RankingItem itemTemplate;
    [SerializeField] Transform emptyTemplate;
    [SerializeField] RectTransform container;

    public override void Open(Data data)
    {
        base.Open(data);

        foreach(var tab in tabs)
            tab.transform.GetComponentInChildren<RTLTMPro.RTLTextMeshPro>().text = ("ranking_tab_" + tab.name.ToLower()).L();
        Show("Main");
    }

    public void Show(GameObject go)
    {
        Show(go.name);
    }
    async void Show(string type)
    {
        DestroyRows(container);

        foreach(var tab in tabs)
            tab.interactable = tab.name != type;

        var records = await Singleton<NakamaConnection>.Instance.GetRanks(type.ToLower(), 50);
        // After the await, an interactable chosen tab means another tab was picked in the
        // meantime, so these stale records are dropped.
        if (System.Array.Exists(tabs, tab => tab.name == type && tab.interactable))
            return;
        for (var index = 0; index < records.Count; index++)
        {
            var item = records[index];
            // Null entries become empty placeholder rows. Entries with a null username add
            // nothing.
            if (item == null)
                Instantiate(emptyTemplate, container);
            else if (item.Username != null)
            {
                // Metadata must be JSON holding integer "level" and "avatar" keys.
                var matadata = item.Metadata.FromJson<Dictionary<string, int>>();
                var script = Instantiate(itemTemplate, container);
                script.Init(type == "Main" ? 0 : 1, int.Parse(item.Rank), item.OwnerId, item.Username, item.Score, matadata["level"], matadata["avatar"], item.OwnerId == Singleton<NakamaConnection>.Instance.account.user_id);
            }
        }
    }
    

}
