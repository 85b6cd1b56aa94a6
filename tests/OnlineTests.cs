// Online play: matches between two devices through NakamaSocket and the server stand-in, and the
// fallback to a computer match when no one comes.
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests share the "server" collection's fixture and run one at a time, which the static state they
/// change (the connection instance, GameData, the device id) depends on.
/// </summary>
[Collection("server")]
public class OnlineTests
{
    readonly string server;
    public OnlineTests(ServerFixture fixture) { server = fixture.Server.Url; }

    /// <summary>
    /// The static "instance" field of Singleton&lt;NakamaConnection&gt;, read and written by
    /// reflection to choose which connection the game's code finds.
    /// </summary>
    static readonly FieldInfo current = typeof(Singleton<NakamaConnection>).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);

    /// <summary>Another device signed in on a connection of its own; the connection the game's code finds stays as it was
    /// (a socket keeps the one found when it connects: <see cref="Connect"/>).</summary>
    static NakamaConnection SignIn(string url, string device)
    {
        // The field is emptied while the component is added, so the new connection is created as
        // if none existed; the old value goes back right after.
        var before = current.GetValue(null);
        current.SetValue(null, null);
        var connection = new GameObject(device).AddComponent<NakamaConnection>();
        current.SetValue(null, before);
        // Each device name becomes the device id the new connection signs in with; callers add a
        // new Guid, so every sign-in is a new account.
        SystemInfo.deviceUniqueIdentifier = device;
        var uri = new Uri(url);
        connection.configs = new Configs { scheme = uri.Scheme, host = uri.Host, port = uri.Port, serverKey = "defaultkey", timezone = "UTC", location = "US" };
        var connected = false;
        // Subscribed before Connect so the event cannot fire unseen; the returned task is dropped
        // and completion is seen through the flag.
        connection.OnConnect += _ => connected = true;
        _ = connection.Connect();
        Play.Until(() => connected, what: device + " to sign in");
        // Only when no board was chosen yet: board_1 from the remote config, so sockets started
        // outside the boards page still have a board.
        GameData.selectedBoard ??= connection.remoteConfigs.boards.items["board_1"];
        return connection;
    }

    /// <summary>A socket of that device's, connected and searching.</summary>
    static NakamaSocket Connect(NakamaConnection connection, string name)
    {
        var before = current.GetValue(null);
        // The socket keeps the connection it finds when it connects, so the swap covers only its
        // creation and Connect before the previous value returns.
        current.SetValue(null, connection);
        var socket = new GameObject(name).AddComponent<NakamaSocket>();
        socket.Connect();
        current.SetValue(null, before);
        return socket;
    }

    /// <summary>This device, past the tutorials, on the boards page.</summary>
    static void Boards(string url)
    {
        Play.Start("SplashScreen", url);
        // Written after the start; 30 skips the tutorials so the main page comes up.
        Prefs.tutorStep = 30;
        Play.Until(() => Play.Active("UI/MainPanel/swiper/scrollHolder/boards"), what: "the main page");
        Play.Click("UI/MainPanel/swiper/scrollHolder/boards/button");
        Play.Until(() => Play.Active("UI/BoardPanel/swiper/scrollHolder/board_1"), what: "the boards");
    }

    static void Empty(string url)
    {
        // A scene whose setup does nothing, so the game's own pages are not loaded and only the
        // devices made by SignIn act.
        Engine.RegisterScene("Empty", () => { });
        Play.Start("Empty", url);
    }

    /// <summary>Two devices signed in, searching by this friendly secret (0: by rank) once connected; the game's code finds a's connection.</summary>
    (NakamaConnection a, NakamaConnection b) Two(uint friendlySecret)
    {
        Empty(server);
        // Set before either device connects, since their sockets search by the secret found in
        // GameData.
        GameData.friendlySecret = friendlySecret;
        var b = SignIn(server, "online-b-" + Guid.NewGuid().ToString("N"));
        var a = SignIn(server, "online-a-" + Guid.NewGuid().ToString("N"));
        // SignIn restores the field, so a is set here by hand; the order of the two sign-ins has
        // no effect on it.
        current.SetValue(null, a);
        return (a, b);
    }

    [Fact]
    public void ADroppedSocketConnectsAgainRejoinsItsMatchAndResendsItsLastPacket()
    {
        var (a, b) = Two(0);
        int? turnA = null, turnB = null;
        var socketB = Connect(b, "socketB");
        socketB.OnMatch += t => turnB = t;
        var socketA = Connect(a, "socketA");
        socketA.OnMatch += t => turnA = t;
        // Secret 0 matches the two by rank.
        Play.Until(() => turnA != null && turnB != null, what: "both sides matched");
        var acks = new List<int>();
        socketB.OnShotAck += s => acks.Add(s.shotNumber);
        socketA.SendShotAckData(new ShotAckData { shotNumber = 3 });
        Play.Until(() => acks.Count == 1, what: "the ack before the drop");

        // The underlying socket and the joined match are kept first, so a rejoin shows as a
        // different match object.
        var (dropped, joined) = (Build.Get<Nakama.ISocket>(socketA, "socket"), socketA.match);
        dropped.CloseAsync();
        // The ack count reaching 2 means the packet sent before the drop (shot 3) arrived again
        // without a new send.
        Play.Until(() => socketA.match != joined && socketA.IsConnected && acks.Count == 2, what: "the match rejoined and the last packet resent");
        socketA.SendShotAckData(new ShotAckData { shotNumber = 4 });
        Play.Until(() => acks.Count == 3, what: "the other side reached after the rejoin");
        // 3 before the drop, 3 again from the resend, 4 after the rejoin.
        Assert.Equal(new[] { 3, 3, 4 }, acks);
    }

    [Fact]
    public void ASocketDroppedWhileSearchingByAFriendsSecretSearchesAgain()
    {
        // A random secret of 10000 or more, so searches left on the shared server by other tests
        // cannot match it.
        var (a, b) = Two((uint)System.Random.Shared.Next(10000, int.MaxValue));
        int? turnA = null, turnB = null;
        var socketA = Connect(a, "socketA");
        socketA.OnMatch += t => turnA = t;
        // The drop must happen mid-search, so the test waits for a's matchmaker ticket.
        Play.Until(() => Build.Get<Nakama.IMatchmakerTicket>(socketA, "matchmakerTicket") != null, what: "the search");

        var dropped = Build.Get<Nakama.ISocket>(socketA, "socket");
        dropped.CloseAsync();
        // b connects only after this, so the match can form only if a searched again on its new
        // socket.
        Play.Until(() => Build.Get<Nakama.ISocket>(socketA, "socket") != dropped && socketA.IsConnected, what: "the socket connected again");
        var socketB = Connect(b, "socketB");
        socketB.OnMatch += t => turnB = t;
        Play.Until(() => turnA != null && turnB != null, what: "both sides matched by the secret");
    }

    /// <summary>
    /// Waits on the first NakamaSocket found, which here is the game's own.
    /// </summary>
    static void Searching() => Play.Until(() => Build.Get<Nakama.IMatchmakerTicket>(UnityEngine.Object.FindObjectOfType<NakamaSocket>(), "matchmakerTicket") != null, what: "the search");

    static Game Game => UnityEngine.Object.FindObjectOfType<Game>();
    static EightRule Rule => Build.Get<EightRule>(Game, "rule");
    /// <summary>
    /// The state is compared by its name; true only while waiting to aim and the rule names this
    /// shooter.
    /// </summary>
    static bool Aiming(PlayerId shooter) => Build.Get<object>(Game, "state").ToString() == "Aiming" && Rule.shooter == shooter;

    /// <summary>
    /// The last shot and ack the other device received in Break; SendShot replays the shot with its
    /// rule as the test has changed it.
    /// </summary>
    ShotData shot;
    ShotAckData ack;

    /// <summary>This device matched on board_1 with another device, which receives the break and acks it.</summary>
    NakamaSocket Break()
    {
        Boards(server);
        Play.Click("UI/BoardPanel/swiper/scrollHolder/board_1/button");
        Searching();
        // The other device signs in and connects only once this device is searching, so the two
        // match each other and this device plays as A.
        var other = Connect(SignIn(server, "online-other-" + Guid.NewGuid().ToString("N")), "other");
        other.OnShot += s => shot = s;
        other.OnShotAck += s => ack = s;
        Play.Until(() => Aiming(PlayerId.A) && Play.Get<UnityEngine.UI.Slider>("UI/powerSlider/slider").interactable, what: "the break");
        // Setting the slider and releasing it fires the break; the other side then acks the same
        // shot number to hand the turn to B.
        Play.Call("UI/powerSlider/slider Slider.set_value 0.08");
        Play.Call("UI/powerSlider PowerSlider.MouseUp");
        Play.Until(() => shot != null, what: "the shot on the other side");
        other.SendShotAckData(new ShotAckData { shotNumber = shot.shotNumber });
        Play.Until(() => Aiming(PlayerId.B), what: "the other's turn");
        return other;
    }

    /// <summary>The break's replay, sent by the other device as its shot <paramref name="number"/> under the break's rule as the test has set it.</summary>
    void SendShot(NakamaSocket other, int number) =>
        other.SendShots(new ShotData { shotNumber = number, impulse = shot.impulse, rule = shot.rule, snapshots = shot.snapshots, collisions = new(), pocketeds = new() });

    [Fact]
    public void AnOnlineMatchSendsAndReplaysShotsAndChatAndLeavingEndsItOnTheOtherSide()
    {
        var other = Break();
        int? chat = null;
        PlayerId? end = null;
        other.OnChat += c => chat = c;
        other.OnEnd += w => end = w;
        Assert.Equal(1, other.turn);
        // The break is shot number 0 and carries 16 snapshots; its rule already counts one shot.
        Assert.Equal((0, 1, 16), (shot.shotNumber, shot.rule.shotNumber, shot.snapshots.Length));
        Assert.Equal(PlayerId.B, shot.rule.turn);

        (shot.rule.shooter, shot.rule.turn, shot.rule.shotNumber) = (PlayerId.B, PlayerId.A, 2);
        SendShot(other, 1);
        // This device replays it, acks shot 1 and is back to aiming.
        Play.Until(() => ack?.shotNumber == 1 && Aiming(PlayerId.A), what: "the replay and its ack");

        other.SendChat(5);
        // Chat 5 arriving plays the emoji_5 animation on some skeleton graphic.
        Play.Until(() => UnityEngine.Object.FindObjectsOfType<Spine.Unity.SkeletonGraphic>().Any(g => g.AnimationState.GetCurrent(0)?.Animation.Name == "emoji_5"), what: "the other's emoji");
        Play.Click("UI/ChatPanel/emoji3");
        Play.Until(() => chat == 3, what: "the emoji on the other side");

        Play.Click("UI/MenuButton");
        Play.Until(() => Play.Active("UI/popup"), what: "the confirmation");
        // Declining the menu's popup leaves the match; the other side's end names B, the other
        // device, and this side shows the loss.
        Play.Call("UI/popup Popup.OnDecline");
        Play.Until(() => end != null && Play.Active("UI/matchPanel/resultGroup"), what: "the end on both sides");
        Assert.Equal(PlayerId.B, end);
        Assert.Equal("You lost.", Play.Text("UI/matchPanel/resultText"));
    }

    [Fact]
    public void AShotThatArrivesWhileANewPlayerReadsTheSuitTipIsReplayedOnceItIsTapped()
    {
        var other = Break();
        // The other pots a ball, the suits are set and the other shoots again while the tip still shows.
        (shot.rule.shooter, shot.rule.turn, shot.rule.shotNumber, shot.rule.suitPlayerA, shot.rule.foul) = (PlayerId.B, PlayerId.B, 2, Suit.Solid, EightRule.Foul.Ok);
        SendShot(other, 1);
        Play.Until(() => ack?.shotNumber == 1 && Play.Active("UI/Mentor") && Play.Text("UI/Mentor/messageText").StartsWith("You have the "), what: "the suit tip");
        (shot.rule.turn, shot.rule.shotNumber) = (PlayerId.A, 3);
        SendShot(other, 2);
        // While the tip shows, the next shot (A's turn, rule shot 3) waits in the remote player's
        // buffer unplayed.
        Play.Until(() => Build.Get<ShotData>(UnityEngine.Object.FindObjectOfType<RemotePlayer>(), "bufferedShotData") != null, what: "the next shot");
        Play.Call("UI/Mentor Mentor.Tap");
        // Tapping the tip replays the buffered shot and acks it as shot 2.
        Play.Until(() => ack.shotNumber == 2 && Aiming(PlayerId.A), what: "the replay and its ack");
    }

    [Fact]
    public void AWinWhenTheOtherGivesUpPaysThePrizesAndTheBoardsGoalPrizePopsUpInTheMenu()
    {
        // The test's own server, with board_1's goalPrizes length set to 10, so the board's prize
        // popup follows this single win.
        using var shortGoal = new Server("--data", Server.Data("short-goal", config => config["boards"]["items"]["board_1"]["goalPrizes"]["length"] = 10));
        Boards(shortGoal.Url);
        Play.Click("UI/BoardPanel/swiper/scrollHolder/board_1/button");
        Searching();
        var other = Connect(SignIn(shortGoal.Url, "online-other-" + Guid.NewGuid().ToString("N")), "other");
        Play.Until(() => Aiming(PlayerId.A), what: "the break");
        // The other device ends the match with A, this device, as the winner.
        other.RequestEnd(PlayerId.A);
        Play.Until(() => Play.Active("UI/matchPanel/resultGroup"), what: "the result");
        Assert.Equal("You won!", Play.Text("UI/matchPanel/resultText"));
        Play.Until(() => Play.Active("UI/BoardPrizePopup(Clone)"), what: "the board's prize");
        // 500 − the board's cost 50 + its win prize 100 + the daily tower's first step 50.
        Play.Until(() => Play.Text("UI/Header/coinIndicator/valueText") == "600", what: "the wallet with the prizes and the cost paid");
        Assert.Equal(1, NakamaConnection.Instance.account.wallet["inv_genielamp"]);
    }

    [Fact]
    public void AFriendInvitedFromTheFriendsPageGetsTheInvitersNameAndSecretAndIsMatchedByIt()
    {
        Play.Start("SplashScreen", server);
        Prefs.tutorStep = 30;
        Play.Until(() => Play.Active("UI/MainPanel") && NakamaConnection.Instance.account != null, what: "the main page");
        var me = NakamaConnection.Instance;
        var friend = SignIn(server, "online-friend-" + Guid.NewGuid().ToString("N"));
        // Each side sends a request to the other; both are awaited by polling since the test
        // thread drives the game loop.
        var requests = Task.WhenAll(me.AddFriendRequest(friend.account.user_id), friend.AddFriendRequest(me.account.user_id));
        Play.Until(() => requests.IsCompleted);
        Play.Call("UI/MainPanel Page.OpenPage 3");
        Play.Until(() => Play.Active("UI/FriendsPanel/NormalPage/list/friendTemplate(Clone)"), what: "the friend");
        // Playing with the friend starts a search and sends the friend an invitation.
        Play.Call("UI/FriendsPanel/NormalPage/list/friendTemplate(Clone) FriendTemplate.OnPlay");
        Searching();

        using var http = new HttpClient();
        // The server keeps pushes per user; the first one for the friend carries the invitation's
        // data.
        var push = JsonNode.Parse(http.GetStringAsync(server + "/pushes/" + friend.account.user_id).Result)[0]["data"];
        // The invitation holds the inviter's id, the secret the inviter searches by, and board_0.
        Assert.Equal((me.account.user_id, "friendlyMatch", GameData.friendlySecret, "board_0"),
            ((string)push["userid"], (string)push["type"], (uint)push["friendlySecret"], (string)push["board"]));
        // The friend's socket reads the same static GameData.friendlySecret, so it searches by the
        // inviter's secret.
        var accepted = Connect(friend, "friend");
        Play.Until(() => accepted.matchUsers != null && Aiming(PlayerId.A), what: "the friendly match");
        // The inviter is the first of the match's users.
        Assert.Equal(me.account.user_id, accepted.matchUsers[0].Presence.UserId);
    }

    [Fact]
    public void AnInvitationRejectedReachesTheInviterWhateverTheInvitersName()
    {
        Play.Start("SplashScreen", server);
        Prefs.tutorStep = 30;
        Play.Until(() => Play.Active("UI/MainPanel") && NakamaConnection.Instance.account != null, what: "the main page");
        var friend = SignIn(server, "online-friend-" + Guid.NewGuid().ToString("N"));
        // An invitation delivered as a push from the friend, with quotes in the name to check it
        // passes through unchanged.
        Firebase.Messaging.FirebaseMessaging.Deliver(new Dictionary<string, string>
        {
            ["type"] = "friendlyMatch", ["body"] = "friendl match", ["friendlySecret"] = "4821", ["displayname"] = "Sam \"Ace\"",
            ["userid"] = friend.account.user_id, ["board"] = "board_0"
        });
        Play.Until(() => Play.Active("UI/NetworkHandlingPanel/friendlyMatchPanel"), what: "the invitation");
        Play.Call("UI/NetworkHandlingPanel NetworkHandlingPanel.RejectMatchRequest");

        using var http = new HttpClient();
        JsonNode push = null;
        // The rejection reaches the server later, so the pushes are fetched again until one is
        // there.
        Play.Until(() => (push = JsonNode.Parse(http.GetStringAsync(server + "/pushes/" + friend.account.user_id).Result).AsArray().FirstOrDefault()) != null, what: "the rejection at the inviter");
        // The body starts with the inviter's name exactly as delivered, quotes kept.
        Assert.Equal(("rejectMatch", "Sam \"Ace\" رقابت تو را رد کرد!"), ((string)push["data"]["type"], (string)push["notification"]["body"]));
    }

    /// <summary>The server's data with matchmaking rounds of one second each.</summary>
    static string ShortRounds() => Server.Data("short-rounds", config => config["match"]["waitingDeadlines"] = new JsonArray(1, 1));

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ALonePlayerOnAnOnlineBoardGetsAComputerMatchAfterTheRoundsOrWhenTheServerForcesABot(bool forceBot)
    {
        // Matchmaking rounds of one second each on a server of its own; forceBot makes that server
        // answer with a bot.
        using var lone = new Server("--data", ShortRounds(), "--force-bot", forceBot ? "true" : "false");
        Boards(lone.Url);
        Play.Click("UI/BoardPanel/swiper/scrollHolder/board_1/button");
        Play.Until(() => UnityEngine.Object.FindObjectOfType<RemotePlayer>() != null, what: "the online match");
        // The online match scene comes up first, still searching.
        Assert.True(Play.Active("UI/matchPanel/searchingObject"));
        var start = Time.time;
        Play.Until(() => UnityEngine.Object.FindObjectOfType<BotPlayer>() != null, what: "the computer match");
        // Two one-second rounds, or the bot's two seconds, must pass before the computer match.
        Assert.True(Time.time - start >= 2, "both rounds of a second, or the bot's two seconds at least");
        Assert.Equal(PlayMode.Computer, GameData.playMode);
        // The computer match keeps the board chosen for the online one.
        Assert.Equal("board_1", GameData.selectedBoard.id);
    }
}
