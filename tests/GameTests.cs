/*
 * End-to-end tests that start the game from its splash screen against a local server, either the
 * shared fixture's or one a test starts itself. They steer the game through UI object paths with
 * Play and Commands, then check what the screens, the rule and the server report. Each test signs
 * in at a chosen tutorial step and opens a card. It then plays with PlayUntil, which taps mentor
 * tips away and shoots on the player's turns until a condition holds. Private fields and methods
 * are reached through Build.Get or reflection.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Nakama.TinyJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which these need since each restarts the
/// same scenes, Prefs and GameData statics.
/// </summary>
[Collection("server")]
public class GameTests
{
    readonly string server;
    public GameTests(ServerFixture fixture) { server = fixture.Server.Url; }

    /// <summary>
    /// The Game object is looked up afresh on each read, so it is null between matches; Leave and
    /// StartOwnMode wait on exactly that.
    /// </summary>
    static Game Game => UnityEngine.Object.FindObjectOfType<Game>();
    static EightRule Rule => Build.Get<EightRule>(Game, "rule");
    /// <summary>
    /// The game's private state as text, such as "Aiming", "Simulating", "Animating" or "Pending".
    /// </summary>
    static string State => Build.Get<object>(Game, "state").ToString();
    /// <summary>
    /// Aiming alone does not mark the player's own turn, since StartOwnMode also sees it with B
    /// shooting. The power slider must also take input.
    /// </summary>
    static bool MyTurn => State == "Aiming" && Play.Get<Slider>("UI/powerSlider/slider").interactable;

    /// <summary>A player who has come this far in the tutorials signs in and sees the main page.</summary>
    void SignIn(int tutorStep, params (string, string)[] options) => SignIn(server, tutorStep, options);

    static void SignIn(string server, int tutorStep, params (string, string)[] options)
    {
        Play.Start("SplashScreen", server, options);
        // In these tests the step decides where the boards card leads: 0 into the tutorial, 12
        // straight into a computer match, 20 to the board list.
        Prefs.tutorStep = tutorStep;
        Prefs.SetBool("terms", true);
        Play.Until(() => Play.Active("UI/MainPanel/swiper/scrollHolder/boards"), what: "the main page");
    }

    static void Card(string id)
    {
        Play.Click($"UI/MainPanel/swiper/scrollHolder/{id}/button");
    }

    /// <summary>Pulls the power slider to <paramref name="power"/> and lets go, as the slider's pointer-up does.</summary>
    static void Shoot(float power)
    {
        // Invariant culture keeps a decimal point in the command text, so 0.3 is sent as "0.3"
        // even under a locale that writes "0,3".
        Play.Call("UI/powerSlider/slider Slider.set_value " + power.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Play.Call("UI/powerSlider PowerSlider.MouseUp");
    }

    /// <summary>Plays on (shooting on the player's turns, tapping the mentor's tips away) until the condition holds.</summary>
    static void PlayUntil(System.Func<bool> done, float seconds, string what)
    {
        Play.Until(() =>
        {
            // A tip is tapped away before the condition is checked, so a tip that appears on the
            // player's turn cannot stall the loop.
            if (Play.Active("UI/Mentor")) Play.Call("UI/Mentor Mentor.Tap");
            if (done()) return true;
            // Each of the player's turns is played at power 0.3 along whatever aim the cue already
            // has, just to move the match on.
            if (MyTurn) Shoot(0.3f);
            return false;
        }, seconds, what);
    }

    static void Board(string id)
    {
        Play.Until(() => Play.Active($"UI/BoardPanel/swiper/scrollHolder/{id}"), what: "the board cards");
        Play.Click($"UI/BoardPanel/swiper/scrollHolder/{id}/button");
        Play.Click($"UI/BoardPanel/swiper/scrollHolder/{id}/button");
    }

    [Fact]
    public void BoardsShowTheirTermsAndThePracticeTablePlaysTheComputer()
    {
        SignIn(20);
        Card("boards");
        // The main cards must close first, or the board panel's paths are not there to click.
        Play.Until(() => !Play.Active("UI/MainPanel/swiper"), what: "the main cards to close");
        Board("board_0");
        // While board 0's match loads, the other cards are read: board 1 with cost 50 and goal
        // progress 0 / 100, and board 2 locked until 100.
        Assert.Equal("Park Table", Play.Text("UI/BoardPanel/swiper/scrollHolder/board_1/titleText"));
        Assert.Equal("50", Play.Text("UI/BoardPanel/swiper/scrollHolder/board_1/costText"));
        Assert.Equal("0 / 100", Play.Text("UI/BoardPanel/swiper/scrollHolder/board_1/goalProgressText"));
        Assert.True(Play.Active("UI/BoardPanel/swiper/scrollHolder/board_2/lockSign"));
        Assert.Equal("100", Play.Text("UI/BoardPanel/swiper/scrollHolder/board_2/unlockAt"));
        Assert.False(Play.Active("UI/BoardPanel/swiper/scrollHolder/board_1/lockSign"));
        // The opponent named Coach and the Computer play mode show that board 0 plays against the
        // computer.
        Play.Until(() => Game != null && Play.Text("UI/scoreBoard/side1/nameText") == "Coach", what: "the match against the coach");
        Assert.Equal(PlayMode.Computer, GameData.playMode);
    }

    [Fact]
    public void ABoardBeyondTheWalletOffersCoinsFromTheShop()
    {
        // A server of its own whose data raises board 1's coin cost to 600, more than a new player
        // holds, as the popup then expects.
        using var rich = new Server("--data", Server.Data("dear-board", config => config["boards"]["items"]["board_1"]["cost"]["coin"] = 600));
        Play.Start("SplashScreen", rich.Url);
        Prefs.tutorStep = 20;
        Prefs.SetBool("terms", true);
        Play.Until(() => Play.Active("UI/MainPanel/swiper/scrollHolder/boards"), what: "the main page");
        Card("boards");
        Board("board_1");
        Play.Until(() => Play.Active("UI/SimplePopup(Clone)"), what: "the coins popup");
        Assert.Equal("You don't have enough coins for this table.", Play.Text("UI/SimplePopup(Clone)/messageText"));
        // Declining the coins popup is what leads on to the shop here.
        Play.Call("UI/SimplePopup(Clone) Popup.OnDecline");
        Play.Until(() => Play.Active("UI/ShopPanel") && !Play.Active("UI/BoardPanel"), what: "the shop");
    }

    [Fact]
    public void ComputerMatchPlaysTurnsAndLeavingLosesTheBoardsCost()
    {
        SignIn(12);
        Card("boards");
        var shooters = new HashSet<PlayerId>();
        // Shooters are sampled only while a shot is simulated or animated. Seeing both A and B,
        // and then the turn back with the player, means the computer has shot at least once.
        PlayUntil(() => { if (State == "Simulating" || State == "Animating") shooters.Add(Rule.shooter); return shooters.Count == 2 && MyTurn; }, 60, "the computer's shot and my turn again");
        Assert.Equal("Guest", Play.Text("UI/scoreBoard/side0/nameText"));

        Play.Click("UI/MenuButton");
        Play.Until(() => Play.Active("UI/popup"), what: "the confirmation");
        Play.Call("UI/popup Popup.OnDecline");
        Play.Until(() => Play.Active("UI/matchPanel/resultGroup"), what: "the result");
        Assert.Equal("You lost.", Play.Text("UI/matchPanel/resultText"));
        // 450 is the new player's coins less board 1's cost of 50 shown in the first test, so
        // leaving counted as a paid loss.
        Play.Until(() => Play.Active("UI/MainPanel") && Play.Text("UI/Header/coinIndicator/valueText") == "450", what: "the menu with the cost paid");
        // The RPC task is polled by Play.Until while frames keep running. The stored record must
        // then show exactly one loss on board_1.
        var records = NakamaConnection.Instance.RPC("board_records_get", "");
        Play.Until(() => records.IsCompleted);
        Assert.Equal(1, records.GetAwaiter().GetResult().Payload.FromJson<Dictionary<string, BoardRecord>>()["board_1"].lose);
    }

    [Fact]
    public void ANewPlayersSuitTipGoesOnToAimingAfterOneTap()
    {
        SignIn(12);
        Card("boards");
        Play.Until(() =>
        {
            // The loop stops as soon as the suit tip shows and before it is tapped; until then
            // shots at 0.8 try to get a ball down and a suit assigned.
            if (Play.Active("UI/Mentor") && Play.Text("UI/Mentor/messageText").StartsWith("You have the ")) return true;
            if (Play.Active("UI/Mentor")) Play.Call("UI/Mentor Mentor.Tap");
            if (MyTurn) Shoot(0.8f);
            return false;
        }, 90, "the suit tip");
        // After a second of play a single tap must close the tip and leave the game aiming.
        Play.Run(1);
        Play.Call("UI/Mentor Mentor.Tap");
        Assert.False(Play.Active("UI/Mentor"));
        Assert.Equal("Aiming", State);
    }

    [Fact]
    public void AHardBreakKeepsTheBallsOnTheTableOffItsCushions()
    {
        // On the practice table the player always breaks.
        SignIn(20);
        Card("boards");
        Board("board_0");
        PlayUntil(() => MyTurn, 30, "the break");
        Assert.Equal(0, Rule.shotNumber);
        Shoot(1);
        PlayUntil(() => Rule.shotNumber == 1 && State == "Aiming", 30, "the next turn");
        // The full-power break must reach a cushion, as the Tracker's collisions show, yet leave
        // every ball still in play within ±112 by ±56, which the assertion takes as the table's
        // bounds.
        Assert.Contains(Game.GetComponent<Tracker>().collidedBalls, c => c.type == BallCollision.Type.Cushion);
        Assert.All(Build.Get<BallObj[]>(Game, "balls").Where(b => !b.IsPocketed()).Select(b => b.transform.position),
            p => Assert.True(Mathf.Abs(p.x) <= 112 && Mathf.Abs(p.y) <= 56, p + " is off the table"));
    }

    [Fact]
    public void TheBotBanksABallOffTheCushionOnlyWhereItsWayThereIsFree()
    {
        SignIn(12);
        Card("boards");
        PlayUntil(() => MyTurn, 30, "a turn");
        var brain = UnityEngine.Object.FindObjectOfType<BotBrain>();
        var balls = Build.Get<BallObj[]>(Game, "balls");
        var topMiddle = Build.Get<List<HolePoints>>(brain, "holesPoints").First(h => h.fromFront.parent.name == "Hole1");
        // The 1 ball banks off the bottom cushion into the top middle hole: the 2 ball on its way to the cushion stops the shot, beside that way it does not.
        List<ShotDetails> Bank(Vector3 two)
        {
            // Balls 3 to 15 are parked in a column at x = −100, from y = −27 (ball 3) to y = 45
            // (ball 15), well away from the shot.
            for (var i = 3; i < 16; i++) balls[i].transform.position = new Vector3(-100, -45 + 6 * i, -3.5f);
            (balls[0].transform.position, balls[1].transform.position, balls[2].transform.position) = (new Vector3(45, -10, -3.5f), new Vector3(40, -30, -3.5f), two);
            // BallWallShoot is private, so it is invoked by reflection on the live BotBrain
            // against the top middle hole's points; a null list means no bank shot was found.
            return (List<ShotDetails>)typeof(BotBrain).GetMethod("BallWallShoot", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(brain, new object[] { balls[1], topMiddle });
        }
        // At (36.3, −43) the 2 ball sits on the 1 ball's way to the bottom cushion and no shot
        // comes back; at (48, −44) it stands beside that way and a shot does.
        Assert.Null(Bank(new Vector3(36.3f, -43, -3.5f)));
        Assert.NotNull(Bank(new Vector3(48, -44, -3.5f)));
    }

    [Fact]
    public void ASoftShotRollingBesideBallsIsSimulatedAtOnce()
    {
        SignIn(12);
        Card("boards");
        PlayUntil(() => MyTurn, 30, "a turn");
        // The cue ball, from mid-table, rolls to rest along a row of four balls six to its side; the rest stand behind it.
        var balls = Build.Get<BallObj[]>(Game, "balls").Where(b => !b.IsPocketed()).ToList();
        balls[0].transform.position = new Vector3(0, 0, -3.5f);
        Play.Run(0.1f);
        var along = Play.Get<CueStick>("CueStick").CueDirection;
        // across is along turned a quarter turn in the table plane. Balls 1 to 4 sit 8, 16, 24 and
        // 32 along and 6 across. The rest sit behind at −30 or −20 along, spread across by 7 per
        // pair from −28: ball 5 at (−30, −14), ball 6 at (−20, −7).
        var across = new Vector3(-along.y, along.x, 0);
        for (var i = 1; i < balls.Count; i++)
            balls[i].transform.position = balls[0].transform.position + (i <= 4 ? along * 8 * i + across * 6 : along * (i % 2 == 0 ? -20 : -30) + across * (7 * (i / 2) - 28));
        var clock = System.Diagnostics.Stopwatch.StartNew();
        Shoot(0.06f);
        Play.Until(() => State == "Animating", what: "the shot's replay");
        // The soft shot at 0.06 must reach its replay within two real seconds, which is the test's
        // measure of "at once".
        Assert.True(clock.Elapsed.TotalSeconds < 2, "the shot took " + clock.Elapsed);
    }

    [Fact]
    public void ACueBallLetGoWhileItsHandIsOffStaysPutWhenTheHandComesBack()
    {
        SignIn(12);
        Card("boards");
        PlayUntil(() => MyTurn, 30, "a turn");
        // The cue ball in hand is picked up, the hand is taken away (as the next turn does) and the ball let go; the hand comes back.
        var cueBall = Play.Find("Cue").transform;
        Play.Call("DraggableObject DraggableObject.Movable Full");
        Commands.Run("mouse @Cue down");
        Play.Run(0.1f);
        Play.Call("DraggableObject DraggableObject.Movable Disable");
        Commands.Run("mouse @Cue up");
        Play.Run(0.1f);
        Play.Call("DraggableObject DraggableObject.Movable Full");
        // The position is taken only after the hand is back; a mouse move with no press must then
        // leave the ball where it is.
        var at = cueBall.position;
        Commands.Run("mouse 100 100 move");
        Play.Run(0.1f);
        Assert.Equal(at, cueBall.position);
    }

    [Fact]
    public void LeavingAfterTheServerIsGoneStillShowsTheResult()
    {
        // A server of its own, so disposing of it mid-match leaves the shared fixture running for
        // the other tests.
        using var gone = new Server();
        SignIn(gone.Url, 12);
        Card("boards");
        PlayUntil(() => MyTurn, 30, "a turn");
        gone.Dispose();
        Play.Click("UI/MenuButton");
        Play.Until(() => Play.Active("UI/popup"), what: "the confirmation");
        Play.Call("UI/popup Popup.OnDecline");
        Play.Until(() => Play.Active("UI/matchPanel/resultGroup"), what: "the result");
        Assert.Equal("You lost.", Play.Text("UI/matchPanel/resultText"));
    }

    /// <summary>Back to the menu from the table: the menu button, then the confirmation's leave.</summary>
    static void Leave()
    {
        Play.Click("UI/MenuButton");
        Play.Until(() => Play.Active("UI/popup"), what: "the confirmation");
        Play.Call("UI/popup Popup.OnDecline");
        // Up to 30 seconds for the Game object to be gone and the main panel shown, which is the
        // end of the scene change.
        Play.Until(() => Game == null && Play.Active("UI/MainPanel"), 30, "the menu again");
    }

    [Fact]
    public void PracticeGivesTwoPlayersOnTheDeviceTurnAbout()
    {
        SignIn(20);
        Card("tutorials");
        var shooters = new List<PlayerId>();
        // At most one shooter is recorded per shot number, since an entry is added only while the
        // list is shorter than shotNumber + 1. B must be among them by shot 2.
        PlayUntil(() => { if (State == "Simulating" || State == "Animating") { if (shooters.Count < Rule.shotNumber + 1) shooters.Add(Rule.shooter); } return Rule?.shotNumber >= 2 && MyTurn; }, 40, "two shots");
        Assert.Equal(PlayMode.Offline, GameData.playMode);
        // Both sides show generic local names, and every player is a LocalPlayer, so the two turns
        // are taken on the one device.
        Assert.Equal(new[] { "Player 1", "Player 2" }, new[] { Play.Text("UI/scoreBoard/side0/nameText"), Play.Text("UI/scoreBoard/side1/nameText") });
        Assert.All(Build.Get<Player[]>(Game, "players"), p => Assert.IsType<LocalPlayer>(p));
        Assert.Contains(PlayerId.B, shooters);
        Assert.Equal(15, Build.Get<KdTree<BallObj>>(Play.Get<DraggableObject>("DraggableObject"), "ballsTree").Count);
        Leave();
    }

    [Fact]
    public void AToastOrTooltipShowsAgainTheMessageItShowedBeforeItWasHidden()
    {
        SignIn(20);
        Card("tutorials");
        Play.Until(() => State == "Aiming", what: "the practice table");
        var toast = Play.Get<Toast>("UI/toast");
        // Show, Hide, then Show with the same text: the second Show must make the toast visible
        // again even though its message did not change.
        toast.Show("toast_turn".L());
        toast.Hide();
        toast.Show("toast_turn".L());
        Assert.True(toast.gameObject.activeSelf);

        var tip = Build.Get<List<Tooltip>>(Build.Get<Player[]>(Game, "players")[0], "tooltip")[0];
        tip.Show("tutor_tooltip_1".L(), Vector3.zero);
        tip.Hide();
        tip.Show("tutor_tooltip_1".L(), Vector3.zero);
        Assert.True(Build.Get<RTLTMPro.RTLTextMeshPro>(tip, "textDisplay").gameObject.activeInHierarchy);
        var emoji = new Sprite { name = "emoji" };
        // The same check for the image side: the same emoji is shown again after an animation in
        // between, and the image must be visible.
        tip.Show(emoji, Vector3.zero);
        tip.ShowAnimation(0, Vector3.zero);
        tip.Show(emoji, Vector3.zero);
        Assert.True(Build.Get<Image>(tip, "imageDisplay").gameObject.activeInHierarchy);
    }

    [Fact]
    public void TheTutorialWalksTheNewPlayerToAPocketedBall()
    {
        SignIn(0);
        Card("boards");
        Play.Until(() => Play.Text("UI/Mentor/messageText") == "Let's learn how to play.", what: "the mentor");
        Assert.Equal(PlayMode.Tutorial, GameData.playMode);
        Assert.False(Play.Active("UI/MenuButton"));
        Assert.Equal(2, Prefs.tutorStep);
        Play.Call("UI/Mentor Mentor.Tap");
        Play.Until(() => Play.Text("UI/HintOverlay/messageText") == "Drag to aim the cue.", what: "the hint");
        Play.Until(() => Prefs.tutorStep == 4, what: "the cue handed to the player");
        Assert.False(Play.Active("UI/powerSlider"));

        // A tap on the ball aims the cue at it; holding the cue there finds the ball and hands over the power slider.
        foreach (var step in new[] { "down", "up", "wait", "down", "wait", "up" })
            if (step == "wait") Play.Run(0.5f); else Commands.Run("mouse @S2 " + step);
        Play.Until(() => Play.Active("UI/powerSlider") && Prefs.tutorStep == 5, what: "the power slider");

        // Pocketing the single ball ends the tutorial with the request for a computer match.
        Play.Call("UI/powerSlider/slider Slider.set_value 0.5");
        Play.Call("UI/powerSlider PowerSlider.MouseUp");
        Play.Until(() => Play.Text("UI/Mentor/messageText") == "Well done! You are ready to play.", what: "the mentor's end");
        Play.Call("UI/Mentor Mentor.Tap");
        Play.Until(() => GameData.playMode == PlayMode.Computer && State == "Aiming", what: "the computer match");
    }

    /// <summary>The developer's start: after a match that set a board (and a bot), the Menu's Global loads the Game scene in the host's own play mode.</summary>
    void StartOwnMode(string mode, string card)
    {
        // Boards are entered from step 12, which leads into a computer match with a bot, and
        // tutorials from step 20. The play-mode option names the mode the Game scene is to start
        // in.
        SignIn(card == "boards" ? 12 : 20, ("play-mode", mode));
        Card(card);
        Play.Until(() => MyTurn || State == "Aiming" && Rule.shooter == PlayerId.B, 30, "a turn");
        Leave();
        // Global.Start is called again by hand. The Game scene must then come up with no play mode
        // set in GameData and its state Pending.
        Play.Call("Global Global.Start");
        Play.Until(() => Game != null && GameData.playMode == null && State == "Pending", what: "the Game scene in its own mode");
    }

    [Fact]
    public void ObservingLetsTwoBotsPlayEachOther()
    {
        StartOwnMode("Observing", "boards");
        Assert.All(Build.Get<Player[]>(Game, "players"), p => Assert.IsType<BotPlayer>(p));
        Play.Until(() => Rule.shotNumber >= 2, 40, "the bots' shots");
    }

    [Fact]
    public void TuningWritesASampleAndLogsEachGeneration()
    {
        // Tuning writes fitness.txt and tuning.json to the working directory. The test therefore
        // switches to a fresh temp folder and restores the old directory in finally, even when an
        // assertion fails.
        var folder = Path.Combine(Path.GetTempPath(), "pool-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var before = Environment.CurrentDirectory;
        Environment.CurrentDirectory = folder;
        try
        {
            StartOwnMode("Tuning", "tutorials");
            Play.Until(() => File.Exists("fitness.txt") && File.ReadAllText("fitness.txt").Contains("A generation is evaluated"), what: "a generation");
            Assert.Contains("\"Cue\"", File.ReadAllText("tuning.json"));
            // The log must carry the sample's ball mass as written, 1.701.
            Assert.Contains("ball mass : 1.701", File.ReadAllText("fitness.txt"));
            // The sample's expected points lie off the paths the shot takes: an error, not zero.
            Assert.InRange(float.Parse(Regex.Match(File.ReadAllText("fitness.txt"), @"fitness : ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture), 1, 10000);
        }
        finally { Environment.CurrentDirectory = before; }
    }
}
