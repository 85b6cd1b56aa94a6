using System.Collections.Generic;
using Nakama.TinyJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("server")]
public class GameTests
{
    readonly string server;
    public GameTests(ServerFixture fixture) { server = fixture.Server.Url; }

    static Game Game => UnityEngine.Object.FindObjectOfType<Game>();
    static EightRule Rule => Build.Get<EightRule>(Game, "rule");
    static string State => Build.Get<object>(Game, "state").ToString();
    static bool MyTurn => State == "Aiming" && Play.Get<Slider>("UI/powerSlider/slider").interactable;

    /// <summary>A player who has come this far in the tutorials signs in and sees the main page.</summary>
    void SignIn(int tutorStep, params (string, string)[] options)
    {
        Play.Start("SplashScreen", server, options);
        Prefs.tutorStep = tutorStep;
        Prefs.SetBool("terms", true);
        Play.Until(() => Play.Active("UI/MainPanel/swiper/scrollHolder/boards"), what: "the main page");
    }

    static void Card(string id)
    {
        Play.Click($"UI/MainPanel/swiper/scrollHolder/{id}/button");
        Play.Call("UI/MainPanel MainPage.OnMenuSelect");
    }

    /// <summary>Pulls the power slider to <paramref name="power"/> and lets go, as the slider's pointer-up does.</summary>
    static void Shoot(float power)
    {
        Play.Call("UI/powerSlider/slider Slider.set_value " + power.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Play.Call("UI/powerSlider PowerSlider.MouseUp");
    }

    /// <summary>Plays on (shooting on the player's turns, tapping the mentor's tips away) until the condition holds.</summary>
    static void PlayUntil(System.Func<bool> done, float seconds, string what)
    {
        Play.Until(() =>
        {
            if (Play.Active("UI/Mentor")) Play.Call("UI/Mentor Mentor.Tap");
            if (done()) return true;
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
        Board("board_0");
        Assert.Equal("Park Table", Play.Text("UI/BoardPanel/swiper/scrollHolder/board_1/titleText"));
        Assert.Equal("50", Play.Text("UI/BoardPanel/swiper/scrollHolder/board_1/costText"));
        Assert.Equal("0 / 100", Play.Text("UI/BoardPanel/swiper/scrollHolder/board_1/goalProgressText"));
        Assert.True(Play.Active("UI/BoardPanel/swiper/scrollHolder/board_2/lockSign"));
        Assert.Equal("100", Play.Text("UI/BoardPanel/swiper/scrollHolder/board_2/unlockAt"));
        Assert.False(Play.Active("UI/BoardPanel/swiper/scrollHolder/board_1/lockSign"));
        Play.Until(() => Game != null && Play.Text("UI/scoreBoard/side1/nameText") == "Coach", what: "the match against the coach");
        Assert.Equal(PlayMode.Computer, GameData.playMode);
    }

    [Fact]
    public void ABoardBeyondTheWalletOffersCoinsFromTheShop()
    {
        var data = Path.Combine(Path.GetTempPath(), "pool-tests", Guid.NewGuid().ToString("N"));
        CopyDirectory(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/NakamaServer/data"), data);
        var config = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(data, "config.json")));
        config["boards"]["items"]["board_1"]["cost"]["coin"] = 600;
        File.WriteAllText(Path.Combine(data, "config.json"), config.ToJsonString());
        using var rich = new Server("--data", data);
        Play.Start("SplashScreen", rich.Url);
        Prefs.tutorStep = 20;
        Prefs.SetBool("terms", true);
        Play.Until(() => Play.Active("UI/MainPanel/swiper/scrollHolder/boards"), what: "the main page");
        Card("boards");
        Board("board_1");
        Play.Until(() => Play.Active("UI/SimplePopup(Clone)"), what: "the coins popup");
        Assert.Equal("You don't have enough coins for this table.", Play.Text("UI/SimplePopup(Clone)/messageText"));
        Play.Call("UI/SimplePopup(Clone) Popup.OnDecline");
        Play.Until(() => Play.Active("UI/ShopPanel") && !Play.Active("UI/BoardPanel"), what: "the shop");
    }

    static void CopyDirectory(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (var dir in Directory.GetDirectories(from)) CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    [Fact]
    public void ComputerMatchPlaysTurnsAndLeavingLosesTheBoardsCost()
    {
        SignIn(12);
        Card("boards");
        var shooters = new HashSet<PlayerId>();
        PlayUntil(() => { if (State == "Simulating" || State == "Animating") shooters.Add(Rule.shooter); return Rule?.shotNumber >= 3 && MyTurn; }, 60, "three shots");
        Assert.Equal(new HashSet<PlayerId> { PlayerId.A, PlayerId.B }, shooters);
        Assert.Equal("Guest", Play.Text("UI/scoreBoard/side0/nameText"));

        Play.Click("UI/MenuButton");
        Play.Until(() => Play.Active("UI/popup"), what: "the confirmation");
        Play.Call("UI/popup Popup.OnDecline");
        Play.Until(() => Play.Active("UI/matchPanel/resultGroup"), what: "the result");
        Assert.Equal("match_lose", Play.Text("UI/matchPanel/resultText"));
        Play.Until(() => Play.Active("UI/MainPanel") && Play.Text("UI/Header/coinIndicator/valueText") == "450", what: "the menu with the cost paid");
        var records = NakamaConnection.Instance.RPC("board_records_get", "");
        Play.Until(() => records.IsCompleted);
        Assert.Equal(1, records.GetAwaiter().GetResult().Payload.FromJson<Dictionary<string, BoardRecord>>()["board_1"].lose);
    }
}
