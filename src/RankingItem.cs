/*
 * Fills one leaderboard row and opens that player's profile on click. The player's own row takes
 * its name, avatar and level from the local account instead of from the passed values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class RankingItem : MonoBehaviour
{
    [SerializeField] private List<Sprite> backgroundSprites;
    [SerializeField] private List<Sprite> medalSprites;
    [SerializeField] private List<Sprite> scoreSprites;

    [SerializeField] private Image backgroundImage;
    [SerializeField] private Image avatarImage;
    [SerializeField] private Image medalImage;
    [SerializeField] private Image scoreImage;

    [SerializeField] private RTLTMPro.RTLTextMeshPro nameText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro rankText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro rankMedalText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro levelText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro scoreText;

    string id;
    bool itsMe;

    public void Init(int mode, int rank, string id, string name, string score, int level, int avatar, bool itsMe)
    {
        // Background sprite index 1 marks the player's own row, and 0 marks every other row.
        backgroundImage.sprite = backgroundSprites[itsMe ? 1 : 0];

        if (score == null) score = "0";
        this.id = id;
        this.itsMe = itsMe;

        // Ranks below 4 get a medal: rank 1 uses medalSprites[0] and rank 3 uses medalSprites[2].
        // Higher ranks show plain text.
        var isMedal = rank < 4;
        rankText.gameObject.SetActive(!isMedal);
        rankMedalText.gameObject.SetActive(isMedal);
        medalImage.gameObject.SetActive(isMedal);
        if (isMedal)
        {
            rankMedalText.text = rank.N();
            medalImage.sprite = medalSprites[rank - 1];
        }
        else
        {
            rankText.text = rank.N();
        }

        var account = Singleton<NakamaConnection>.Instance.account;
        nameText.text = itsMe ? account.display_name : name;
        SpriteManager.SetAvatarSprite((SpritesName.Avatars)(itsMe ? account.GetAvatar() : avatar), avatarImage);
        scoreText.text = score.N();
        levelText.text = (itsMe ? account.wallet["level"] : level).N();
        // mode picks the score icon, so scoreSprites needs an entry for each mode index passed in.
        scoreImage.sprite = scoreSprites[mode];
    }
    public async void OnCLick()
    {
        await OpenProfile();
    }

    async Task OpenProfile()
    {
        // The own row reuses the cached account, and other rows are fetched by id before the page
        // opens. If no Navigator instance exists, nothing opens.
        var account = itsMe ? Singleton<NakamaConnection>.Instance.account : await Singleton<NakamaConnection>.Instance.GetAccount(id);
        Navigator.instance?.OpenPage(Page.Mode.Profile, new Page.Data() { metadata = account });
    }
}
