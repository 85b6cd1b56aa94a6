/*
 * Shows the level reached, read from int metadata, with its coin reward from remote config, then
 * plays a sound and logs analytics. Hiding the popup asks the server to apply the level and
 * refreshes the header only when the reply carries no error.
 */
using System.Collections.Generic;
using Nakama.TinyJson;
using UnityEngine;

public class LevelupPopup : Popup
{
    [SerializeField]
    private RTLTMPro.RTLTextMeshPro levelText;

    [SerializeField]
    private RTLTMPro.RTLTextMeshPro rewardValueText;

    public delegate void UpdateMethod(bool force);

    UpdateMethod updateMethod;

    public override void Show(Data data)
    {
        base.Show(data);
        var level = (int)data.metadata;
        levelText.text = level.N();
        // Levels count from 1 and the config list counts from 0, so level 3 reads entry 2.
        var levelReward = Singleton<NakamaConnection>.Instance.remoteConfigs.levels[level - 1];
        rewardValueText.text = levelReward["coin"].N();
        Singleton<Sounds>.Instance.PlaySound(AudioClips.LevelUp);
        Analytics.LevelUp(level, levelReward);
    }

    public override async void Hide()
    {
        base.Hide();
        var result = await Singleton<NakamaConnection>.Instance.RPC("update_level", "");
        if (result.Payload.FromJson<Result<Dictionary<string, int>>>().response != Error.None)
        {
            return;
        }

        Navigator.instance.UpdateHeader();
    }
}
