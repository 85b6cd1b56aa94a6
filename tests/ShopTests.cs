/*
 * Shop and cue-stick tests against the shared server. Each test signs a new device in through the
 * splash screen and the terms popup, drives the pages with calls and taps, then checks both the
 * screen and the account as the server holds it. UnityPurchasing.paid decides whether billing
 * answers paid, so a test that sets it resets it in finally and later tests see unpaid purchases
 * again. Popups are found by walking the UI, and a test waits until one shows the expected
 * message.
 */
using GameAnalyticsSDK;
using Nakama.TinyJson;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one at a time and share the fixture, so each test's account
/// and wallet start fresh only because SignIn starts a new device.
/// </summary>
[Collection("server")]
public class ShopTests
{
    readonly string server;
    public ShopTests(ServerFixture fixture) { server = fixture.Server.Url; }

    /// <summary>Signs a new device in with the tutorial at <paramref name="tutorStep"/> and accepts the terms.</summary>
    void SignIn(int tutorStep = 0)
    {
        // The tutorial step is written after the start and before the terms are accepted; 0 leaves
        // every tutorial ahead, 20 starts the cue tutorial and 30 skips them all.
        Play.Start("SplashScreen", server);
        Prefs.tutorStep = tutorStep;
        Play.Until(() => Play.Active("UI/TermsPopup(Clone)"), what: "the terms popup");
        Play.Call("UI/TermsPopup(Clone) Popup.OnAccept");
    }

    /// <summary>
    /// The index is the card's order in the page's list, so index 1 is the second card on screen.
    /// </summary>
    static Transform Card(string page, int index) => Play.Find("UI/" + page + "/list").transform.GetChild(index);
    /// <summary>
    /// Invokes the button's listeners directly, so a card's tap needs no pointer event and takes
    /// effect within the same call.
    /// </summary>
    static void Tap(Transform card) => card.GetComponent<Button>().onClick.Invoke();
    static string Text(Transform t, string path) => t.Find(path).GetComponent<TMPro.TMP_Text>().text;

    /// <summary>The popup on screen and its message (popups that were hidden stay under UI, inactive).</summary>
    static Popup Shown() => Play.Find("UI").GetComponentsInChildren<Popup>().FirstOrDefault(p => p is not ManualPopup);
    /// <summary>
    /// Null while no popup shows, so waits on a message simply keep polling.
    /// </summary>
    static string Message() => Shown() == null ? null : Text(Shown().transform, "messageText");

    /// <summary>
    /// Asks the server for the account through the account_get RPC and parses its JSON payload, so
    /// wallet checks see the stored balance rather than the client's copy.
    /// </summary>
    static Account ServerAccount() => Task.Run(() => NakamaConnection.Instance.client.RpcAsync(NakamaConnection.Instance.session,
        "account_get", NakamaConnection.Instance.account.user_id)).Result.Payload.FromJson<Account>();

    [Fact]
    public void ShopListsTheCoinPacksAndAnUnpaidPurchaseEndsInTheErrorPopup()
    {
        SignIn();
        Play.Call("UI/Header Header.OpenPage 8");
        Assert.Equal("500", Play.Text("UI/ShopPanel/coinIndicator/valueText"));
        Assert.Equal(4, Play.Find("UI/ShopPanel/list").transform.childCount);
        var card = Card("ShopPanel", 1);
        // 5,500 coins with a 10% bonus: 5,500 × 1.1 = 6,050, of which 550 is the extra shown.
        Assert.Equal(new[] { "49  Toman", "5,500", "%10", "6,050", "+ 550 VIP", "Popular" },
            new[] { "priceText", "countText", "coefText", "finalText", "moreText", "badgeObject/badgeText" }.Select(n => Text(card, n)));
        Assert.False(Card("ShopPanel", 0).Find("badgeObject").gameObject.activeSelf);

        Tap(card);
        // The waiting panel shows as soon as the card is tapped; the failure must hide it again.
        Assert.True(Play.Active("UI/ShopPanel/waitingPanel"));
        Play.Until(() => Message() == "The purchase failed.", what: "the purchase error");
        Assert.False(Play.Active("UI/ShopPanel/waitingPanel"));
        // An unpaid purchase leaves the starting 500 coins on the server.
        Assert.Equal(500, ServerAccount().wallet["coin"]);
    }

    [Fact]
    public void PaidPurchaseIsVerifiedAndTheCreditedCoinsShow()
    {
        SignIn();
        Play.Call("UI/Header Header.OpenPage 8");
        UnityPurchasing.paid = true;
        try
        {
            Tap(Card("ShopPanel", 1));
            Play.Until(() => Message() == "6050 coins were added to your account.", what: "the credited coins");
        }
        finally { UnityPurchasing.paid = false; }
        // 500 starting coins + 6,050 from the pack = 6,550, on screen and on the server.
        Assert.Equal("6550", Play.Text("UI/ShopPanel/coinIndicator/valueText"));
        Assert.Equal(6550, ServerAccount().wallet["coin"]);
        Assert.False(Play.Active("UI/ShopPanel/waitingPanel"));
        Assert.Contains("Resource event: Source Coin 6050 IAP:CoinPack", GameAnalytics.Events);
        Assert.Contains("Business event: USD 400 coin:coin_2 Shop", GameAnalytics.Events);
        // Rials count in millions, with their fraction.
        Analytics.Purchase("IRR", 2500000, "coin", "coin_2", "Shop");
        Assert.Contains("Business event: IRR 250 coin:coin_2 Shop", GameAnalytics.Events);
    }

    [Fact]
    public void TutorialBuysTheFirstCueWithCoinsAndSelectingAnotherUpdatesTheServer()
    {
        SignIn(tutorStep: 20);
        Play.Call("UI/MainPanel Page.OpenPage 6");
        Play.Run(0.1f);
        Assert.Equal("In use", Text(Card("CueStickPanel", 0), "button/buttonText"));
        // Opening the cue page during the tutorial moves the step from 20 to 21.
        Assert.Equal(21, Prefs.tutorStep);
        Assert.True(Play.Active("UI/CueStickPanel/tutorOverlay"));
        Play.Until(() => Play.Text("UI/Mentor/messageText") == "A better cue makes a better player. Pick one!" && Play.Active("UI/Mentor"), what: "the mentor");
        Play.Call("UI/Mentor Mentor.Tap");
        Assert.True(Play.Active("UI/CueStickPanel/tutorArrow"));

        Play.Call("UI/CueStickPanel CueStickPanel.SelectTab 1");
        Play.Run(0.1f);
        Assert.Equal(22, Prefs.tutorStep);
        Assert.False(Play.Active("UI/CueStickPanel/tutorArrow"));
        var first = Card("CueStickPanel", 0);
        Assert.Equal(new[] { "Cue 2", "500", "Buy" }, new[] { "titleText", "costText", "button/buttonText" }.Select(n => Text(first, n)));
        Assert.Equal(0.2f, first.Find("forceFill").GetComponent<Image>().fillAmount, 3);
        Assert.True(first.Find("tutorArrow").gameObject.activeSelf);
        // While the tutorial points at the first card, the second cannot be tapped.
        Assert.False(Card("CueStickPanel", 1).GetComponent<Button>().interactable);

        Tap(first);
        Play.Until(() => Prefs.tutorStep == 30, what: "the bought cue");
        Play.Run(0.1f);
        Assert.Equal(new[] { "Select", "In use" }, Enumerable.Range(0, 2).Select(i => Text(Card("CueStickPanel", i), "button/buttonText")));
        // The cue's cost of 500 takes the whole starting wallet: 500 − 500 = 0.
        Assert.Equal("0", Play.Text("UI/CueStickPanel/coinIndicator/valueText"));
        var account = ServerAccount();
        Assert.Equal((0, 1), (account.wallet["coin"], account.wallet["cue_2"]));
        Play.Until(() => Play.Text("UI/Mentor/messageText") == "Great, your new cue is ready.", what: "the mentor's end");
        Play.Call("UI/Mentor Mentor.Tap");
        Assert.False(Play.Active("UI/CueStickPanel/tutorOverlay"));

        CueStickPowerData selected = null;
        Play.Get<CueStickPanel>("UI/CueStickPanel").onSelectedCueStickChange += c => selected = c;
        Tap(Card("CueStickPanel", 0));
        Play.Run(0.1f);
        Assert.Equal("cue_1", selected.idString);
        Assert.Equal("In use", Text(Card("CueStickPanel", 0), "button/buttonText"));
        // The selection reaches the server later than the screen changes, so the test polls the
        // account.
        Play.Until(() => (string)ServerAccount().metadata["cue"] == "cue_1", what: "the server's selected cue");
    }

    [Fact]
    public void CueCostingMoreThanTheWalletIsRefusedAndOffersTheShop()
    {
        SignIn(tutorStep: 30);
        Play.Call("UI/MainPanel Page.OpenPage 6");
        Play.Call("UI/CueStickPanel CueStickPanel.SelectTab 1");
        Play.Run(0.1f);
        // The second card of tab 1 costs more than the 500 coins, so the confirmation is followed
        // by a refusal rather than a purchase.
        Tap(Card("CueStickPanel", 1));
        Play.Until(() => Message() == "Are you sure?", what: "the confirmation");
        Shown().OnAccept();
        Play.Until(() => Message() == "You don't have enough coins.", what: "the refusal");
        Assert.Equal("Buy Coins", Text(Shown().transform, "declineText"));
        Assert.False(Play.Active("UI/CueStickPanel/waitingPanel"));
        var account = ServerAccount();
        // The refusal changes nothing on the server: coins stay 500 and no cue_3 appears in the
        // wallet.
        Assert.Equal((500, false), (account.wallet["coin"], account.wallet.ContainsKey("cue_3")));

        // Declining the refusal opens the shop in place of the cue page.
        Shown().OnDecline();
        Play.Until(() => Play.Active("UI/ShopPanel") && !Play.Active("UI/CueStickPanel"), what: "the shop");
    }
}
