/*
 * Shows a player's profile. Open takes the account from the page data's metadata and falls back to
 * the signed-in account. The editing controls are enabled only when that account is the signed-in
 * one. It then derives level and XP progress from the wallet, fills the stat texts and win rate,
 * and shows the selected cue. Every board prize image is dimmed except those listed in the account
 * inventory. The edit actions open a name or avatar popup and close this panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfilePanel : Page
{
    #region Components

    [SerializeField] Image avatarImage;
    [SerializeField] RTLTMPro.RTLTextMeshPro nameText;
    [SerializeField] Text usernameText;
    [SerializeField] RTLTMPro.RTLTextMeshPro totalCoinsText;
    [SerializeField] RTLTMPro.RTLTextMeshPro xpText;
    [SerializeField] RTLTMPro.RTLTextMeshPro trophyText;
    [SerializeField] RTLTMPro.RTLTextMeshPro levelText;
    [SerializeField] RTLTMPro.RTLTextMeshPro stageText;
    [SerializeField] RTLTMPro.RTLTextMeshPro matchsText;
    [SerializeField] RTLTMPro.RTLTextMeshPro matchsPercentText;
    [SerializeField] RTLTMPro.RTLTextMeshPro winTowersText;
    [SerializeField] RTLTMPro.RTLTextMeshPro pottesText;
    [SerializeField] Slider xpSlider;
    [SerializeField] Button avatarButton;
    [SerializeField] GameObject avatarChangeButton, nameChangeButton;
    [SerializeField] ShopCueTemplate selectedCueStick;
    [SerializeField] CueStickPanel cueStickPanel;
    [SerializeField] Transform selectCueStickButton;
    [SerializeField] Transform prizeContainer;
    private Dictionary<string, Image> boardPrizes = new();


    #endregion

    public override void Open(Data data)
    {
        base.Open(data);

        // Prize images are cached on the first open, keyed by each child's GameObject name, and
        // later opens reuse the dictionary. Duplicate child names would make Add throw.
        if(boardPrizes.Count == 0)
            for(var i = 0; i < prizeContainer.childCount; i += 1)
            {
                var item = prizeContainer.GetChild(i);
                boardPrizes.Add(item.name, item.GetComponent<Image>());
            }

        
        // Any non-null metadata is cast to Account, so a caller showing another player must pass
        // an Account there.
        var account = data == null || data.metadata == null ? Singleton<NakamaConnection>.Instance.account : (Account)data.metadata;
        var isMine = account.user_id == Singleton<NakamaConnection>.Instance.account.user_id;

        if (avatarButton != null)
            avatarButton.interactable = isMine;

        if (avatarChangeButton != null)
            avatarChangeButton.SetActive(isMine);

        if (nameChangeButton != null)
            nameChangeButton.SetActive(isMine);

        if(selectCueStickButton != null)
        {
            selectCueStickButton.gameObject.SetActive(isMine);
            ((Button)selectCueStickButton.parent.GetComponent(typeof(Button))).enabled = isMine;
        }

        // The tuple is read as XP within the level, the XP the level needs, and the level. These
        // drive the slider, the XP text and the stage key.
        var resultLevel = Header.GetLevelPreperties(account.wallet["xp"]);
        var xp = resultLevel.Item1; var maxXP = resultLevel.Item2; var level = resultLevel.Item3;

        SpriteManager.SetAvatarSprite((SpritesName.Avatars)account.GetAvatar(), avatarImage);
        nameText.text = account.display_name;
        usernameText.text = account.username;
        totalCoinsText.text = account.wallet["totalCoin"].N();
        levelText.text = level.N();
        xpSlider.maxValue = maxXP;
        xpSlider.value = xp;
        xpText.text = string.Format("{0} / {1}", xp, maxXP).N();
        trophyText.text = account.wallet["trophy"].N();
        stageText.text = string.Format("stage_{0}", Header.GetStage(level)).L();
        matchsText.text = string.Format("{0} / {1}", account.GetWins(), account.wallet["matchs"]).N();
        // With no wins this shows 0 and skips the division. Otherwise wins are divided as floats
        // by matches, so 7 wins of 20 matches gives 35 %.
        matchsPercentText.text = account.GetWins() < 1 ? "0".N() : Mathf.Round((float)account.GetWins() / account.wallet["matchs"] * 100).N() + " %";
        pottesText.text = account.wallet["pottes"].N();

        UpdateSelectedCueStick(account.GetSelectedCuePowerData(Singleton<NakamaConnection>.Instance.remoteConfigs));

        var inventory = account.Inventory();
        
        // Every prize is first dimmed to 20% alpha, so only owned ones end fully opaque. Each
        // inventory entry must match a prize child's name, or the lookup throws.
        foreach(var prizeItem in boardPrizes)
            prizeItem.Value.color = new Color(1, 1, 1, .2f);

        foreach(var itemInventory in inventory)
            boardPrizes[itemInventory].color = new Color(1, 1, 1, 1f);

        gameObject.SetActive(true);
    }

    private void UpdateSelectedCueStick(CueStickPowerData cueStickPowerData)
    {
        if (selectedCueStick != null)
        {
            // The sprite value is the cue id minus one, so cue id 1 maps to enum value 0.
            selectedCueStick.Init(
                0,
                new ShopCueTemplate.CueItem(null, cueStickPowerData, (SpritesName.Cues)(cueStickPowerData.id - 1)),
                ShopCueTemplate.State.InGameSelected, null
            );
        }
    }

    public void CopyToClipboard()
    {
        // Unity's TextEditor copies its selected text to the system clipboard, which is why the
        // whole username is selected first.
        TextEditor textEditor = new TextEditor();// Instantiate the TextEditor
        textEditor.text = usernameText.text;
            textEditor.SelectAll();
        textEditor.Copy();
    }
    public void UpdateName()
    {
        // Opens the rename popup and closes this panel right away; nothing here waits for the
        // popup's result.
        Singleton<PopUpManager>.Instance.PopUp(new Popup.Data{ mode = Popup.Mode.SelectNamePopup });
        Close();
    }
    public void UpdateAvatar()
    {
        Singleton<PopUpManager>.Instance.PopUp(new Popup.Data{ mode = Popup.Mode.SelectAvatarPopup });
        Close();
    }
    public void ShowCuePage(){
        cueStickPanel.Open(null);
    }
}
