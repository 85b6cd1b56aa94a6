using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>A server whose new accounts are at level 3, where the mini-games card shows.</summary>
public sealed class MiniGamesServer : IDisposable
{
    public Server Server { get; } = new Server("--start-wallet", "xp=300,level=3");
    public void Dispose() => Server.Dispose();
}

public class MiniGameTests : IClassFixture<MiniGamesServer>, IDisposable
{
    const string Wheel = "UI/MiniGamesPanel/wheelPanel/wheelOfFortune";
    readonly string server;
    public MiniGameTests(MiniGamesServer fixture) { server = fixture.Server.Url; }

    /// <summary>What a new start of the game has, and leaves to the next test: no mini-game seen, no mini-game alert due.</summary>
    public void Dispose() => NewStart();
    static void NewStart()
    {
        foreach (var seen in new[] { "isWheelChecked", "isLuckyShotChecked" })
            typeof(MiniGamesPanel).GetField(seen, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        foreach (var due in new[] { "wheelOfFourtuneTime", "luckyShotTime" })
            typeof(LocalNotification).GetField(due, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    /// <summary>A player past the tutorials and the terms starts the game and signs in; the mini-games page opens by itself.</summary>
    static MiniGamesPanel OpenMiniGames(string server)
    {
        NewStart();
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

    /// <summary>A card's countdown that ends loads the cards again, once; with the server gone they still load, each card counting down.</summary>
    [Fact]
    public void TheCardsLoadAgainWhenACountdownEndsAndWithTheServerGone()
    {
        using var gone = new Server("--start-wallet", "xp=300,level=3");
        var panel = OpenMiniGames(gone.Url);
        panel.isFortunesPlayChecked = true;
        var loads = 0;
        panel.onLoadingFinished += () => loads++;
        Build.Set(panel, "luckyshotTimer", 0.01f);
        Build.Set(panel, "isCountingDownLuckyShot", true);
        Play.Until(() => loads == 1, what: "the cards loaded again");
        Play.Run(1);
        Assert.Equal(1, loads);

        gone.Dispose();
        panel.BtnCloseMiniGamesBasePanel();
        Play.Until(() => loads > 1, seconds: 40, what: "the cards loaded without the server");
        Assert.True(Play.Active("UI/MiniGamesPanel/wheelCard/timer") && Play.Active("UI/MiniGamesPanel/luckyShotCard/timer"));
    }

    static Game Game => UnityEngine.Object.FindObjectOfType<Game>();
    static GoldenShotPlayer Player => Game.GetComponent<GoldenShotPlayer>();
    static bool Aiming => Build.Get<object>(Game, "state").ToString() == "Aiming";

    /// <summary>From the mini-games page, the lucky shot's card loads the Game scene, ready to aim.</summary>
    static FortuneLuckyShot OpenLuckyShot(string server)
    {
        OpenMiniGames(server);
        Play.Call("UI/MiniGamesPanel MiniGamesPanel.BtnLuckyShot");
        Play.Until(() => Aiming && Play.Active("UI/goldenShotPopUp/body"), what: "the lucky shot");
        return GameData.fortuneLuckyShotData;
    }

    /// <summary>The play button, a second for the cue to turn to its ball, then a pull of the power slider; answers when the server has the shot's result.</summary>
    static int Shot(int availablesAfter)
    {
        Play.Call("UI/goldenShotPopUp GoldenShotPopUp.ShowBody false");
        Play.Run(1);
        Play.Call("UI/powerSlider/slider Slider.set_value 0.1");
        Play.Call("UI/powerSlider PowerSlider.MouseUp");
        Play.Until(() => Aiming && GameData.fortuneLuckyShotData.availables == availablesAfter, what: "the shot's result");
        return Build.Get<int>(Player, "prize");
    }

    [Fact]
    public void ALuckyShotIsPlayedAndItsRingPaidAsTheServerCounts()
    {
        var fortune = OpenLuckyShot(server);
        Assert.Equal(new[] { "25", "50", "100", "250" }, Enumerable.Range(1, 4).Select(i => Play.Text($"UI/goldenShotPopUp/header/prize{i}/prizeCount")));
        var item = fortune.item;
        Assert.Equal(new Vector2[] { item.cueBallPosition, item.goldenBallPosition, item.targetPosition },
            new[] { "Cue", "S1", "Target" }.Select(name => (Vector2)Play.Find(name).transform.position));
        Assert.Equal("goldenBallMaterial", Play.Get<MeshRenderer>("S1").material.name);
        Assert.Contains("Design event: luckyshot_0_start {mode=LuckyShot, board=}", GameAnalyticsSDK.GameAnalytics.Events);

        var won = 0;
        foreach (var left in new[] { 1, 0 })
        {
            var prize = Shot(left);
            var coins = prize > 0 ? fortune.prizes[prize - 1]["coin"] : 0;
            Assert.Equal(prize > 0, Play.Active("UI/goldenShotPopUp/footer"));
            if (prize > 0)
            {
                Assert.Equal(coins.ToString(), Play.Text("UI/goldenShotPopUp/footer/prizeText"));
                Play.Call("UI/goldenShotPopUp GoldenShotPopUp.CollectPrize false");
            }
            won += coins;
        }
        // None left: the golden shot is for sale, and billing answers unpaid.
        Play.Until(() => Play.Active("UI/goldenShotPopUp/body/purchaseButton"), what: "the golden shot's price");
        Assert.Equal("Buy for 19", Play.Text("UI/goldenShotPopUp/body/purchaseButton/priceText"));
        Play.Call("UI/goldenShotPopUp GoldenShotPopUp.BuyShot");
        Play.Until(() => Play.Text("UI/SimplePopup(Clone)/messageText") == "The purchase failed.", what: "the purchase-error popup");

        Play.Call("UI/goldenShotPopUp GoldenShotPopUp.GoToMenu");
        Play.Until(() => Play.Active("UI/MainPanel") && Play.Text("UI/Header/coinIndicator/valueText") == (500 + won).ToString(), what: "the menu with the prizes paid");
        // Back on the mini-games page, the lucky shot's card counts down to the next one.
        Play.Click("UI/MainPanel/swiper/scrollHolder/miniGames/button");
        Play.Until(() => Play.Active("UI/MiniGamesPanel/luckyShotCard/timer") && !Play.Active("UI/MiniGamesPanel/luckyShotCard/counter")
            && Play.Text("UI/MiniGamesPanel/luckyShotCard/timer/timerTextLuckyShot").StartsWith("03:59:"), what: "the countdown");
    }

    /// <summary>A ring won pays no more, till a golden shot bought brings all four prizes back.</summary>
    [Fact]
    public void ARingWonPaysAgainAfterAGoldenShotIsBought()
    {
        OpenLuckyShot(server);
        var checkResult = typeof(GoldenShotPlayer).GetMethod("CheckResult", BindingFlags.Instance | BindingFlags.NonPublic);
        void InOuterRing()
        {
            var target = GameData.fortuneLuckyShotData.item.targetPosition;
            Play.Find("S1").transform.position = new Vector3(target.x, target.y, -3.5f) + new Vector3(0, 28.3f);
        }
        // The first shot ends with the golden ball in the outer ring; the second is played out.
        InOuterRing();
        Player.ShotEnd();
        Assert.Equal(-1, checkResult.Invoke(Player, null));
        if (Shot(0) > 0) Play.Call("UI/goldenShotPopUp GoldenShotPopUp.CollectPrize false");
        Play.Until(() => Play.Active("UI/goldenShotPopUp/body/purchaseButton"), what: "the golden shot's price");
        UnityPurchasing.paid = true;
        try
        {
            Play.Call("UI/goldenShotPopUp GoldenShotPopUp.BuyShot");
            Play.Until(() => GameData.fortuneLuckyShotData.isVIP && Play.Active("UI/goldenShotPopUp/body/playButton"), what: "the golden shots");
        }
        finally { UnityPurchasing.paid = false; }
        InOuterRing();
        Assert.Equal(1, checkResult.Invoke(Player, null));
    }

    /// <summary>The golden ball resting this far from the target's centre wins the prize of the ring it lies in (-1: none).</summary>
    [Theory]
    [InlineData(28.3f, 1)]
    [InlineData(28.5f, -1)]
    public void TheGoldenBallsDistanceFromTheTargetPicksTheRing(float distance, int prize)
    {
        var target = OpenLuckyShot(server).item.targetPosition;
        Play.Find("S1").transform.position = new Vector3(target.x, target.y, -3.5f) + new Vector3(0.6f, -0.8f) * distance;
        Assert.Equal(prize, typeof(GoldenShotPlayer).GetMethod("CheckResult", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Player, null));
    }
}
