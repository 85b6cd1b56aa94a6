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
