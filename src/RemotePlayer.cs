/*
 * Stands in for the opponent in an online pool match by relaying game state over a NakamaSocket.
 * Socket callbacks only store incoming aim, shot, ack and profile data in fields, and the turn
 * methods called by the game loop (IsAvailable, Ready, RunAiming, Complete) read them later. When
 * the local player shoots, ShotBegin and AnimateBegin build a ShotData, send it and arm a
 * 15-second ack timer. IsAvailable then holds the turn until an ack with the same shot number
 * arrives. Init must run before anything else, because it creates the socket and subscribes every
 * handler.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Nakama.TinyJson;
using UnityEngine.Events;

public class RemotePlayer : Player
{
	NakamaSocket socket;
	/// <summary>
	/// bufferedShotData holds the peer's last shot until Complete acknowledges and clears it;
	/// ongoingShotData is the local shot being assembled for sending.
	/// </summary>
	ShotData bufferedShotData, ongoingShotData;
	/// <summary>
	/// The two shot numbers are compared in IsAvailable, and a mismatch blocks the turn.
	/// </summary>
	ShotAckData bufferedShotAckData, expectedShotAckData;
	SVector bufferedAimingData;
	EightRule.Foul lastFoul;
	/// <summary>
	/// networkAlertShown mirrors what the UI currently shows, so Update only toggles the alert when
	/// showNetAlert changes.
	/// </summary>
	bool peerOnline, showNetAlert, networkAlertShown;
	OtherPlayerGameData otherPlayerGameData;
	PlayerCueStick localPlayerCueStick;
	CueStickPanel cueStickPanel;
	/// <summary>
	/// Falls back to 50 until the opponent's game data has arrived.
	/// </summary>
	public override float timeOutLength => otherPlayerGameData == null ? 50 : otherPlayerGameData.timeoutLength;
	public event System.Action<PlayerId> onShotTimeOutRecieved;
	public override void Init(BallObj[] balls, EightRule rule, ShotMethod shotMethod, AbortGameMethod abortGameMethod, object[] args)
	{
		base.Init(balls, rule, shotMethod, abortGameMethod, args);
		socket = gameObject.AddComponent<NakamaSocket>();

		socket.OnOtherPlayerDataRecieved += OtherPlayerDataRecieved;
		socket.OnMatch += OnMatchReceived;
		socket.OnShot += OnShotReceived;
		socket.OnShotAck += OnShotAckReceived;
		socket.OnAiming += OnAimingReceived;
		socket.OnCueDrag += OnDragReceived;
		socket.OnEightBallPocket += OnEightReceived;
		socket.OnCueDragStart += OnDragStartReceived;
		socket.OnCueDragEnd += OnDragEndReceived;
		socket.OnShotTimeout += OnShotTimeout;
		socket.OnPongLag += OnPongLag;
		socket.OnPongLost += OnPongLost;
		socket.OnClosed += OnSocketClosed;
		socket.OnConnected += OnSocketConnected;
		socket.OnChat += OnChatReceived;
		socket.OnEnd += OnEndGame;
		
		socket.Connect();
		socket.OnReconnectFailed += OnReconnectFailed;
		dragBall.Init(balls.ToList(), socket.SendCueBallPosition, socket.SendDragStart, socket.SendDragEnd);
		// args[5] must be a CueStickPanel, or the cast throws.
		cueStickPanel = (CueStickPanel)args[5];
		cueStickPanel.onSelectedCueStickChange += OnLocalPlayerCueStickChange;
		bufferedShotData = null;
		bufferedAimingData = null;
		// Both start at -1 so the numbers match and IsAvailable does not block before the first
		// shot.
		bufferedShotAckData = new ShotAckData { shotNumber = -1 };
		expectedShotAckData = new ShotAckData { shotNumber = -1 };
	}

	private void OnEndGame(PlayerId winner)
	{
		// The first winner set is kept, and later end messages are ignored.
		if (rule.winner != null)
			return;
		rule.winner = winner;

		abortGameMethod?.Invoke();
	}

	private void OnLocalPlayerCueStickChange(CueStickPowerData powerData)
	{
		localPlayerCueStick = Utils.ConvertToPlayerCueStick(powerData, Singleton<NakamaConnection>.Instance.remoteConfigs);
		SendOtherPlayerGameData(true);
	}

	void OnSocketConnected()
	{
		showNetAlert = false;
		print("OnSocketConnected: " + socket.IsConnected);
	}

	void OnSocketClosed(string reason)
	{
		showNetAlert = true;
		print("OnSocketClosed: " + socket.IsConnected);
	}

	void OnReconnectFailed()
	{
		endRequestSent = true;
		// Passes self, the remote side, in the argument EndGame fills with the winner.
		socket.RequestEnd(self);
	}

	void OtherPlayerDataRecieved(OtherPlayerGameData data)
	{
		// Identical data is skipped so the account is not refetched for the same message.
		if (otherPlayerGameData == data) return;
		otherPlayerGameData = data;
		if (otherPlayerGameData.shouldUpdateAccount)
		{
			UpdateAccountAsync();
		}
	}

	async void UpdateAccountAsync()
	{
		account = await Singleton<NakamaConnection>.Instance.GetAccount(account.user_id);
		playerCueStick = account.GetSelectedPlayerCueStick(Singleton<NakamaConnection>.Instance.remoteConfigs);
		cueStick.SetPlayerCueStick(self, playerCueStick.stickID, playerCueStick.aim);
	}

	void OnDragEndReceived()
	{
		cueStick.Activation(CueStick.States.Show);
	}

	void OnDragStartReceived()
	{
		cueStick.Activation(CueStick.States.Deactive);
	}

	void OnDragReceived(SVector position)
	{
		StartCoroutine(Lerp(position.ToVector3()));
		// If the cue ball had been pocketed, any running scale tween is killed and the scale reset
		// so the ball shows at full size again.
		if (rule.foul == EightRule.Foul.CueBallPocket || cueBall.IsPocketed())
		{
			cueBall.transform.DOKill();
			cueBall.transform.localScale = Vector3.one;
		}
	}

	void OnEightReceived(SVector position)
	{
		// Index 8 is the eight ball, which Ready sends after an EightBallPocketInBreakShot foul.
		var eightBall = balls[8];
		eightBall.transform.position = position.ToVector3();
		eightBall.transform.DOKill();
		eightBall.transform.localScale = Vector3.one;
	}

	void OnShotTimeout(ShotTimeoutData shotTimeoutData)
	{
		onShotTimeOutRecieved?.Invoke((PlayerId)self);
	}

	void OnPongLag(bool lag)
	{
		showNetAlert = lag;
	}

	void OnPongLost(bool lost)
	{
		peerOnline = !lost;
	}

	IEnumerator Lerp(Vector3 pos)
	{
		// Moves over 10 frames at t = 0, 0.1 … 0.9, then snaps to the exact target. SyncTransforms
		// lets physics see the new position before the next query.
		Vector3 startPos = cueBall.transform.position;
		for (int i = 0; i < 10; i++)
		{
			cueBall.transform.position = Vector3.Lerp(startPos, pos, i/10f);
			yield return new WaitForEndOfFrame();
		}
		cueBall.transform.position = pos;
		cueStick.SetPos(pos);
		Physics.SyncTransforms();
	}

	void OnAimingReceived(SVector direction)
	{
		bufferedAimingData = direction;
	}

	void OnShotReceived(ShotData shotData)
	{
		if (bufferedShotData == shotData)
			return;
		bufferedShotData = shotData;
	}

	void OnShotAckReceived(ShotAckData shotAckData)
	{
		bufferedShotAckData = shotAckData;
		CancelInvoke("ShotAckTimeout");
	}

	void OnMatchReceived(int side)
	{
		// side is the local player's index, and the remote gets the other one: side 0 gives remote
		// 1.
		var localId = (PlayerId)side;
		side = 1 - side;
		this.self = (PlayerId)side;
		account = socket.matchUsers[side].StringProperties["account"].FromJson<Account>();
		playerCueStick = account.GetSelectedPlayerCueStick(Singleton<NakamaConnection>.Instance.remoteConfigs);
		localPlayerCueStick = Singleton<NakamaConnection>.Instance.account.GetSelectedPlayerCueStick(Singleton<NakamaConnection>.Instance.remoteConfigs);
		cueStick.SetPlayerCueStick((PlayerId)side, playerCueStick.stickID, playerCueStick.aim);
		// Seeds the opponent's data from their cue stick so timeOutLength has a value before the
		// peer's own message arrives.
		otherPlayerGameData = new OtherPlayerGameData(playerCueStick.time, false);
		cueStick.SetPlayerCueStick(localId, localPlayerCueStick.stickID, localPlayerCueStick.aim);
		peerOnline = true;
		// Sends the local cue stick time to the peer after one second.
		SendOtherPlayerGameData(delay: 1);
	}

	public void SendOtherPlayerGameData(bool shouldUpdateAccount = false, float delay = 0)
	{
		StartCoroutine(SendOtherPlayerGameDataIE(shouldUpdateAccount, delay));
	}

	private IEnumerator SendOtherPlayerGameDataIE(bool shouldUpdateAccount, float delay)
	{
		yield return new WaitForSeconds(delay);
		socket.SendOtherPlayerGameData(new OtherPlayerGameData(localPlayerCueStick.time, shouldUpdateAccount));
	}

	public override bool IsAvailable()
	{
		// Not available until a match exists and the opponent's data has arrived.
		if (socket == null
			|| socket.match == null
			|| otherPlayerGameData == null)
			return false;
		// While connected and no end request is pending, an end request is sent and false
		// returned. With the peer online no winner is named; otherwise the toggle of self, the
		// local side, is named. Complete clears endRequestSent.
		if (!endRequestSent && socket.IsConnected)
		{
			if (peerOnline)
			{
				socket.RequestEnd(null);
			}
			else
			{
				print("No peer online");
				CancelInvoke("ShotAckTimeout");
				socket.RequestEnd(self?.GetToggle());
			}
			endRequestSent = true;
			return false;
		}

		// Waits for the ack matching the last shot sent.
		if (bufferedShotAckData.shotNumber != expectedShotAckData.shotNumber)
			return false;
		return	true;
	}

	public override void Ready()
	{
		// The local player's turn.
		if (rule.shooter != (PlayerId)self)
		{
			// Captured before OnFoul, so the check below uses the cue ball's state at turn start.
			bool wasCueBallPocketed = cueBall.IsPocketed();
			OnFoul();
			var _socket = FindObjectOfType<NakamaSocket>();
			if (rule.foul != EightRule.Foul.CueBallPocket || wasCueBallPocketed)
			{
				StartCoroutine(SendCueBallWithDelay());
			}
			if (rule.foul == EightRule.Foul.EightBallPocketInBreakShot)
			{
				_socket.SendEightBallPosition(balls[8].transform.position.ToSVector());
			}
			_socket.SendAim(cueStick.CueDirection.ToSVector());
			cueStick.Activation(CueStick.States.ShowActive);
			powerSlider.Activate(true);
			spinSelector.SetEnable(true);
			// Shot 0 is the break, so the cue ball may only move within the kitchen.
			if (rule.shotNumber == 0)
			{
				dragBall.Movable(DraggableObject.MoveState.Kitchen);
			}
		}
		else
		{
			cueStick.Activation(CueStick.States.Show);
			dragBall.Movable(DraggableObject.MoveState.Disable);
			powerSlider.Activate(false);
			spinSelector.SetEnable(false);
		}
	}

	void Update()
	{
		if (networkAlertShown != showNetAlert)
		{
			networkAlertShown = showNetAlert;
			networkProblem.SetActive(showNetAlert);
		}
	}

	private IEnumerator SendCueBallWithDelay()
	{
		yield return new WaitForSeconds(1);
		socket.SendCueBallPosition(cueBall.transform.position.ToSVector());
	}

	public override void RunAiming()
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			rule.winner = (PlayerId)self;
		}
		if (rule.shooter == (PlayerId)self)
		{
			if (bufferedAimingData != null)
			{
				cueStick.AimToDirection(bufferedAimingData, 20, (UnityAction)null);
				bufferedAimingData = null;
			}
			// Replays the peer's shot. The rule state and tracker results come from the sender,
			// and only the impulse is applied here. The buffer stays set until Complete.
			if (bufferedShotData != null)
			{
				print("shot data received...");
				rule.Load(bufferedShotData.rule);
				tracker.Load(bufferedShotData.snapshots, bufferedShotData.pocketeds, bufferedShotData.collisions);
				shotMethod.Invoke(Vector3.zero, Vector3.zero, true, bufferedShotData.impulse.ToVector3());
			}
		}
		else
		{
			// Aim is sent only on large cue movement, which limits traffic.
			if(cueStick.HasLargeMovement())
				socket.SendAim(cueStick.CueDirection.ToSVector());
		}
	}

	public override void StopAiming()
	{
		dragBall.Movable(DraggableObject.MoveState.Disable);
		powerSlider.Activate(false);
		spinSelector.SetEnable(false);
	}

	public override void ShotBegin(Vector3 impulse, Vector3 spin)
	{
		// Only the local player's shots are recorded for sending.
		if (rule.shooter == (PlayerId)self)
			return;
		ongoingShotData = new ShotData();
		ongoingShotData.shotNumber = rule.shotNumber;
		ongoingShotData.impulse = new SVector();
		ongoingShotData.impulse.x = impulse.x;
		ongoingShotData.impulse.y = impulse.y;
		ongoingShotData.impulse.z = impulse.z;
	}

	public override void ShotEnd()
	{

	}

	public override void AnimateBegin()
	{
		if (rule.shooter == (PlayerId)self)
		{
			lastFoul = rule.foul;
			return;
		}
		// Sent after simulation so the peer receives the resulting rule state, snapshots, pocketed
		// balls and collisions.
		ongoingShotData.rule = rule;
		ongoingShotData.snapshots = tracker.snapshots;
		ongoingShotData.pocketeds = tracker.pottedBalls;
		ongoingShotData.collisions = tracker.collidedBalls;
		socket.SendShots(ongoingShotData);

		// OnShotAckReceived cancels this timer, and if 15 seconds pass first, ShotAckTimeout ends
		// the game.
		expectedShotAckData.shotNumber = ongoingShotData.shotNumber;
		Invoke("ShotAckTimeout", 15);
	}

	void ShotAckTimeout()
	{
		print("ShotAck not received.");
		endRequestSent = true;
		// Requests an end naming the toggle of self, the local side.
		socket.RequestEnd(self?.GetToggle());
	}

	public override void AnimateEnd()
	{
		
	}

	public override void Complete()
	{
		endRequestSent = false;
		if (rule.shooter == (PlayerId)self)
		{
			if (bufferedShotData != null)
			{
				// Acknowledges rule.shotNumber - 1. This matches the sender's expected number only
				// if the shot number here is one higher than it was at the sender's ShotBegin,
				// e.g. shot 4 sent and 5 now gives ack 4.
				socket.SendShotAckData(new ShotAckData { shotNumber = rule.shotNumber - 1 });
				bufferedShotData = null;
			}
		}
		else if(rule.foul == EightRule.Foul.Timeout)
		{
			// Reports the local player's timeout foul so the peer sees it through OnShotTimeout.
			var shotTimeoutData = new ShotTimeoutData { shotNumber = rule.shotNumber };
			socket.SendShotTimeout(shotTimeoutData);
		}
	}

	public override bool EndGame()
	{
		base.EndGame();
		// No winner yet means the game continues.
		if (!rule.winner.HasValue)
			return false;
		socket.RequestEnd(rule.winner);
		return true;
	}

	public override void SendChat(int chatId, int senderSide = 0)
	{
		base.SendChat(chatId, senderSide);
		socket.SendChat(chatId);
	}

	void OnChatReceived(int chatId)
	{
		// Shows the chat tooltip 50 units below the remote side's scoreboard.
		var pos = scoreBoard.sides[(int)self].transform.position;
		pos.y -= 50;
		tooltip[(int)self].ShowAnimation(chatId, pos);
	}
}
