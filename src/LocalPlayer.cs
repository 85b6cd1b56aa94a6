/*
 * Player driven by input on this device. Init wires power-slider release, cue-drag end and
 * cue-stick selection. A slider release stores a power that the next RunAiming turns into a shot
 * scaled by the cue stick's force and spin, then resets to -1. Ready enables the controls when
 * this player shoots, and in online play shows the opponent's cue without controls. Cue-drag ends
 * send the aim direction through a NakamaSocket when one is present.
 */
using Nakama;
using System.Linq;
using UnityEngine;

public class LocalPlayer : Player
{
    float shotPower;
    CueStickPanel cueStickPanel;

    public override void Init(BallObj[] balls, EightRule rule, ShotMethod shotMethod, AbortGameMethod abortGameMethod, object[] args)
    {
        base.Init(balls, rule, shotMethod, abortGameMethod, args);

        playerCueStick = account.GetSelectedPlayerCueStick(NakamaConnection.Instance.remoteConfigs);
        powerSlider.OnMouseUp += OnPowerSliderMouseUp;
        cueStick.sendOnCueDragEnd += CueStickSendOnCueDragEnd;
        dragBall.Init(balls.ToList());
        cueStickPanel = (CueStickPanel)args[5];
        cueStickPanel.onSelectedCueStickChange += OnCueStickChange;
        // The current selection is applied at once, not only on later changes.
        OnCueStickChange(account.GetSelectedCuePowerData(NakamaConnection.Instance.remoteConfigs));

        // If this player shoots first, the cue ball can be dragged within the kitchen.
        if (rule.shooter == self)
            dragBall.Movable(DraggableObject.MoveState.Kitchen);
    }

    private void CueStickSendOnCueDragEnd()
    {
        var nakama = GameObject.FindObjectOfType<NakamaSocket>();
        nakama?.SendAim(cueStick.CueDirection.ToSVector());
    }

    private void OnCueStickChange(CueStickPowerData powerData)
    {
        playerCueStick = Utils.ConvertToPlayerCueStick(powerData, NakamaConnection.Instance.remoteConfigs);
        cueStick.SetPlayerCueStick(self, powerData.id, playerCueStick.aim);
        UpdateAccountAsync();
    }

    private async void UpdateAccountAsync()
    {
        if (NakamaConnection.Instance.session != null)
            account = await NakamaConnection.Instance.GetAccount(account.user_id);
    }

    public override void Ready()
    {
        // Setting -1 discards a power released before this turn, so RunAiming fires only after a
        // new release.
        shotPower = -1;

        if (rule.shooter == self)
        {
            // Foul placement runs here only outside online mode.
            if (GameData.playMode != PlayMode.Online)
                OnFoul();

            cueStick.Activation(CueStick.States.ShowActive);
            powerSlider.Activate(true);
            spinSelector.SetEnable(true);
        }
        else if (GameData.playMode == PlayMode.Online)
        {
            // After the break, the waiting player can no longer drag the ball.
            if (rule.shotNumber > 0)
                dragBall.Movable(DraggableObject.MoveState.Disable);

            cueStick.Activation(CueStick.States.Show);
            powerSlider.Activate(false);
            spinSelector.SetEnable(false);
        }
    }

    public void OnPowerSliderMouseUp(float power)
    {
        if (rule.shooter != self)
            return;

        shotPower = power;
    }

    public override void RunAiming()
    {
        if (rule.shooter != self)
            return;

        // Power is positive only after a slider release on this player's turn.
        if (shotPower > 0)
        {
            // Selector x maps to -y and y to -z, scaled by spin/1000: x 0.5 with spin 200 gives
            // (0, -0.1, 0).
            Vector3 spin = new Vector3(0, -spinSelector.valueNormalized.x, -spinSelector.valueNormalized.y);
            spin *= playerCueStick.spin / 1000;
            shotPower *= playerCueStick.force;
            // Rotation about z by the cue angle. spinPoint feeds only the debug lines.
            var rotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Rad2Deg * Mathf.Atan2(cueStick.CueDirection.y, cueStick.CueDirection.x));

            var spinPoint = cueBall.transform.position + rotation * spin;

            Debug.DrawLine(cueBall.transform.position, cueBall.transform.position + cueStick.CueDirection, Color.red, 10);
            Debug.DrawLine(cueBall.transform.position, spinPoint, Color.blue, 10);

            print("Power: " + shotPower.ToString() + "; spin: " + spin.ToString("0.000000"));
            // The impulse is the cue direction times power times force. The reset stops a second
            // shot from the same release.
            shotMethod?.Invoke(cueStick.CueDirection * shotPower, spin);
            shotPower = -1;
        }
    }

    /// <summary>
    /// Controls and dragging are shut off whichever side is shooting.
    /// </summary>
    public override void StopAiming()
    {
        powerSlider.Activate(false);
        spinSelector.SetEnable(false);
        dragBall.Movable(DraggableObject.MoveState.Disable);
    }

    public override void ShotBegin(Vector3 impulse, Vector3 spin) { }
    public override void ShotEnd() { }
    public override void AnimateBegin() { }
    public override void AnimateEnd() { }
    public override void Complete() { }

    public override bool IsAvailable()
    {
        return true;
    }
}
