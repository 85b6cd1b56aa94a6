/*
 * Shows one player's side of the table: name, level and avatar, a turn timer bar tinted by a
 * gradient, and a seven-slot rack of the balls that player still has to pot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoardSide : MonoBehaviour
{
    public Suit suit;

    private PlayerId turn;

    private Player player;

    [SerializeField] private RTLTMPro.RTLTextMeshPro nameText;

    [SerializeField] private RTLTMPro.RTLTextMeshPro levelText;

    [SerializeField] private List<Sprite> balls;

    [SerializeField] public List<Sprite> emojies;

    [SerializeField] private Image avatarImage;

    [SerializeField] private List<Image> slots;

    [SerializeField] private Image timeSlider;

    [SerializeField] private ProfilePanel profilePanel;

    [SerializeField] private Gradient lifeTimeColor;

    public void Init(PlayerId turn, Player player)
    {
        this.turn = turn;
        this.player = player;
        // Suit starts as None, so Fill leaves the rack untouched until SetSuit assigns one.
        suit = Suit.None;
        nameText.text = GameData.playMode == PlayMode.Offline ?
            $"player_{(int) player.self}".L() : player.account.display_name;
        levelText.text = player.account.wallet["level"].N();
        SpriteManager.SetAvatarSprite((SpritesName.Avatars) player.account.GetAvatar(), avatarImage);
    }

    public void SetSuit(Suit suit) { this.suit = suit; }

    public void SetTurn(PlayerId turn)
    {
        // The bar is shown only on this side's turn, and it always restarts full.
        timeSlider.gameObject.SetActive(this.turn == turn);
        timeSlider.fillAmount = 1;
        TimerWarning(1);
    }

    public void Fill(HashSet<Ball> pocketteds)
    {
        if (suit == Suit.None) return;
        var index = 0;
        // The rack covers seven consecutive Ball values, from S1 for solids or from R9 otherwise,
        // and the sprites are indexed by those values. Example: solids with three pocketed fill
        // slots 0 to 3, and slots 4 to 6 get the cue sprite.
        var ball = suit == Suit.Solid ? (int) Ball.S1 : (int) Ball.R9;
        var limit = ball + 7;
        for (int i = ball; i < limit; i++, ball++)
        {
            if (pocketteds.Contains((Ball)ball)) continue;
            slots[index++].sprite = balls[ball];
        }

        // Once all seven are down, the first slot shows the 8 ball unless it has been pocketed
        // too.
        if (index == 0 && !pocketteds.Contains(Ball.N8))
            slots[index++].sprite = balls[(int) Ball.N8];

        while (index < 7)
            slots[index++].sprite = balls[(int) Ball.Cue];
    }

    public void UpdateTime(float value)
    {
        timeSlider.fillAmount = value; 
        TimerWarning(value);
    }

    private void TimerWarning(float time)
    {
        timeSlider.color = lifeTimeColor.Evaluate(time);
    }

    public void OpenProfile()
    {
        profilePanel.Open(new Page.Data() {
            metadata = player.account
        });
    }
}
