/*
 * state goes from Waiting to Beginning in Begin and to Idle beginDuration seconds later; End sets
 * Ending and loads the Menu scene after endDuration. Begin goes straight to Idle when the panel is
 * inactive or the loading overlay is up. Begin and End both fill the player rows through
 * ShowPlayers, in the order of the players array.
 */
using System.Collections.Generic;
using RTLTMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The panel over the table before and after a match: it waits for the opponent, shows both players
/// face to face before the break, and shows the result before going back to the menu. Local games
/// only cover the table with the loading overlay.
/// </summary>
public class MatchPanel : MonoBehaviour
{
    public enum State { Waiting, Beginning, Idle, Ending }

    #region Components

    [SerializeField] GameObject loadingOverlay;
    [SerializeField] GameObject searchingObject;
    [SerializeField] GameObject versusGroup;
    [SerializeField] RTLTextMeshPro[] nameTexts;
    [SerializeField] RTLTextMeshPro[] levelTexts;
    [SerializeField] Image[] avatarImages;
    [SerializeField] RTLTextMeshPro prizeText;
    [SerializeField] GameObject resultGroup;
    [SerializeField] RTLTextMeshPro resultText;
    [SerializeField] RTLTextMeshPro coinPrizeText;
    [SerializeField] RTLTextMeshPro trophyPrizeText;

    [SerializeField] float beginDuration = 3f;
    [SerializeField] float endDuration = 4f;

    #endregion

    /// <summary>
    /// Waiting holds while searchingObject shows and no players have been presented.
    /// </summary>
    public State state = State.Waiting;

    public void ShowOverlayLoading()
    {
        // The searching indicator is hidden so that only the overlay covers the table.
        searchingObject.SetActive(false);
        loadingOverlay.SetActive(true);
    }

    public void Begin(Player[] players)
    {
        // With the panel inactive or covered by the loading overlay there is nothing to present,
        // so no players, prize or sound are shown.
        if (!gameObject.activeInHierarchy || loadingOverlay.activeSelf)
        {
            state = State.Idle;
            return;
        }

        state = State.Beginning;
        searchingObject.SetActive(false);
        ShowPlayers(players);
        prizeText.text = GameData.selectedBoard.winPrizes["coin"].N();
        Singleton<Sounds>.Instance.PlaySound(AudioClips.Swoosh);
        // state stays Beginning for beginDuration seconds, 3 by default, before Began sets Idle.
        Invoke(nameof(Began), beginDuration);
    }

    void Began()
    {
        state = State.Idle;
    }

    public void Hide()
    {
        loadingOverlay.SetActive(false);
        versusGroup.SetActive(false);
        gameObject.SetActive(false);
    }

    public void End(Player[] players, bool isWinner)
    {
        state = State.Ending;
        // Reactivated here because Hide may have deactivated the panel during play.
        gameObject.SetActive(true);
        ShowPlayers(players);

        // Prizes come from the server's end-of-match result; when the result or its board data is
        // missing, the empty dictionary makes both prizes show 0.
        var prizes = GameData.endMatchResult?.board?.data ?? new Dictionary<string, int>();
        resultText.text = (isWinner ? "match_win" : "match_lose").L();
        coinPrizeText.text = (prizes.TryGetValue("coin", out var coin) ? coin : 0).N();
        trophyPrizeText.text = (prizes.TryGetValue("trophy", out var trophy) ? trophy : 0).N();
        resultGroup.SetActive(true);

        // After endDuration seconds, 4 by default, the Menu scene replaces the current one.
        Invoke(nameof(BackToMenu), endDuration);
    }

    void BackToMenu()
    {
        SceneManager.LoadScene("Menu");
    }

    void ShowPlayers(Player[] players)
    {
        // Player i fills row i, so there must be no more players than entries in the name, level
        // and avatar arrays.
        for (var i = 0; i < players.Length; i++)
        {
            var account = players[i].account;
            nameTexts[i].text = account.display_name;
            levelTexts[i].text = account.GetLevel().N();
            SpriteManager.SetAvatarSprite((SpritesName.Avatars)account.GetAvatar(), avatarImages[i]);
        }
        versusGroup.SetActive(true);
    }
}
