using GameAnalyticsSDK;
using Nakama.TinyJson;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// All tests here share the one ServerFixture server. Running them in parallel is off for the whole
/// assembly, so the frames, prefs and static state of one test never interleave with another's.
/// </summary>
[Collection("server")]
public class MenuTests
{
    readonly string server;
    public MenuTests(ServerFixture fixture) { server = fixture.Server.Url; }

    /// <summary>
    /// The sign-in is done only once the main page's boards card is active and the header's level
    /// text is set.
    /// </summary>
    void SignIn()
    {
        Play.Start("SplashScreen", server);
        // The boards card shows once the main page has its account and has looked for a tower result.
        Play.Until(() => Play.Active("UI/MainPanel/swiper/scrollHolder/boards") && Play.Text("UI/Header/levelText") != null, what: "the main page");
    }

    /// <summary>Ends a match on the server as the Game scene does, then goes back to the menu.</summary>
    static void EndMatch(string board, bool won, int times = 1)
    {
        // Each pass overwrites GameData.endMatchResult, so with times of 3 only the third result
        // is left for the menu to show. Each RPC is still awaited, so the server counts every
        // match before the next starts.
        for (var i = 0; i < times; i++)
        {
            var end = NakamaConnection.Instance.RPC("match_end", new EndMatchData { isWinner = won, selectedBoard = board, pottes = 7, isNPC = true }.ToJson());
            // Waiting through Play.Until keeps frames running while the RPC is pending, rather
            // than blocking the engine.
            Play.Until(() => end.IsCompleted);
            GameData.endMatchResult = end.Result.Payload.FromJson<MatchResult>();
        }
        // The menu reads GameData.endMatchResult when it loads, which is why this load comes after
        // the loop.
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Returns all console output written while act runs. The host prints each URL it opens as a
    /// line beginning "OpenURL:", which the tests match. The finally block restores the console
    /// even when act throws.
    /// </summary>
    static string Printed(Action act)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { act(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void SettingsRowsMuteMusicAndOpenTheSupportMailWithTheLog()
    {
        SignIn();
        Play.Call("UI/Header Header.OpenPage 10");
        // Waiting for the clone at index 5 ensures all six rows exist before their titles are
        // read.
        Play.Until(() => Play.Find("UI/SettingsPanel/container/itemTemplate(Clone)[5]") != null);
        const string row = "UI/SettingsPanel/container/itemTemplate(Clone)";
        Assert.Equal(new[] { "Sound", "Music", "Terms", "Support", "Instagram", "Telegram" }, Enumerable.Range(0, 6).Select(i => Play.Text($"{row}[{i}]/titleText")));

        // Row 1 is Music. It must mute only the music source and store musicIsMute as 1, while the
        // sound source stays audible.
        Play.Click(row + "[1]");
        Assert.True(PlayerPrefs.GetInt("musicIsMute") == 1 && Build.Get<AudioSource>(Sounds.Instance, "musicSource").mute);
        Assert.False(Build.Get<AudioSource>(Sounds.Instance, "audioSource").mute);
        Assert.True(Play.Active(row + "[1]/toggleSwitch/offObject"));

        // Row 3 is Support. The mail body carries the log, so the escaped "Ads Init Google" line
        // from startup must appear in it.
        var mail = Printed(() => Play.Click(row + "[3]"));
        Assert.StartsWith("OpenURL: mailto:support@example.com?subject=support&body=", mail);
        Assert.Contains(Uri.EscapeDataString("Ads Init Google"), mail);
    }

    [Fact]
    public void TowerFillsTheStepWonAndCollectShowsTheNextPrize()
    {
        SignIn();
        Play.Call("UI/Header Header.OpenPage 4");
        Play.Until(() => Play.Active("UI/TowerPanel/exitButton"), what: "the tower without a result");
        // The tower has 7 steps. The balloon marks the last step, index 6, and Continue stays
        // hidden while there is no match result.
        Assert.Equal(7, Play.Find("UI/TowerPanel/stepsContainer").transform.childCount);
        Assert.True(Play.Active("UI/TowerPanel/stepsContainer/stepTemplate(Clone)[6]/balloonImage"));
        Assert.False(Play.Active("UI/TowerPanel/continueButton"));

        EndMatch("board_0", true);
        Play.Until(() => Play.Active("UI/TowerPanel/continueButton"), what: "the step won");
        // A scale of 1 on step 0's background shows the won step has been filled. The prize text
        // still names that step's 50 coins.
        Assert.Equal(1, Play.Find("UI/TowerPanel/stepsContainer/stepTemplate(Clone)[0]/backgroundImage").transform.localScale.x);
        Assert.Equal("<sprite name=\"coins\"> +50", Play.Text("UI/TowerPanel/prizeText"));

        // Continue collects the prize. After a second the step is checked and the prize text moves
        // on to the next step's 100 coins.
        Play.Click("UI/TowerPanel/continueButton");
        Play.Run(1);
        Assert.True(Play.Active("UI/TowerPanel/stepsContainer/stepTemplate(Clone)[0]/checkedImage"));
        Assert.Equal("<sprite name=\"coins\"> +100", Play.Text("UI/TowerPanel/prizeText"));
        Assert.True(Play.Active("UI/TowerPanel/exitButton"));
    }

    [Fact]
    public void LevelUpPaysTheLevelsCoinsAndRefreshesTheHeader()
    {
        SignIn();
        // Cleared so that the levelup_2 event found below comes from this test's level-up only.
        AppsFlyerSDK.AppsFlyer.Events.Clear();
        // Three wins on board_1 give enough XP to go from level 1 to 2. The popup shows that
        // level's reward of 200 coins.
        EndMatch("board_1", true, 3);
        Play.Until(() => Play.Active("UI/LevelupPopup(Clone)"), what: "the level-up popup");
        Assert.Equal("2", Play.Text("UI/LevelupPopup(Clone)/levelText"));
        Assert.Equal("200", Play.Text("UI/LevelupPopup(Clone)/rewardValueText"));
        Assert.Contains(AppsFlyerSDK.AppsFlyer.Events, e => e.StartsWith("Event: levelup_2"));
        // The balance is read before accepting, so the header must end at exactly this value plus
        // 200.
        var coins = NakamaConnection.Instance.account.GetCoin();

        Play.Call("UI/LevelupPopup(Clone) Popup.OnAccept");
        Play.Until(() => Play.Text("UI/Header/coinIndicator/valueText") == (coins + 200).ToString(), what: "the reward in the header");
        Assert.Equal("2", Play.Text("UI/Header/levelText"));
        Assert.Equal(2, NakamaConnection.Instance.account.GetLevel());
    }

    [Fact]
    public void ConnectSchedulesTenDailyRemindersAndAMiniGameAlert()
    {
        // Play.Start does not reset this static flag. Setting it back to false makes this sign-in
        // set up and schedule the reminders again.
        typeof(LocalNotification).GetProperty("IsInit").SetValue(null, false);
        SignIn();
        Play.Until(() => AndroidNotificationCenter.Scheduled.Count == 10, what: "the reminders");
        Assert.Equal(Enumerable.Range(1, 10).Select(i => "Day " + i), AndroidNotificationCenter.Scheduled.Select(n => n.Notification.Title));
        Assert.All(AndroidNotificationCenter.Scheduled, n => Assert.Equal("Your table is waiting. Come back and play!", n.Notification.Text));

        // The wheel alert at 3600 seconds is the eleventh entry. It must also be written to
        // notifications.bin, and its delivery time must fall between 3590 and 3600 seconds from
        // now.
        LocalNotification.ScheduleMiniGameNotification(Fortune.Type.wheel, 3600);
        Assert.Equal(11, AndroidNotificationCenter.Scheduled.Count);
        var saved = new DefaultSerializer(Path.Combine(Application.persistentDataPath, "notifications.bin")).Deserialize(new AndroidNotificationsPlatform(new GameNotificationChannel[0]));
        Assert.Equal(11, saved.Count);
        Assert.InRange((saved[10].DeliveryTime.Value - DateTime.Now).TotalSeconds, 3590, 3600);
    }

    [Fact]
    public void SessionEventsTheVariantAndAdsThatShowTwice()
    {
        GameAnalytics.Events.Clear();
        // The remote config value "2" must become Analytics.variant 2. Clearing the config in
        // finally keeps it from leaking into later sign-ins.
        GameAnalytics.RemoteConfigs["tut_camp"] = "2";
        try { SignIn(); Play.Until(() => Analytics.variant == 2, what: "the variant"); }
        finally { GameAnalytics.RemoteConfigs.Clear(); }
        Play.Until(() => Ads.instance.IsReady(Ads.Placement.Rewarded) && Ads.instance.IsReady(Ads.Placement.Interstitial), what: "the ads");
        Assert.Contains("Custom id: " + NakamaConnection.Instance.account.user_id, GameAnalytics.Events);
        Assert.Contains(GameAnalytics.Events, e => e.StartsWith("Design event: sessionStart_1 "));

        // Each rewarded ad is shown twice. The task is still pending right after the show, and it
        // ends with false. Waiting for Rewarded to be ready again proves the ad reloads after
        // closing.
        for (var shown = 0; shown < 2; shown++)
        {
            var rewarded = Ads.instance.ShowRewarded();
            Assert.False(rewarded.IsCompleted);
            Play.Until(() => rewarded.IsCompleted && Ads.instance.IsReady(Ads.Placement.Rewarded), what: "the ad to close and load again");
            Assert.False(rewarded.Result);
        }
        Assert.Equal(2, GameAnalytics.Events.Count(e => e.StartsWith("Ad event: Show RewardedVideo Google")));
        Ads.instance.ShowIntrestitial();
        Play.Until(() => Ads.instance.IsReady(Ads.Placement.Interstitial));
        Assert.Contains(GameAnalytics.Events, e => e.StartsWith("Ad event: Show Interstitial Google"));

        // Analytics.variant is reset before asserting so that later tests start from 0 even if the
        // assert fails. PlayerPrefs keeps the variant as prefVariant.
        var variant = Analytics.variant;
        Analytics.variant = 0;
        Assert.True(variant == 2 && PlayerPrefs.GetInt("prefVariant") == 2);
    }

    [Fact]
    public void MaintenancePopupCountsDownEachSecondAndClosesAtZero()
    {
        // The option sets maintenance to end 20 seconds from now, so the popup opens instead of a
        // sign-in.
        Play.Start("SplashScreen", server, ("until-maintain", (Utils.epochNow() + 20).ToString()));
        Play.Until(() => Play.Active("UI/MaintenancePopup(Clone)"), what: "the maintenance popup");
        // The popup shows minutes and seconds. Prefixing "00:" lets TimeSpan parse it as hours,
        // minutes and seconds; for example "00:19" becomes 19 seconds.
        var left = TimeSpan.Parse("00:" + Play.Text("UI/MaintenancePopup(Clone)/timeText"));
        // Running 2.01 seconds instead of 2 makes sure two whole ticks pass despite float sums of
        // 0.02 steps. With a start of 19 seconds, the text then reads "00:17".
        Play.Run(2.01f);
        Assert.Equal(left - TimeSpan.FromSeconds(2), TimeSpan.Parse("00:" + Play.Text("UI/MaintenancePopup(Clone)/timeText")));
        // Once the countdown reaches zero the popup closes, and no account has been loaded.
        Play.Run((float)left.TotalSeconds);
        Assert.False(Play.Active("UI/MaintenancePopup(Clone)"));
        Assert.Null(NakamaConnection.Instance.account);
    }

    [Fact]
    public void ForcedUpdateOffersOnlyUpdateAndStaysOpen()
    {
        Play.Start("SplashScreen", server, ("force-version", "100300"));
        Play.Until(() => Play.Active("UI/SimplePopup(Clone)"), what: "the update popup");
        var popup = Play.Get<Popup>("UI/SimplePopup(Clone)");
        Assert.Equal(("Attention\nUpdate your game!", null, "Update"), (Play.Text("UI/SimplePopup(Clone)/messageText"), popup.data.accept, Play.Text("UI/SimplePopup(Clone)/declineText")));
        // Clicking the overlay must not close a forced update. The popup is checked as still open
        // after another second.
        popup.OnOverlayClick();
        Assert.StartsWith("OpenURL: https://play.google.com/", Printed(popup.OnDecline));
        Play.Run(1);
        Assert.True(Play.Active("UI/SimplePopup(Clone)"));
        Assert.Null(NakamaConnection.Instance.account);
    }

    [Fact]
    public void BannedAccountGetsTheBanPopupWhoseSupportMailsAndQuits()
    {
        // This server is separate from the shared one so that the ban option applies to this test
        // only. It is killed when the test ends.
        using var banning = new Server("--ban", "true");
        Play.Start("SplashScreen", banning.Url);
        Play.Until(() => Play.Active("UI/SimplePopup(Clone)"), what: "the ban popup");
        Assert.Equal("Your account is banned!. Contact Us.", Play.Text("UI/SimplePopup(Clone)/messageText"));
        Assert.Equal("Support", Play.Text("UI/SimplePopup(Clone)/declineText"));
        Assert.Contains("OpenURL: mailto:support@poolclub.example?subject=8Ball-Ban", Printed(() => Play.Call("UI/SimplePopup(Clone) Popup.OnDecline")));
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void EscapeClosesThePageThenAsksToExit()
    {
        SignIn();
        Play.Until(() => Play.Active("UI/TermsPopup(Clone)"), what: "the terms popup");
        Play.Call("UI/TermsPopup(Clone) Popup.OnAccept");
        Play.Until(() => !PopUpManager.Instance.HasActivePopup);
        Play.Call("UI/Header Header.OpenPage 10");
        // A short run lets the settings page open before Escape is pressed.
        Play.Run(0.1f);

        Input.Press(KeyCode.Escape);
        Play.Until(() => !Play.Active("UI/SettingsPanel") && Navigator.instance.activePage == Page.Mode.Main, what: "the page to close");
        Input.Press(KeyCode.Escape);
        Play.Until(() => Play.Active("UI/SimplePopup(Clone)"), what: "the exit question");
        Assert.Equal("Exit the game?", Play.Text("UI/SimplePopup(Clone)/messageText"));
        // The third Escape answers the exit question by closing it. After half a second no popup
        // has come back, so that one press is handled only once.
        Input.Press(KeyCode.Escape);
        Play.Until(() => !PopUpManager.Instance.HasActivePopup, what: "the popup to close");
        Play.Run(0.5f);
        Assert.False(PopUpManager.Instance.HasActivePopup);
        Input.Press(KeyCode.Escape);
        Play.Until(() => Play.Active("UI/SimplePopup(Clone)"), what: "the exit question again");
        // Declining the exit question is what asks the engine to quit.
        Play.Call("UI/SimplePopup(Clone) Popup.OnDecline");
        Assert.True(Engine.QuitRequested);
    }
}

/// <summary>
/// These tests use no server collection; they call the host's rules directly.
/// </summary>
public class MenuRulesTests
{
    [Fact]
    public void PendingNotificationsRoundTripThroughTheFile()
    {
        var file = Path.GetTempFileName();
        var serializer = new DefaultSerializer(file);
        var time = new DateTime(2030, 5, 6, 7, 8, 9, DateTimeKind.Local);
        serializer.Serialize(new[]
        {
            new PendingNotification(new AndroidGameNotification { Id = 7, Title = "t", Body = "b", Subtitle = "s", Group = "g", BadgeNumber = 3, DeliveryTime = time }),
            new PendingNotification(new AndroidGameNotification { DeliveryTime = time.AddDays(1) })
        });
        // Fields left unset on the second notification come back as empty strings, and its Id and
        // BadgeNumber come back as null.
        var read = serializer.Deserialize(new AndroidNotificationsPlatform(new[] { new GameNotificationChannel("c", "n", "d") }));
        Assert.Equal((7, "t", "b", "s", "g", 3, time), (read[0].Id, read[0].Title, read[0].Body, read[0].Subtitle, read[0].Group, read[0].BadgeNumber, read[0].DeliveryTime.Value));
        Assert.Equal((null, "", "", "", "", null, time.AddDays(1)), (read[1].Id, read[1].Title, read[1].Body, read[1].Subtitle, read[1].Group, read[1].BadgeNumber, read[1].DeliveryTime.Value));
        File.Delete(file);
        // Once the file is deleted, Deserialize returns null, here with a null platform.
        Assert.Null(serializer.Deserialize(null));
    }

    /// <summary>Play events also go to AppsFlyer, and to Metrix where the match count has an event id.</summary>
    [Theory]
    [InlineData("play", 0, GAProgressionStatus.Start, "play_0_start", null)]
    [InlineData("play", 2, GAProgressionStatus.Complete, "play_2_complete", "vkkov")]
    [InlineData("play", 10, GAProgressionStatus.Complete, "play_10_complete", null)]
    [InlineData("play", 11, GAProgressionStatus.Fail, "play>10_fail", null)]
    [InlineData("play", 250, GAProgressionStatus.Start, "play>200_start", null)]
    [InlineData("play", 1200, GAProgressionStatus.Complete, "play>1000_complete", null)]
    [InlineData("offline", 42, GAProgressionStatus.Start, "offline_start", null)]
    public void ProgressNamesItsEventByTheIndex(string type, int index, GAProgressionStatus status, string name, string metrix)
    {
        // Board order 2 gives the board=2 seen in each design event.
        GameData.selectedBoard = new Board { order = 2 };
        GameAnalytics.Events.Clear();
        AppsFlyerSDK.AppsFlyer.Events.Clear();
        ir.metrix.unity.Metrix.Events.Clear();
        Analytics.Progress(type, status, index, PlayMode.Computer);
        Assert.Equal("Design event: " + name + " {mode=Computer, board=2}", GameAnalytics.Events.Last());
        // The design event name is the index up to 10, then bucketed: 11 gives play>10, 250 gives
        // play>200 and 1200 gives play>1000. Offline events drop the index and send no progression
        // event. Only play events go to AppsFlyer.
        Assert.Equal(type != "offline", GameAnalytics.Events.Contains($"Progression event: {status} {type}_{index}:Computer"));
        Assert.Equal(type == "play", AppsFlyerSDK.AppsFlyer.Events.Contains("Event: " + name + " {mode=Computer, board=2}"));
        // Only the index 2 case sends one Metrix event. The second word of that event is its id.
        Assert.Equal(metrix, ir.metrix.unity.Metrix.Events.SingleOrDefault()?.Split(' ')[1]);
    }

    /// <summary>
    /// Each case starts from fresh prefs and makes calls-1 earlier calls. Only the last call's
    /// events are kept, compared by their third word. A milestone event comes before the plain type
    /// event. For example, levelup with offset 1 on the third call gives levelup_4, and the sixth
    /// call gives none.
    /// </summary>
    [Theory]
    [InlineData("sessionStart", 0, 1, "sessionStart_1")]
    [InlineData("sessionStart", 0, 2, null)]
    [InlineData("levelup", 1, 1, "levelup_2")]
    [InlineData("levelup", 1, 3, "levelup_4")]
    [InlineData("levelup", 1, 6, null)]
    [InlineData("has_purchase", 0, 1, "has_purchase_1")]
    public void FunnelMarksItsMilestones(string type, int offset, int calls, string milestone)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "pool-tests", Guid.NewGuid().ToString("N"));
        PlayerPrefs.Reload();
        for (var i = 1; i < calls; i++) Analytics.Funnel(type, null, null, offset);
        GameAnalytics.Events.Clear();
        Analytics.Funnel(type, null, null, offset);
        Assert.Equal(milestone == null ? new[] { type } : new[] { milestone, type }, GameAnalytics.Events.Select(e => e.Split(' ')[2]));
    }

    /// <summary>
    /// Step 1 is null and step 2 pays only XP. That lets GetCoins be checked on a missing step and
    /// on a step without coins.
    /// </summary>
    static readonly Tower tower = new Tower
    {
        steps = new List<Dictionary<string, int>> { new() { ["coin"] = 50 }, null, new() { ["xp"] = 5 }, new() { ["coin"] = 200 } },
        expireAt = 1000
    };

    /// <summary>
    /// A step outside 0 to 3, a null step or a step without coins yields 0. Otherwise the result is
    /// the step's coin value.
    /// </summary>
    [Theory]
    [InlineData(-1, 0)]
    [InlineData(0, 50)]
    [InlineData(1, 0)]
    [InlineData(2, 0)]
    [InlineData(3, 200)]
    [InlineData(4, 0)]
    public void TowerCoinsOfAStep(int step, int coins) => Assert.Equal(coins, tower.GetCoins(step));

    /// <summary>
    /// With expireAt 1000, now 1000 is still valid and only 1001 expires. A step equal to the count
    /// of 4 expires, and so does zero health.
    /// </summary>
    [Theory]
    [InlineData(1000, 3, 1, false)]
    [InlineData(1001, 3, 1, true)]
    [InlineData(1000, 4, 1, true)]
    [InlineData(1000, 3, 0, true)]
    public void TowerExpiresByTimeStepOrHealth(int now, int step, int health, bool expired) => Assert.Equal(expired, tower.IsExpire(now, step, health));
}
