/*
 * Runs a two-player eight-ball pool match as a state machine stepped from FixedUpdate, where each
 * handler does its work and then moves the State field on. Setup builds the rule, tracker, cue
 * stick, players and table. Play then waits for the players and the match panel, racks the balls,
 * and loops Pending, Ready, Aiming, Shooting, Simulating, Animating and Complete until EightRule
 * reports a winner. Each shot is simulated to its end within one step by manual physics calls
 * while Tracker records snapshots, then replayed over Update frames. Player components share the
 * balls, rule and callbacks handed over in InitPlayers, and Computer and Online results are sent
 * to the server through a Nakama RPC.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase.Analytics;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using Nakama;
using Nakama.TinyJson;
using static Popup;
using Cysharp.Threading.Tasks;
using static Toast;
using GameAnalyticsSDK;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Declaration order matters: FixedUpdate ignores every state after EndGame, and remote
    /// timeouts are only applied before EndGame, so a new state's position decides whether it runs.
    /// </summary>
    enum State
    {
        Init,
        Waiting,
        Entership,
        BeginGame,
        Pending,
        Ready,
        Aiming,
        Shooting,
        Simulating,
        Animating,
        Complete,
        EndGame,
        DeadEnd,
        Disposed
    }
    [SerializeField] PlayMode playMode;
    [SerializeField] BallObj[] balls;
    [SerializeField] CueStick cueStick;
    [SerializeField] PowerSlider powerSlider;
    [SerializeField] ScoreBoard scoreBoard;
    [SerializeField] SpinSelector spinSelector;
    [SerializeField] GoldenShotPopUp goldenShotPopUp;
    [SerializeField] MatchPanel matchPanel;
    [SerializeField] Popup popup;
    [SerializeField] Toast toast;
    [SerializeField] TableDesigner table;
    [SerializeField] CueStickPanel cueStickPanel;
    [SerializeField] GameObject networkProblem;

    State state;

    EightRule rule;
    Tracker tracker;
    Player[] players;
    (Vector3 impulse, Vector3 spin, bool isRemoteShot, Vector3 remoteImpulse) appliedShot;

    /// <summary>
    /// Keeps chat analytics to one event per Game instance, whatever the number of messages sent.
    /// </summary>
    bool isChatLoggedInAnalytic;

    /// <summary>
    /// Only the starting state is set here; the real setup runs in Init on the first FixedUpdate.
    /// </summary>
    void Start()
    {
        state = State.Init;
        Singleton<Sounds>.Instance.ResetEventSystem();
        Singleton<PopUpManager>.Instance.Clear();
    }

    void FixedUpdate()
    {
        // DeadEnd and Disposed are terminal, so the game stays stopped until state is set back to
        // an earlier value.
        if (state > State.EndGame) { return; }
        switch (state)
        {
            case State.Init: Init(); break;
            case State.Waiting: Waiting(); break;
            case State.Entership: Entership(); break;
            case State.BeginGame: BeginGame(); break;
            case State.Pending: Pending(); break;
            case State.Ready: Ready(); break;
            case State.Aiming: Aiming(); break;
            case State.Shooting: Shooting(); break;
            case State.Simulating: Simulating(); break;
            case State.Animating: Animating(); break;
            case State.Complete: Complete(); break;
            case State.EndGame: EndGame(); break;
            default: break;
        }
    }

    void Init()
    {
        // A GameData.playMode value overrides the inspector value. InitRule must run before the
        // tracker, cue stick and player setup, because each of them takes the rule.
        if (GameData.playMode != null) { playMode = (PlayMode)GameData.playMode; }
        InitPhysics();
        InitRule();
        InitTracker();
        InitCueStick();
        InitPlayers();
        InitTable();
        // Online and Computer show the panel without an overlay, Offline and Tutorial show it with
        // a loading overlay, and every other mode leaves it hidden.
        matchPanel.gameObject.SetActive(playMode == PlayMode.Online || playMode == PlayMode.Computer);
        if (playMode == PlayMode.Offline || playMode == PlayMode.Tutorial)
        {
            matchPanel.gameObject.SetActive(true);
            matchPanel.ShowOverlayLoading();
        }
        state = State.Waiting;
    }

    void Waiting()
    {
        // Polled on every physics step until all players report that they are available.
        foreach (Player player in players) { if (!player.IsAvailable()) { return; } }
        state = State.Entership;
    }

    void Entership()
    {
        // Begin is called while the panel is Waiting; the game moves on only once the panel is
        // back to Idle.
        if (matchPanel.state == MatchPanel.State.Waiting) { matchPanel.Begin(players); return; }
        else if (matchPanel.state == MatchPanel.State.Idle) { state = State.BeginGame; }
    }

    void BeginGame()
    {
        GameData.endMatchResult = null;
        int pocketBallCount = 0;
        // Against the computer in analytics variant 2, early matches start with balls already
        // pocketed: 0 wins gives 10, 1 win gives 6, and any other count gives none.
        if (playMode == PlayMode.Computer && Analytics.variant == 2)
        {
            int wins = players[0].account.GetWins();
            switch (wins)
            {
                case 0: pocketBallCount = 10; break;
                case 1: pocketBallCount = 6; break;
                default: pocketBallCount = 0; break;
            }
        }
        RackBalls(pocketBallCount);
        StopBalls();
        rule.Reset(Time.realtimeSinceStartup);
        // The tracker gets the same count RackBalls used, so its state matches the balls moved off
        // the table.
        tracker.SetPocketNum(pocketBallCount);
        Singleton<Sounds>.Instance.PlayMusic(AudioClips.MusicInGame, 0.25f);
        matchPanel.Hide();
        foreach (Player player in players) { player.BeginGame(); }
        state = State.Pending;

        // Online and Computer are both reported as "play"; other modes are reported by their
        // lower-case name, together with the wallet's match count.
        Analytics.Progress((this.playMode == PlayMode.Online || this.playMode == PlayMode.Computer) ? "play" : this.playMode.ToString().ToLower(), GAProgressionStatus.Start, players[0].account.wallet["matchs"], this.playMode);
    }

    void Pending()
    {
        foreach (Player player in players) { if (!player.IsAvailable()) { return; } }
        // Once a side is known for both players the game moves to Ready; otherwise the missing
        // side is derived from the known one and checked again on the next poll.
        if (IsPlayerIdsAssigned()) { state = State.Ready; }
        else { AssignPlayerIds(); }

        if (scoreBoard.gameObject.activeSelf && !scoreBoard.isInitialized)
        {
            Player[] orderPlayers = new Player[2];
            // The scoreboard wants players ordered by side, with A at index 0 and B at index 1,
            // whichever of them is local.
            foreach (Player player in players) { orderPlayers[(int)player.self] = player; }
            scoreBoard.Init(orderPlayers, players[0].self.Value);
        }
    }

    void Ready()
    {
        // Transform auto-sync is off (see InitPhysics), so positions changed outside a physics
        // step must be pushed to physics before touches are cleared.
        Physics.SyncTransforms();
        ClearBallsTouchAndPocket();
        // Suit, turn and 8-ball messages are skipped after a foul, because Complete has already
        // shown the foul toast.
        if (!CheckFoul())
        {
            int wins = players[0].account.GetWins();
            bool isMyTurn = (rule.turn == players[0].self);
            // Runs the first time suits are decided, while the scoreboard still shows None. The
            // local player's suit is suitPlayerA on side A and its toggle on side B. Players with
            // at most one win get a mentor popup, and aiming starts only from its callback.
            if (rule.suitPlayerA != Suit.None && scoreBoard.sides[0].suit == Suit.None)
            {
                Suit suit = (players[0].self == PlayerId.A ? rule.suitPlayerA : rule.suitPlayerA.GetToggle());
                if (wins <= 1)
                {
                    Mentor.Show(Mentor.Figure.Thinking, $"tutor_suit_first_{suit}".L(), null, (a, b) => ReadyForAim());
                    return;
                }
                else { toast.Show($"toast_suit_{suit}".L()); }
            }
            else if (rule.turn != scoreBoard.turn)
            {
                // Shown when the turn differs from the one the scoreboard last showed, with a
                // separate message when the turn is the local player's.
                toast.Show(("toast_turn" + (isMyTurn ? "_me" : "")).L());
            }
            else if (isMyTurn && rule.IsLegalToTouch(Ball.N8) && wins <= 1)
            {
                // Hint shown to newer players when it is their turn and the 8 ball is now a legal
                // target.
                Mentor.Show(Mentor.Figure.Wonder, "tutor_8ball".L(), null, (a, b) => ReadyForAim());
                return;
            }
        }
        ReadyForAim();
    }

    void ReadyForAim()
    {
        // The timeout defaults to 30 seconds when no player's side matches the turn; otherwise the
        // shooter's own timeOutLength is used.
        float timeout = 30;
        for (int i = 0; i < players.Length; i++)
        {
            if (rule.turn == players[i].self) { timeout = players[i].timeOutLength; break; }
        }
        cueStick.OnGameTurnChange(rule.turn);
        rule.StartTimeout(Time.realtimeSinceStartup, timeout, 15);
        rule.PreShot();
        scoreBoard.SetTurn(rule.turn);
        scoreBoard.SetSuit(rule.suitPlayerA);
        scoreBoard.UpdateBalls(rule.pocketed);
        foreach (Player player in players) { player.Ready(); }
        state = State.Aiming;
    }

    void Aiming()
    {
        foreach (Player player in players) { player.RunAiming(); }
        scoreBoard.UpdateTimeout(rule.RemainingTimeout(Time.realtimeSinceStartup), rule.shotTimeoutSeconds);
        // A local shooter times out on the plain countdown. For a remote shooter the lag-adjusted
        // countdown is used, which gives the remote side extra time before the timeout is applied
        // here.
        if (rule.shooter == players[0].self)
        {
            if (rule.RemainingTimeout(Time.realtimeSinceStartup) == 0)
            {
                ApplyTimeout();
                return;
            }
        }
        else
        {
            if (rule.RemainingTimeoutWithLagTime(Time.realtimeSinceStartup) == 0)
            {
                ApplyTimeout();
                return;
            }
        }
    }

    public void ApplyTimeout()
    {
        // The move to Complete happens only when the rule accepts the timeout.
        if (rule.ApplyTimeout(Time.realtimeSinceStartup)) { state = State.Complete; }
    }

    /// <summary>
    /// Subscribed in InitPlayers for Online play; ignored when the id is not the current shooter or
    /// the game has reached EndGame or later.
    /// </summary>
    void OnShotTimeOutRecievedFromRemotePlayer(PlayerId id)
    {
        if (rule.shooter == id && state < State.EndGame)
        {
            ApplyTimeout();
        }
    }

    /// <summary>
    /// Handed to players as a callback. It only stores the shot; the impulse is applied on the next
    /// FixedUpdate, in Shooting.
    /// </summary>
    void Shot(Vector3 impulse, Vector3 spin, bool isRemoteShot = false, Vector3 remoteImpulse = default(Vector3))
    {
        appliedShot = (impulse, spin, isRemoteShot, remoteImpulse);
        state = State.Shooting;
    }

    void Shooting()
    {
        rule.StopTimeout();
        foreach (Player player in players) { player.StopAiming(); }

        // Outside the first LuckyShot shot, the cue ball receives 1.2 times the impulse (for
        // example 100 becomes 120), while players are told the unscaled impulse.
        Vector3 bugFixSpeed = GameData.playMode == PlayMode.LuckyShot && rule.shotNumber == 0 ? appliedShot.impulse : appliedShot.impulse * 1.2f;

        balls[0].ApplyShotImpulse(bugFixSpeed, appliedShot.spin);
        foreach (Player player in players) { player.ShotBegin(appliedShot.impulse, appliedShot.spin); }
        state = State.Simulating;
        // The whole shot is simulated synchronously inside this step, before any replay starts.
        FastForwardSimulation();
    }

    void ShotFinished()
    {
        print("--- Rule begin ---");
        print("Before: " + rule);
        print("Touch: " + balls[0].FirstTouchedBall());
        // The rule works out foul, turn and winner from the first ball the cue ball touched and
        // the balls newly pocketed on this shot.
        rule.Shot(balls[0].FirstTouchedBall(), FindPocketedBalls());
        print("After: " + rule);
        print("--- Rule end   ---");
        foreach (Player player in players) { player.ShotEnd(); }
        state = State.Complete;
    }

    void FastForwardSimulation()
    {
        // A null snapshots value means no recording is pending; Update sets it back to null after
        // a replay. When it is not null, simulation is skipped and only the replay starts.
        if (tracker.snapshots == null)
        {
            tracker.StartRecord();
            float time = 0, fixedDeltaTime = Time.fixedDeltaTime;
            // The loop calls FixedUpdate itself so that Simulating runs after each manual step; it
            // ends when ShotFinished sets Complete.
            while (state == State.Simulating || state == State.Shooting)
            {
                Physics.Simulate(fixedDeltaTime);
                tracker.TakeSnapshot(fixedDeltaTime, false);
                UpdateSimulationTime(time, fixedDeltaTime);
                FixedUpdate();

                // Prevent physics simulation dead loop
                fixedDeltaTime = AdjustedDeltaTime();
                // After 25 seconds of simulated time the loop is cut off with Complete.
                // ShotFinished is not called in that case, so the rule and the players' ShotEnd
                // never see this shot.
                if (time > 25f)
                {
                    print("Too long simulation.");
                    state = State.Complete;
                    break;
                }
                // Time grows by the adjusted step, so the short steps taken near contacts advance
                // simulated time only a little.
                time += fixedDeltaTime;
            }
            tracker.StopRecord();
            tracker.TakeCollisions();
            tracker.TakePockets();
            tracker.SimulationIsDone();
        }

        // Tuning returns without a replay, leaving state as the loop left it.
        if (playMode == PlayMode.Tuning) { return; }
        foreach (Player player in players) { player.AnimateBegin(); }
        // AnimateCue returns the replay length passed to StartReplay. Its callback hides the cue
        // and plays the hit sound at the impulse magnitude divided by 300, so a magnitude of 150
        // gives a volume of 0.5.
        float replayTime = powerSlider.AnimateCue(() =>
        {
            cueStick.Activation(CueStick.States.Deactive);
            Singleton<Sounds>.Instance.PlaySound(AudioClips.CueCollisionStrong, (this.appliedShot.isRemoteShot ? this.appliedShot.remoteImpulse : this.appliedShot.impulse).magnitude / 300f);
        });
        state = State.Animating;
        tracker.StartReplay(replayTime);
    }

    void UpdateSimulationTime(float time, float deltaTime)
    {
        foreach (BallObj ball in balls)
        {
            ball.simulationTime = time;
            ball.simulationDeltaTime = deltaTime;
        }
    }

    /// <summary>
    /// Called from inside the manual simulation loop; the shot ends once every ball is too slow,
    /// after their motion is zeroed.
    /// </summary>
    void Simulating()
    {
        SetBallsPocketTime();
        if (IsBallsTooSlow())
        {
            StopBalls();
            ShotFinished();
        }
    }

    private void Update()
    {
        // Replay advances by real frame time here rather than in FixedUpdate. When it finishes,
        // snapshots is cleared so that the next shot records afresh.
        if (state == State.Animating)
        {
            if (tracker.Replay(Time.deltaTime))
            {
                foreach (Player player in players) { player.AnimateEnd(); }
                tracker.snapshots = null;
                state = State.Complete;
            }
        }
    }

    /// <summary>
    /// Left empty because replay progress is driven from Update.
    /// </summary>
    void Animating()
    {
    }

    void Complete()
    {
        PlayCompleteSounds();
        foreach (Player player in players) { player.Complete(); }
        // The toast key is built from the foul enum's name.
        if (CheckFoul()) { toast.Show($"toast_foul_{rule.foul}".L()); }
        // Play returns to Pending, which checks the players again before Ready; a winner overrides
        // this with EndGame.
        state = State.Pending;
        spinSelector.value = Vector3.zero;
        spinSelector.Minimize();
        if (rule.winner != null) { state = State.EndGame; }
    }

    void PlayCompleteSounds()
    {
        if (rule.winner == null)
        {
            if (CheckFoul()) { Singleton<Sounds>.Instance.PlaySound(AudioClips.Foul, 1f); }
            else if (rule.turn != rule.shooter) { Singleton<Sounds>.Instance.PlaySound(AudioClips.YourTurn, 1f); }
            // The device vibrates only when the turn passes to the local player.
            if (rule.turn != rule.shooter && rule.turn == players[0].self) { Handheld.Vibrate(); }
        }
        else
        {
            if (rule.winner == players[0].self) { Singleton<Sounds>.Instance.PlaySound(AudioClips.WinnerImpact, 1f); }
            else { Singleton<Sounds>.Instance.PlaySound(AudioClips.Lose, 1f); }
        }
    }

    void EndGame()
    {
        // Tuning goes back to Pending so that play continues. Observing restarts from Init, and
        // every other mode goes to DeadEnd, which stops FixedUpdate.
        if (playMode == PlayMode.Tuning) { state = State.Pending; return; }
        if (GameData.playMode == PlayMode.Observing) { state = State.Init; }
        else { state = State.DeadEnd; }
        GameData.endMatchResult = null;
        foreach (Player player in players) { player.EndGame(); }

        SendEndResult();
    }

    async void SendEndResult()
    {
        // Returns when the game was already disposed by ForceQuit or by an earlier result send.
        if (state == State.Disposed) { return; }
        // Modes other than Computer and Online send no server result and go straight back to the
        // menu.
        if (playMode != PlayMode.Computer && playMode != PlayMode.Online) { ForceQuit(); return; }

        EndMatchData args = new EndMatchData
        {
            isWinner = rule.winner == players[0].self,
            selectedBoard = GameData.selectedBoard.id,
            pottes = rule.pocketed.Count(),
            isNPC = playMode == PlayMode.Computer,
            towerType = 0,
        };

        // Awaits the match_end RPC; after it, state becomes Disposed so that nothing else
        // advances.
        var response = await NakamaConnection.Instance.RPC("match_end", args.ToJson());

        state = State.Disposed;
        // A null response leaves endMatchResult null.
        GameData.endMatchResult = response?.Payload.FromJson<MatchResult>();
        Debug.Log(args.ToJson());
        Debug.Log(GameData.endMatchResult.ToJson());
        matchPanel.End(players, args.isWinner);

        var progressStatus = args.isWinner ?
            GAProgressionStatus.Complete :
            GAProgressionStatus.Fail;

        Analytics.Progress(
            (this.playMode == PlayMode.Online || this.playMode == PlayMode.Computer) ? "play" : this.playMode.ToString().ToLower(),
            progressStatus,
            players[0].account.wallet["matchs"],
            this.playMode);
    }

    /// <summary>
    /// Handed to players as their abort callback; the next FixedUpdate then runs EndGame.
    /// </summary>
    void AbortGame()
    {
        state = State.EndGame;
    }

    /// <summary>
    /// True only when every ball, pocketed ones included, reports itself too slow.
    /// </summary>
    bool IsBallsTooSlow()
    {
        foreach (BallObj ball in balls) { if (!ball.IsTooSlow()) { return false; } }
        return true;
    }

    void StopBalls()
    {
        foreach (BallObj ball in balls) { ball.Stop(); }
    }

    void SetBallsPocketTime()
    {
        foreach (BallObj ball in balls) { ball.SetPocketTime(); }
    }

    void ClearBallsTouchAndPocket()
    {
        foreach (BallObj ball in balls)
        {
            ball.ClearTouches();
            ball.ClearPocketTime();
        }
    }

    void LimitBallsZVelocity()
    {
        for (int i = 0; i < balls.Length; i++) { balls[i].LimitZVelocity(); }
    }


    /// <summary>
    /// Holds the balls reported pocketed minus those the rule has already counted. For example, if
    /// 3 balls were pocketed before and ball 5 drops, the result is {5}.
    /// </summary>
    HashSet<Ball> FindPocketedBalls()
    {
        HashSet<Ball> pocketed = new HashSet<Ball>();
        foreach (BallObj ball in balls) { if (ball.IsPocketed()) { pocketed.Add(ball.ball); } }
        pocketed.ExceptWith(rule.pocketed);
        return pocketed;
    }

    /// <summary>
    /// Shrinks the step when the cue ball is about to hit another ball: within 4 radii, and fast
    /// enough to close the gap (range minus 2 radii) in one step. The step then becomes range³ ×
    /// fixedDeltaTime × 0.00001, so a range of 2 with a 0.02 step gives 0.0000016. Once the cue
    /// ball has touched more than one ball, the normal step is used.
    /// </summary>
    float AdjustedDeltaTime()
    {
        if (balls[0].touches.Count > 1) { return Time.fixedDeltaTime; }
        for (int i = 1; i < balls.Length; i++)
        {
            if (!balls[i].IsPocketed())
            {
                float range = Vector3.Distance(balls[0].transform.position, balls[i].transform.position);
                if (range < balls[0].radius * 4 && balls[0].velocity.magnitude * Time.fixedDeltaTime > range - balls[0].radius * 2) { return Mathf.Pow(range, 3) * Time.fixedDeltaTime * 0.00001f; }
            }
        }
        return Time.fixedDeltaTime;
    }

    void InitPlayers()
    {
        players = new Player[2];
        // players[0] is the side whose wallet, wins and turn are treated as local; Tuning and
        // Observing fill it with non-local player types.
        if (playMode == PlayMode.Offline)
        {
            players[0] = gameObject.AddComponent<LocalPlayer>();
            players[1] = gameObject.AddComponent<LocalPlayer>();
        }
        else if (playMode == PlayMode.Computer)
        {
            players[0] = gameObject.AddComponent<LocalPlayer>();
            players[1] = gameObject.AddComponent<BotPlayer>();
        }

        else if (playMode == PlayMode.Tutorial)
        {
            players[0] = gameObject.AddComponent<LocalPlayer>();
            players[1] = gameObject.AddComponent<TutorPlayer>();
        }
        else if (playMode == PlayMode.LuckyShot)
        {
            players[0] = gameObject.AddComponent<LocalPlayer>();
            players[1] = gameObject.AddComponent<GoldenShotPlayer>();
            players[1].GetComponent<GoldenShotPlayer>().SetGoldenPopUp(goldenShotPopUp);
        }
        else if (playMode == PlayMode.Tuning)
        {
            players[0] = gameObject.AddComponent<TunerPlayer>();
            players[1] = gameObject.AddComponent<IdlePlayer>();
        }
        else if (playMode == PlayMode.Online)
        {
            players[0] = gameObject.AddComponent<LocalPlayer>();
            players[1] = gameObject.AddComponent<RemotePlayer>();
            (players[1] as RemotePlayer).onShotTimeOutRecieved += OnShotTimeOutRecievedFromRemotePlayer;
        }

        else if (playMode == PlayMode.Observing)
        {
            players[0] = gameObject.AddComponent<BotPlayer>();
            players[1] = gameObject.AddComponent<BotPlayer>();
        }

        if (playMode == PlayMode.Computer)
        {
            // In Computer mode a board order of 0 forces side A; otherwise the side is a coin
            // flip. Online sides are not set here and are filled in later by AssignPlayerIds
            // during Pending.
            bool selectA = (GameData.selectedBoard.order == 0 || UnityEngine.Random.Range(0f, 1f) > 0.5f);
            players[0].self = selectA ? PlayerId.A : PlayerId.B;
            players[1].self = players[0].self.Value.GetToggle();
        }
        else if (playMode != PlayMode.Online)
        {
            players[0].self = PlayerId.A;
            players[1].self = PlayerId.B;
        }

        // Shared scene objects passed to every player as one untyped array, so this element order
        // is the order players receive.
        object[] args = { cueStick, powerSlider, spinSelector, tracker, scoreBoard, cueStickPanel, networkProblem };
        foreach (Player player in players) { player.Init(this.balls, this.rule, this.Shot, this.AbortGame, args); }
    }

    void InitTable()
    {
        table.Init();
    }

    /// <summary>
    /// When neither side is known, nothing changes and Pending keeps polling.
    /// </summary>
    void AssignPlayerIds()
    {
        if (players[0].self != null && players[1].self == null) { players[1].self = players[0].self.Value.GetToggle(); }
        else if (players[0].self == null && players[1].self != null) { players[0].self = players[1].self.Value.GetToggle(); }
    }

    bool IsPlayerIdsAssigned()
    {
        foreach (Player player in players) { if (player.self == null) { return false; } }
        return true;
    }

    void InitTracker()
    {
        this.tracker = gameObject.GetComponent<Tracker>();
        tracker.Init(this.balls, this.rule);
    }

    void InitPhysics()
    {
        // Physics is stepped by hand in FastForwardSimulation, and transforms are synced
        // explicitly in Ready.
        Physics.autoSimulation = false;
        Physics.autoSyncTransforms = false;
    }

    void InitRule()
    {
        this.rule = new EightRule(Time.realtimeSinceStartup);
    }

    void InitCueStick()
    {
        cueStick.Init(balls[0], rule);
    }

    void RackBalls(int initailPottedCount)
    {
        // rackPositions maps the triangle's slot order to ball indices. Index starts at 1, so slot
        // 0 goes unused and five rows of 1 to 5 balls fill 15 slots.
        int[] rackPositions = { 0, 1, 2, 9, 10, 8, 3, 5, 11, 4, 13, 15, 6, 12, 14, 7 }; // Ref: https://en.wikipedia.org/wiki/Rack_%28sport%29
        float ballGap = 0.3f;
        // The apex gets a random x shift of up to ±2 × ballGap.
        Vector3 start = new Vector3(50 + UnityEngine.Random.Range(-ballGap * 2, ballGap * 2), 0, -3.5f);
        float ballSize = balls[1].radius + ballGap;
        for (int row = 0, index = 1; row < 5; row++)
        {
            // Each row moves along x by ballSize × √3 and starts row × ballSize up, then each ball
            // in it is 2 × ballSize lower, which centres every row. Each ball is also jittered by
            // up to ±ballGap/2.
            Vector3 position = start + new Vector3(row * ballSize * Mathf.Sqrt(3), row * ballSize, 0);
            for (int offset = 0; offset <= row; offset++)
            {
                Vector3 disorder = position;
                disorder.x += UnityEngine.Random.Range(-ballGap / 2, ballGap / 2);
                disorder.y += UnityEngine.Random.Range(-ballGap / 2, ballGap / 2);
                balls[rackPositions[index]].transform.position = disorder;
                position.y -= ballSize * 2;
                index++;
            }
        }

        // Pre-pocketed balls are the first initailPottedCount entries, stacked one diameter apart
        // along y. The count can be at most 12, and BeginGame passes at most 10.
        int[] initialPockedIndices = { 15, 7, 14, 6, 13, 5, 12, 1, 11, 4, 10, 3 };
        for (int i = 0; i < initailPottedCount; i++)
        {
            int index = initialPockedIndices[i];
            balls[index].rigidBody.transform.position = new Vector3(140, -52.8f + i * balls[index].radius * 2, 40);
        }
        balls[0].transform.position = new Vector3(-60, 0, -3.5f);
    }

    bool CheckFoul()
    {
        return rule.foul != EightRule.Foul.Ok;
    }

    /// <summary>
    /// Chat is always sent through players[1], the opponent slot.
    /// </summary>
    public void SendChat(int chatId)
    {
        players[1].SendChat(chatId, 0);

        if (!isChatLoggedInAnalytic)
        {
            isChatLoggedInAnalytic = true;
            AnalyticsController.LogChatSend(chatId);
        }
    }

    public void MainMenu()
    {
        // The decline slot runs Leave and carries the accept text in red, while the accept slot
        // carries the decline text.
        popup.Show(new Data { message = "popup_confirm_message".L(), accept = "button_decline".L(), declineColor = Colors.Red, decline = "button_accept".L(), onDecline = Leave });
    }

    void Leave()
    {
        // If the opponent or its side is unknown, the game quits to the menu. Otherwise the
        // opponent is recorded as winner and the result is sent, so leaving counts as a loss.
        if (players[1] == null || players[1].self == null) { ForceQuit(); return; }
        state = State.DeadEnd;
        rule.winner = players[1].self;
        players[1].EndGame();
        SendEndResult();
    }

    public void ForceQuit()
    {
        // Disposed makes any later SendEndResult return early.
        state = State.Disposed;
        SceneManager.LoadScene("Menu");
    }
}
