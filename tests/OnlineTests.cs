// Online play (J5): matches between two devices through NakamaSocket and the server stand-in, and the
// fallback to a computer match when no one comes.
using System.Reflection;
using System.Text.Json.Nodes;
using Nakama.TinyJson;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[Collection("server")]
public class OnlineTests
{
    readonly string server;
    public OnlineTests(ServerFixture fixture) { server = fixture.Server.Url; }

    static readonly FieldInfo current = typeof(Singleton<NakamaConnection>).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);

    /// <summary>A device signed in on a connection of its own, the one the game's code finds from now on (a socket keeps
    /// the one found when it connects).</summary>
    static NakamaConnection SignIn(string url, string device)
    {
        current.SetValue(null, null);
        SystemInfo.deviceUniqueIdentifier = device;
        var connection = new GameObject(device).AddComponent<NakamaConnection>();
        var uri = new Uri(url);
        connection.configs = new Configs { scheme = uri.Scheme, host = uri.Host, port = uri.Port, serverKey = "defaultkey", timezone = "UTC", location = "US" };
        var connected = false;
        connection.OnConnect += _ => connected = true;
        _ = connection.Connect();
        Play.Until(() => connected, what: device + " to sign in");
        GameData.selectedBoard = connection.remoteConfigs.boards.items["board_1"];
        return connection;
    }

    static void Empty(string url)
    {
        Engine.RegisterScene("Empty", () => { });
        Play.Start("Empty", url);
    }

    [Theory]
    [InlineData(0u)]
    [InlineData(4821u)]
    public void TwoDevicesAreMatchedAndAShotCrossesWholeAndItsAckReturns(uint friendlySecret)
    {
        Empty(server);
        GameData.friendlySecret = friendlySecret;
        var b = SignIn(server, "online-b-" + Guid.NewGuid().ToString("N"));
        var a = SignIn(server, "online-a-" + Guid.NewGuid().ToString("N"));
        var socketA = new GameObject("socketA").AddComponent<NakamaSocket>();
        var socketB = new GameObject("socketB").AddComponent<NakamaSocket>();
        int? turnA = null, turnB = null;
        socketA.OnMatch += t => turnA = t;
        socketB.OnMatch += t => turnB = t;
        current.SetValue(null, b);
        socketB.Connect();
        current.SetValue(null, a);
        socketA.Connect();

        Play.Until(() => turnA != null && turnB != null, what: "both sides matched");
        Assert.Equal(1, turnA + turnB);
        Assert.Equal(b.account.user_id, socketA.matchUsers[1 - turnA.Value].StringProperties["account"].FromJson<Account>().user_id);
        Assert.Equal(a.account.user_id, socketB.matchUsers[1 - turnB.Value].StringProperties["account"].FromJson<Account>().user_id);

        var rule = new EightRule(3.5f) { turn = PlayerId.B, shooter = PlayerId.A, suitPlayerA = Suit.Stripe, winner = PlayerId.B, breakShot = false, shotNumber = 4, foul = EightRule.Foul.BadTouch };
        rule.pocketed.UnionWith(new[] { Ball.R9, Ball.S3 });
        var snapshots = Enumerable.Range(0, 16).Select(i => Enumerable.Range(0, 40).Select(k => new ObjectState
        {
            px = i * 1.5f + k, py = -k * 0.25f, pz = k == 39 && i == 9 ? 4 : -3.5f, qx = 0.1f * k, qy = 0.2f, qz = -0.3f, qw = 0.9f, tm = k * 0.05f
        }).ToList()).ToArray();
        var shot = new ShotData
        {
            shotNumber = 4, impulse = new SVector(120.5f, -33.25f, 0), spin = new SVector(0, 0.5f, -0.25f), rule = rule, snapshots = snapshots,
            collisions = new List<BallCollision> { new BallCollision { type = BallCollision.Type.Cue, ball = Ball.R9, time = 0.4f, severity = 0.7f },
                new BallCollision { type = BallCollision.Type.Cushion, ball = Ball.S3, time = 1.2f, severity = 0.1f } },
            pocketeds = new Dictionary<Ball, float> { [Ball.R9] = 1.95f, [Ball.S3] = 2.5f }
        };
        ShotData received = null;
        ShotAckData ack = null;
        socketB.OnShot += s => received = s;
        socketA.OnShotAck += s => ack = s;
        socketA.SendShots(shot);
        Play.Until(() => received != null, what: "the shot on the other side");
        Assert.Equal(JsonConvert.SerializeObject(shot), JsonConvert.SerializeObject(received));
        Assert.Equal(3.5f, typeof(EightRule).GetField("shotTimestamp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(received.rule));

        socketB.SendShotAckData(new ShotAckData { shotNumber = received.shotNumber });
        Play.Until(() => ack != null, what: "the ack");
        Assert.Equal(4, ack.shotNumber);
    }

    /// <summary>The server's data with matchmaking rounds of one second each.</summary>
    static string ShortRounds()
    {
        var data = Path.Combine(Path.GetTempPath(), "pool-tests", "short-rounds");
        var source = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/NakamaServer/data"));
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, Path.GetRelativePath(source, file))));
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            File.Copy(file, Path.Combine(data, Path.GetRelativePath(source, file)), true);
        var config = JsonNode.Parse(File.ReadAllText(Path.Combine(source, "config.json")));
        config["match"]["waitingDeadlines"] = new JsonArray(1, 1);
        File.WriteAllText(Path.Combine(data, "config.json"), config.ToJsonString());
        return data;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ALoneDeviceGetsAComputerMatchAfterTheRoundsOrWhenTheServerForcesABot(bool forceBot)
    {
        using var lone = new Server("--data", ShortRounds(), "--force-bot", forceBot ? "true" : "false");
        Empty(lone.Url);
        SignIn(lone.Url, "online-lone-" + Guid.NewGuid().ToString("N"));
        var socket = new GameObject("socket").AddComponent<NakamaSocket>();
        var matched = false;
        socket.OnMatch += _ => matched = true;
        socket.Connect();
        var start = Time.time;
        Play.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game", what: "the computer match");
        Assert.True(Time.time - start >= 2, "both rounds of a second, or the bot's two seconds at least");
        Assert.Equal(PlayMode.Computer, GameData.playMode);
        Assert.NotNull(GameData.options);
        Assert.False(matched);
    }
}
