/*
 * Tracks the in-game score board. Init binds each side to a player, and after that every turn,
 * suit, pocketed-ball and timer update is passed to all sides. SetTurn counts real turn changes
 * and raises OnTurnChange. UpdateTimeout plays a warning sound at most once per SetTurn call.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScoreBoard : MonoBehaviour
{
    #region Components
    [SerializeField] public List<BoardSide> sides;
    [SerializeField] RTLTMPro.RTLTextMeshPro prizeText;
    [HideInInspector] public bool isInitialized = false;

    #endregion

    #region Variables
    public PlayerId turn;
    public int numTurns;
    bool timerSoundPlayed = false;

    public float startTikTokTime = 5f;
    #endregion

    #region Events
    public event Action OnTurnChange;

    #endregion

    #region Operational Methods

    public void Init(Player[] players, PlayerId myTurn)
    {
        prizeText.text = GameData.selectedBoard.winPrizes["coin"].N();
        // Reversing the list in place swaps which side receives PlayerId A and players[0]. A
        // second Init with a non-A turn would flip the list back.
        if (myTurn != PlayerId.A)
            sides.Reverse();
        for (var i = 0; i < sides.Count; i += 1)
            sides[i].Init((PlayerId)i, players[i]);
        
        isInitialized = true;
    }
    public void SetSuit(Suit suitA)
    {
        if (suitA == Suit.None)
            return;
        sides[0].SetSuit(suitA);
        // The second side always gets the suit opposite to the first.
        sides[1].SetSuit(suitA == Suit.Solid ? Suit.Stripe : Suit.Solid);
    }
    public void SetTurn(PlayerId turn)
    {
        timerSoundPlayed = false;
        foreach (var side in sides)
            side.SetTurn(turn);
        // A repeated call for the same player refreshes the sides but neither counts a turn nor
        // raises the event.
        if (this.turn != turn)
        {
            numTurns += 1;
            this.turn = turn;
            OnTurnChange?.Invoke();
        }
    }
    public void UpdateBalls(HashSet<Ball> pocketteds)
    {
        foreach(var side in sides)
            side.Fill(pocketteds);
    }

    public void UpdateTimeout(float remainTime, float totalTimeToTimeout)
    {
        // The fraction of time left, so 3 of 30 seconds gives 0.1. A total of -1 suppresses the
        // warning sound.
        var rate = remainTime / totalTimeToTimeout;

        if(remainTime < startTikTokTime && !timerSoundPlayed && totalTimeToTimeout != -1f)
        {
            timerSoundPlayed = true;
            Singleton<Sounds>.Instance.PlaySound(AudioClips.Time);
        }

        foreach (var item in sides)
            item.UpdateTime(rate);
    }
    #endregion
}
