using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A server whose new accounts are at level 3, where the mini-games card shows.</summary>
public sealed class MiniGamesServer : IDisposable
{
    public Server Server { get; } = new Server("--start-wallet", "xp=300,level=3");
    public void Dispose() => Server.Dispose();
}

public class MiniGameTests : IClassFixture<MiniGamesServer>
{
    const string Wheel = "UI/MiniGamesPanel/wheelPanel/wheelOfFortune";
    readonly string server;
    public MiniGameTests(MiniGamesServer fixture) { server = fixture.Server.Url; }

    /// <summary>A player past the tutorials and the terms signs in; the mini-games page opens by itself.</summary>
    static MiniGamesPanel OpenMiniGames(string server)
    {
        Play.Start("SplashScreen", server);
        PlayerPrefs.SetInt("tutorStep", 30);
        Prefs.SetBool("terms", true);
        Play.Until(() => Play.Active("UI/MiniGamesPanel/wheelPanel") && Play.Text(Wheel + "/commonWheelRoot/wheel/items/item0") != null, what: "the wheel");
        return Play.Get<MiniGamesPanel>("UI/MiniGamesPanel");
    }

    [Fact]
    public void TheWheelStopsOnTheServersPrizeAndPaysIt()
    {
        var panel = OpenMiniGames(server);
        Assert.Equal("1", Play.Text("UI/MiniGamesPanel/wheelCard/counter/availableCounterWheelOfFortune"));
        Assert.Equal("2", Play.Text("UI/MiniGamesPanel/luckyShotCard/counter/availableCounterLuckyShot"));
        var fortune = Build.Get<FortuneWheelData>(panel, "wheelOfFortuneData");
        var prize = fortune.prizes[fortune.item - 1]["coin"];

        Play.Call(Wheel + " WheelOfFortune.BtnSpin");
        Play.Until(() => Play.Active(Wheel + "/winPrizePanel"), what: "the prize panel");
        Assert.Equal(prize.ToString(), Play.Text(Wheel + "/winPrizePanel/winPrizeText"));
        var turned = Play.Find(Wheel + "/commonWheelRoot/wheel").transform.eulerAngles.z;
        Assert.Equal((fortune.item - 1) * 45f, Mathf.Repeat(turned + 1, 360) - 1, 1);

        Play.Call(Wheel + " WheelOfFortune.CollectPrize false");
        Play.Until(() => Play.Text("UI/Header/coinIndicator/valueText") == (500 + prize).ToString(), what: "the paid prize");
        // None left: the golden wheel, its prizes times vipCoef, sold through billing, which answers unpaid.
        Play.Until(() => Play.Get<UnityEngine.UI.Image>(Wheel + "/midleGroundImg").sprite.name == "goldenWheelMiddleGround", what: "the golden wheel");
        Assert.Equal((fortune.prizes.Last()["coin"] * 3).ToString(), Play.Text(Wheel + "/goldenWheelRoot/wheel/items/item7"));
        Play.Call(Wheel + " WheelOfFortune.BtnPurchaseGoldenSpin");
        Play.Until(() => Play.Text("UI/SimplePopup(Clone)/messageText") == "The purchase failed.", what: "the purchase-error popup");
    }
}
