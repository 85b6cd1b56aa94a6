/*
 * Runs a one-ball tutorial shot as a Player: Init hides the normal match UI, and BeginGame leaves
 * only ball 2 active. Mentor popups, aim animations and hints then guide the player through one
 * shot. Progress is written to Prefs.tutorStep, which rises from 1 to 8, and each handler reads or
 * advances it. Complete either shows the closing popup after a pocketed ball, or resets the step
 * and reloads the Game scene.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Firebase.Analytics;
using UnityEngine.SceneManagement;
using Nakama.TinyJson;
using UnityEngine.Purchasing.MiniJSON;
using UnityEngine.Assertions;
using UnityEngine.Events;

public class TutorPlayer : Player
{
    /// <summary>
    /// Index into balls of the only ball used in the tutorial.
    /// </summary>
    int singleBall=2;

	private HintOverlay hintOverlay;
	private Popup popup;

	public override void Init(BallObj[] balls, EightRule rule, ShotMethod shotMethod, AbortGameMethod abortGameMethod, params object[] args)
	{
		base.Init(balls, rule, shotMethod, abortGameMethod, args);
		this.scoreBoard.gameObject.SetActive(false);
		this.powerSlider.gameObject.SetActive(false);
		this.spinSelector.gameObject.SetActive(false);
		this.dragBall.Movable(DraggableObject.MoveState.Disable);
		CueStickPanel cuePanel =  (CueStickPanel)args[5];
		
		CueStickPowerData cueStickData =new CueStickPowerData();
		cueStickData.id=1;
		this.playerCueStick = cueStickData.ConvertToPlayerCueStick(Singleton<NakamaConnection>.Instance.remoteConfigs);

		this.cueStick.SetPlayerCueStick(this.self, cueStickData .id, this.playerCueStick.aim);
		// Takes the first HintOverlay found, inactive ones included; indexing throws if none
		// exists.
		this.hintOverlay = Resources.FindObjectsOfTypeAll<HintOverlay>()[0];
		this.popup = Singleton<PopUpManager>.Instance.GetPopUpInstance(Popup.Mode.SimplePopup);

		// Hides every button tagged InGame, inactive ones included.
		foreach (var b in Resources.FindObjectsOfTypeAll<Button>())
			if (b.tag == "InGame")
				b.gameObject.SetActive(false);
	}

	public override void BeginGame()
	{
		// Starts at 1, leaving index 0 as it is, and activates only singleBall.
		for (int i = 1; i < this.balls.Length; i++)
			this.balls[i].Activation(i == singleBall);
	}
	public override void Ready()
	{
		// Any saved step above 0 skips setup, so the tutorial starts only from step 0.
		if (Prefs.tutorStep > 0) return;

		this.balls[singleBall].transform.position = new Vector3(110, 54, this.balls[singleBall].transform.position.z);

		this.cueStick.Activation(CueStick.States.Show);		
		Prefs.tutorStep = 1;
		ShowPopup("start");
		this.rule.StartTimeout(Time.realtimeSinceStartup,3000, 15);
	}

	void ShowPopup (string metadata)
	{
		// The start popup sets step 2 and any other metadata sets 7; the metadata string returns
		// to the tap handler as data.
		Prefs.tutorStep = metadata == "start" ? 2 : 7 ;
		Mentor.Show(metadata=="start"?Mentor.Figure.TutorStart:Mentor.Figure.TutorEnd, LocalizationExt.L("tutor_"+metadata+"_message"), metadata, Mentor_onTapHandler);
	}

	void Mentor_onTapHandler (Mentor.Figure figure, object data)
	{
		string whichtutor = (string) data;
		Prefs.tutorStep = whichtutor == "start" ? 3 : 8 ;
		// end requests a computer match. start plays the aim demo: aim at the ball, then to the
		// right, then unlock aiming in OnCueStickAimHintComplete.
		if(whichtutor == "end")
		{
			Singleton<NakamaConnection>.Instance.RequestComputerMatch();
            return;
		}
		this.hintOverlay.Show(LocalizationExt.L("tutor_hint_1"));
		cueStick.Aim(this.balls[singleBall].transform.position, 30, () => {
			cueStick.Aim(Vector3.right, 30, OnCueStickAimHintComplete, 0);
		}, 1);
		cueStick.ShowHandPoint(true);
	}

	void OnCueStickAimHintComplete ()
	{
		Prefs.tutorStep = 4;
		cueStick.Activation(CueStick.States.ShowActive);
		this.powerSlider.gameObject.SetActive(false);
		cueStick.ShowHandPoint(false);
		// From here each aimed ball is passed to OnCueStickAimBall.
		cueStick.OnAimBall += this.OnCueStickAimBall;
	}

	public override void RunAiming()
	{
	}

	public override void StopAiming()
	{
	}

	public override void ShotBegin(Vector3 impulse, Vector3 spin)
	{
	}

	public override void ShotEnd()
	{
		// Step 6 stops ShowHint from changing the overlay after the shot.
		Prefs.tutorStep = 6 ;
		this.hintOverlay.Hide();
	}

	public override void AnimateBegin()
	{

	}

	public override void AnimateEnd()
	{
	}

	public override void Complete()
	{
        // A miss resets the step to 0 and reloads the Game scene, so the tutorial can start again.
        if(this.balls[singleBall].IsPocketed()){
            ShowPopup("end");   
        }
        else
        {
            Prefs.tutorStep=0;
            SceneManager.LoadScene("Game");
        }
	}

	public override bool EndGame()
	{
        return false;
	}

	public override bool IsAvailable()
	{
		return true;
	}

	void OnCueStickAimBall (Ball ball)
	{
		// Casts the Ball value to an int to compare it with singleBall; aiming at that ball
		// enables shooting.
		ShowHint((int)ball == this.singleBall);
	}

	void ShowHint (bool shootMode)
	{
		// Ignored once ShotEnd has set step 6.
		if (Prefs.tutorStep > 5) return;
		
		this.hintOverlay.Show(LocalizationExt.L(string.Format("tutor_hint_{0}", shootMode ? 2 : 1)));
		this.powerSlider.gameObject.SetActive(shootMode);

		if (!shootMode) return;
		
		Prefs.tutorStep = 5;
		this.powerSlider.ShowHint();
	}
}
