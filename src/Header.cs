using System.Linq;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class Header : MonoBehaviour
{
    #region Components

    [SerializeField] RTLTextMeshPro nameText;
    [SerializeField] RTLTextMeshPro levelText;
    [SerializeField] RTLTextMeshPro xpText;
    [SerializeField] Slider xpSlider;
    [SerializeField] Image avatarImage;
    [SerializeField] Indicator coinIndicator;

    #endregion

    /// <summary>
    /// Level progress from the total xp. Each entry of the remote levels is one level: "xp" is the
    /// total xp at which it begins (the first is 0) and "coin" its reward.
    /// </summary>
    /// <returns>(xp within the level, xp the level spans, level)</returns>
    public static (int, int, int) GetLevelPreperties(int xp)
    {
        var levels = NakamaConnection.Instance.remoteConfigs.levels;
        var level = 1;
        while (level < levels.Count && xp >= levels[level]["xp"])
            level++;

        var start = levels[level - 1]["xp"];
        var end = level < levels.Count ? levels[level]["xp"] : xp;
        return (xp - start, end - start, level);
    }

    /// <summary>
    /// The remote stages hold the level at which each stage begins.
    /// </summary>
    public static int GetStage(int level)
    {
        return NakamaConnection.Instance.remoteConfigs.stages.Count(start => level >= start);
    }

    public async void RefereshElements()
    {
        var account = GameData.playMode == PlayMode.Offline
            ? NakamaConnection.Instance.account
            : await NakamaConnection.Instance.GetAccount() ?? NakamaConnection.Instance.account;
        if (account == null) return;

        var (xp, maxXP, level) = GetLevelPreperties(account.GetXP());

        nameText.text = account.display_name;
        levelText.text = level.N();
        xpSlider.maxValue = maxXP;
        xpSlider.value = xp;
        xpText.text = string.Format("{0} / {1}", xp, maxXP).N();
        coinIndicator.value = account.GetCoin();
        SpriteManager.SetAvatarSprite((SpritesName.Avatars)account.GetAvatar(), avatarImage);

        // The wallet level is the last one claimed; a level reached beyond it is claimed through the
        // level-up popup, which refreshes the header again.
        if (GameData.playMode != PlayMode.Offline && account.GetLevel() < level)
        {
            PopUpManager.Instance.PopUp(new Popup.Data
            {
                mode = Popup.Mode.LevelupPopup,
                metadata = level
            });
        }
    }

    public void OpenPage(int mode)
    {
        var pageMode = (Page.Mode)mode;
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.HeaderPanel, pageMode.ToString());
        Navigator.instance?.OpenPage(pageMode);
    }
}
