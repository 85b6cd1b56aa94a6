/*
 * A computer opponent that fills the Player turn hooks. Init takes the cue stick from
 * GameData.options.account, sets up tutorial messages and a tutor name based on the win count and
 * board order, and hands the balls, rule and shot callback to a BotBrain found in the scene. Ready
 * runs at each turn start: it may schedule an emoji chat and then, only when the bot shoots, locks
 * the human controls and asks the brain for a break shot or a normal turn. RunAiming and
 * StopAiming switch chatAvailable, which SendChat checks before the bot replies to a chat.
 */
using Nakama;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BotPlayer : Player
{
    BotBrain brain;
    DateTime shotTimestamp;
    bool needBrain = true;
    bool chatAvailable = true;
    float shootDelay;
    float extraversion; // [0..1] probability of chat

    public override void Init(BallObj[] balls, EightRule rule, ShotMethod shotMethod, AbortGameMethod abortGameMethod, object[] args)
    {
        base.Init(balls, rule, shotMethod, abortGameMethod, args);

        // This replaces the account set by base Init, and the cue stick below is read from it.
        account = GameData.options.account;
        playerCueStick = account.GetSelectedPlayerCueStick(NakamaConnection.Instance.remoteConfigs);
        CueStickPanel cueStickPanel = (CueStickPanel)args[5];
        cueStick.SetPlayerCueStick(self, playerCueStick.stickID, playerCueStick.aim);
        // Tutor
        int wins = NakamaConnection.Instance.account.GetWins();
        // Only wins 0, 1 and 2 get a mentor line, shown after 2 s; with 1 win the key is
        // "tutor_start_1".
        if (wins < 3)
            Utils.Invoke(this, () => Mentor.Show(Mentor.Figure.Smile, $"tutor_start_{wins}".L()), 2);
        if (wins == 1)
        {
            // Only in the game after the first win does the bot add turn-change tooltips.
            scoreBoard.OnTurnChange += scoreBoard_turnChangeHadler;
        }
        // On board order 0 the bot is shown with a tutor name keyed by win count and avatar "15".
        if (GameData.selectedBoard.order == 0)
        {
            account.display_name = $"tutor_bot_{wins}".L();
            account.avatar_url = 15 + "";
        }

        brain = FindObjectOfType<BotBrain>();
        brain.Init(new HashSet<BallObj>(balls), cueStick, rule, shotMethod, GameData.options, self, playerCueStick, dragBall);

        // Because extraversion is at most 0.2, Ready chats with at most 20% chance and SendChat
        // replies with at most 40%.
        extraversion = UnityEngine.Random.Range(0f, 0.2f);
    }

    private void scoreBoard_turnChangeHadler()
    {
        // Tooltips appear only on turns 1 and 3, placed 60 or 120 units below side 1.
        if (scoreBoard.numTurns != 1 && scoreBoard.numTurns != 3)
            return;

        var pos = scoreBoard.sides[1].transform.position;
        pos.y -= scoreBoard.numTurns == 3 ? 120 : 60;
        tooltip[1].Show($"tutor_tooltip_{scoreBoard.numTurns}".L(), pos);
    }

    public override void Ready()
    {
        // When the bot shoots after a foul, OnFoul places the balls before the brain plans.
        if (rule.shooter == self)
            OnFoul();

        shootDelay = 0;
        // With board order 0 there is no chat. On its own turn the bot sends emoji 1, 3, 6 or 7
        // after 0–0.5 s, otherwise 0, 2, 4 or 5 after 1–4 s. Adding 2 s delays BotTurn past the
        // chat, so a 0.3 s chat leads to a shot at 2.3 s.
        if (GameData.selectedBoard.order > 0 && UnityEngine.Random.Range(0f, 1f) < extraversion)
        {
            List<int> emojies = rule.turn == self ? new List<int> { 1, 3, 6, 7 } : new List<int> { 0, 2, 4, 5 };
            shootDelay = rule.turn == self ? UnityEngine.Random.Range(0f, 0.5f) : UnityEngine.Random.Range(1f, 4f);
            Utils.Invoke(this, () => base.SendChat(emojies[UnityEngine.Random.Range(0, emojies.Count)], 1), shootDelay);
            shootDelay += 2;
        }

        shotTimestamp = DateTime.Now;
        if (rule.shooter != self)
            return;

        dragBall.Movable(DraggableObject.MoveState.Disable);
        needBrain = true;
        powerSlider.Activate(false);
        spinSelector.SetEnable(false);
        // The break shot is planned at once inside the kitchen, given as its left/top and
        // right/bottom corners. Later shots wait shootDelay.
        if (rule.shotNumber == 0)
            brain.FirstShoot(new Vector2(dragBall.Kitchen.Left, dragBall.Kitchen.Top), new Vector2(dragBall.Kitchen.Right, dragBall.Kitchen.Bottom));
        else
            Utils.Invoke(this, () => brain.BotTurn(rule.pocketed.ToList()), shootDelay);
    }

    public override void RunAiming()
    {
        // If the cue ball is pocketed it is stopped and needBrain stays true, so the next call
        // checks again. Otherwise needBrain clears and later calls return early.
        if (rule.shooter != self || !needBrain)
            return;

        chatAvailable = false;
        if (cueBall.IsPocketed())
            cueBall.Stop();
        else
            needBrain = false;
    }

    public override void StopAiming()
    {
        chatAvailable = true;
    }

    public override void ShotBegin(Vector3 impulse, Vector3 spin)
    {
    }

    public override void ShotEnd()
    {
        Prefs.tutorStep = 20;
    }
    public override void AnimateBegin() { }
    public override void AnimateEnd() { }
    /// <summary>
    /// Foul placement is applied again at turn completion whenever the bot is the shooter.
    /// </summary>
    public override void Complete()
    {
        if (rule.shooter == self)
            OnFoul();
    }

    public override bool IsAvailable()
    {
        return true;
    }

    public override void SendChat(int chatId, int senderSide = 0)
    {
        base.SendChat(chatId, senderSide);
        // The incoming chat is always shown. The bot replies only when it is not aiming, picks a
        // random id below the sender side's emoji count, and shows it on side 1 after 4–8 s.
        if (chatAvailable && UnityEngine.Random.Range(0f, 1f) < extraversion * 2)
        {
            float time = UnityEngine.Random.Range(4f, 8f);
            chatId = UnityEngine.Random.Range(0, scoreBoard.sides[senderSide].emojies.Count);
            Utils.Invoke(this, () => base.SendChat(chatId, 1), time);
        }
    }
}
