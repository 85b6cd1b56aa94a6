/*
 * Abstract base for the participants of a game. Init stores the balls, rule and callbacks, reads
 * UI objects from args by position (0 cue stick, 1 power slider, 2 spin selector, 3 tracker, 4
 * scoreboard, 6 network-problem object), takes the connection's account and adds two tooltips.
 * Subclasses implement the turn hooks. The shared helpers respawn balls after a foul, end the game
 * once and show chat emojis.
 */
using DG.Tweening;
using Nakama;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class Player : MonoBehaviour
{
    public delegate void AbortGameMethod();
    public delegate void ShotMethod(Vector3 impulse, Vector3 spin, bool isRemoteShot = false, Vector3 remoteImpulse = new Vector3());

    public PlayerId? self;
    public Account account;
    public PlayerCueStick playerCueStick;

    protected BallObj[] balls;
    /// <summary>
    /// The cue ball must sit at index 0 of the array passed to Init.
    /// </summary>
    protected BallObj cueBall => balls[0];
    protected ShotMethod shotMethod;
    protected AbortGameMethod abortGameMethod;

    protected CueStick cueStick;
    protected PowerSlider powerSlider;
    protected SpinSelector spinSelector;
    protected EightRule rule;
    protected Tracker tracker;
    protected GameObject networkProblem;
    protected ScoreBoard scoreBoard;
    protected DraggableObject dragBall;
    /// <summary>
    /// Init appends two tooltips. With an empty serialized list these sit at 0 and 1, the indices
    /// SendChat uses.
    /// </summary>
    [SerializeField] protected List<Tooltip> tooltip = new List<Tooltip>(2);

    protected bool endRequestSent;

    /// <summary>
    /// The turn timeout comes from the current cue stick's time.
    /// </summary>
    public virtual float timeOutLength { get => playerCueStick.time; }
    public abstract bool IsAvailable();

    public virtual void Init(BallObj[] balls, EightRule rule, ShotMethod shotMethod, AbortGameMethod abortGameMethod, object[] args)
    {
        this.balls = balls;
        this.rule = rule;
        this.shotMethod = shotMethod;
        this.abortGameMethod = abortGameMethod;

        cueStick = (CueStick)args[0];
        powerSlider = (PowerSlider)args[1];
        spinSelector = (SpinSelector)args[2];
        tracker = (Tracker)args[3];
        scoreBoard = (ScoreBoard)args[4];
        networkProblem = (GameObject)args[6];

        account = NakamaConnection.Instance.account;
        // This default cue stick applies until a subclass sets one from an account.
        playerCueStick = new CueStickPowerData().ConvertToPlayerCueStick(NakamaConnection.Instance.remoteConfigs);
        dragBall = FindObjectOfType<DraggableObject>();
        tooltip.AddRange(Singleton<AddressableManager>.Instance.InstantiateMultipleByKey<Tooltip>("InGame/Tooltip", GameObject.Find("UI").transform, 2, false));
    }

    public abstract void Ready();

    public abstract void RunAiming();

    public abstract void StopAiming();

    public abstract void ShotBegin(Vector3 impulse, Vector3 spin);

    public abstract void ShotEnd();

    public abstract void AnimateBegin();

    public abstract void AnimateEnd();

    public abstract void Complete();

    protected void OnFoul()
    {
        if (rule.foul != EightRule.Foul.Ok)
        {
            // Covers a CueBallPocket foul, or any other foul with the cue ball pocketed. The
            // collider is re-enabled, running DOTween tweens on its transform are killed and scale
            // returns to one.
            if (rule.foul == EightRule.Foul.CueBallPocket || cueBall.IsPocketed())
            {
                cueBall.transform.position = Utils.FindFreePositionForBall(cueBall.radius, rule.shotNumber == 1);
                cueBall.GetComponent<SphereCollider>().enabled = true;
                cueBall.transform.DOKill();
                cueBall.transform.localScale = Vector3.one;
            }
            else if (rule.foul == EightRule.Foul.EightBallPocketInBreakShot)
            {
                // The eight ball sits at index 8 and is placed using the cue ball's radius.
                var ball = balls[8];
                ball.transform.position = Utils.FindFreePositionForBall(cueBall.radius, rule.shotNumber == 1);
                ball.GetComponent<SphereCollider>().enabled = true;
                ball.transform.DOKill();
                ball.transform.localScale = Vector3.one;
            }
            // Any foul other than Ok lets the ball be dragged anywhere.
            dragBall.Movable(DraggableObject.MoveState.Full);
        }
    }

    public virtual void BeginGame() { }
    public virtual bool EndGame()
    {
        // Only the first call hides the tooltips and returns true.
        if (endRequestSent)
            return false;

        tooltip.ForEach(t => t.gameObject.SetActive(false));
        return endRequestSent = true;
    }

    public virtual void SendChat(int chatId, int senderSide = 0)
    {
        // With senderSide 0 the emoji goes to the side of self.Value.GetToggle(), otherwise to
        // self's own side. It is shown 50 units below that side using tooltip[senderSide].
        int side = senderSide == 0 ? (int)self.Value.GetToggle() : (int)self.Value;
        Vector3 pos = scoreBoard.sides[side].transform.position;
        pos.y -= 50;
        tooltip[senderSide].ShowAnimation(chatId, pos);
    }
}
