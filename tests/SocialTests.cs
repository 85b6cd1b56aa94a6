/*
 * End-to-end UI tests of the social features (friend search, requests, blocking, rankings,
 * profiles, renaming and the message box) run the game against a live server and drive it by
 * object paths through the Play helpers. SignIn restarts the game under a device id, so one test
 * can switch between two accounts on a single client. Other makes a second player through the
 * Nakama client outside the game, optionally calling a server RPC to set that player's data.
 * OpenFriends reopens the friends page and waits for a newly fetched friends list, so changes made
 * on the server in the meantime become visible. Tests that need to control the leaderboard or stop
 * the server use their own Server instance.
 */
using Nakama;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in the xUnit "server" collection share one ServerFixture and do not run in parallel with
/// each other.
/// </summary>
[Collection("server")]
public class SocialTests
{
    /// <summary>
    /// Found is the cloned account row in the search results; Unity names instantiated copies with
    /// a "(Clone)" suffix.
    /// </summary>
    const string Friends = "UI/FriendsPanel", Found = Friends + "/searchBox/list/accountTemplate(Clone)";
    readonly string server;
    public SocialTests(ServerFixture fixture) { server = fixture.Server.Url; }

    /// <summary>Starts the game on this device (a second start with the same id is the same account).</summary>
    void SignIn(string device, string url = null)
    {
        Play.Start("SplashScreen", url ?? server);
        SystemInfo.deviceUniqueIdentifier = device;
        // Waits for the account as well as the main page, so callers can read account fields as
        // soon as this returns.
        Play.Until(() => Play.Active("UI/MainPanel") && NakamaConnection.Instance.account != null, what: "the main page");
    }

    /// <summary>Another player who talks to the server with the real client.</summary>
    static (IClient client, ISession session) Other(string url, string device, string rpc = null, string payload = null)
    {
        var uri = new Uri(url);
        // The scheme, host and port come from the server URL; "defaultkey" is the server key the
        // client authenticates with.
        var client = new Client(uri.Scheme, uri.Host, uri.Port, "defaultkey");
        // Runs the async calls off the calling thread and blocks on Result until the player
        // exists, so callers get a ready client and session.
        return Task.Run(async () =>
        {
            // The device string is used as the custom id; a new id creates a new account.
            var session = await client.AuthenticateCustomAsync(device);
            // The RPC is used to give the player server-side data, such as ranking outcomes or a
            // display name.
            if (rpc != null) await client.RpcAsync(session, rpc, payload);
            return (client, session);
        }).Result;
    }

    /// <summary>
    /// The tab names used are Normal, RequestPending and Block.
    /// </summary>
    static string Row(string tab) => Friends + "/" + tab + "Page/list/friendTemplate(Clone)";

    static void OpenFriends(int tab = 0)
    {
        // An open page is closed first, because only opening the page triggers a new fetch.
        if (Play.Active(Friends))
        {
            Play.Call(Friends + " Page.Close");
            Play.Until(() => !Play.Active(Friends), what: "the friends page to close");
        }
        // The current list is captured by reference: the wait below ends only once a different
        // list object has been assigned.
        var fetched = NakamaConnection.Instance.friends;
        Play.Call("UI/MainPanel Page.OpenPage 3");
        Play.Until(() => NakamaConnection.Instance.friends != fetched && Play.Active(Friends + "/NormalPage"), what: "the friends page");
        // Tab 1 shows RequestPending rows and tab 2 shows Block rows; tab 0 leaves the Normal page
        // selected.
        if (tab > 0) Play.Call(Friends + " FriendsPanel.SelectTab " + tab);
    }

    static void Search(string text)
    {
        // The text is typed into the input first, so the Search call that follows reads it.
        Commands.Run("type " + Friends + "/searchBox/input " + text);
        Play.Call(Friends + " FriendsPanel.Search @" + Friends + "/searchBox/input");
    }

    [Fact]
    public void OneFindsTheOtherAddsTheOtherAcceptsThenOneBlocksAndUnblocks()
    {
        // Fresh ids make both accounts new on every run.
        string one = Guid.NewGuid().ToString("N"), other = Guid.NewGuid().ToString("N");
        // The other player signs in first, which creates the account and its generated username
        // for the search.
        SignIn(other);
        var otherName = NakamaConnection.Instance.account.username;

        SignIn(one);
        OpenFriends();
        Search(otherName);
        Play.Until(() => Play.Active(Found + "/addFriend"), what: "the other in the search");
        // A new account's display name is "Guest".
        Assert.Equal("Guest", Play.Text(Found + "/displayName"));
        Play.Call(Found + " AccountTemplate.AddFriend");
        // The add button hides as soon as the request is made, without waiting for the server.
        Assert.False(Play.Active(Found + "/addFriend"));
        // Reopening fetches the list again, which should now hold exactly one sent request.
        OpenFriends();
        Play.Until(() => NakamaConnection.Instance.friends[FriendAccount.State.RequestSent].Count == 1, what: "the request sent");

        SignIn(other);
        OpenFriends(1);
        Play.Until(() => Play.Active(Row("RequestPending") + "/addFriendItems"), what: "the request");
        // Right after accepting, the row is still on the pending page but shows play items; it
        // only moves to Normal after a reopen.
        Play.Call(Row("RequestPending") + " FriendTemplate.OnAccept");
        Play.Until(() => Play.Active(Row("RequestPending") + "/playItems"), what: "the accepted friend");
        OpenFriends();
        Play.Until(() => Play.Active(Row("Normal") + "/playItems"), what: "the friend under Normal");

        SignIn(one);
        OpenFriends();
        Play.Until(() => Play.Active(Row("Normal") + "/playItems"), what: "the friend under Normal");
        // Blocking removes the row from Normal; it then appears under the Block tab.
        Play.Call(Row("Normal") + " FriendTemplate.OnBlock");
        Play.Until(() => Play.Find(Row("Normal")) == null, what: "the blocked row to go");
        OpenFriends(2);
        Play.Until(() => Play.Active(Row("Block") + "/blockUserItem"), what: "the blocked one");
        Play.Call(Row("Block") + " FriendTemplate.OnUnblock");
        Play.Until(() => Play.Find(Row("Block")) == null, what: "the unblocked row to go");
        // After the unblock, a reopened Block tab shows its fallback for an empty list.
        OpenFriends(2);
        Play.Until(() => Play.Active(Friends + "/BlockPage/list/errorFallback"), what: "an empty block list");
    }

    [Fact]
    public void WithTheServerGoneTheFriendsPageListsTheFriendsKnownAndTheConnectionProblem()
    {
        // A separate server lets this test shut the server down without affecting the shared
        // fixture.
        using var gone = new Server();
        var device = Guid.NewGuid().ToString("N");
        SignIn(device, gone.Url);
        // Another player sends this account a friend request while the server is up.
        var (client, session) = Other(gone.Url, Guid.NewGuid().ToString("N"));
        Task.Run(() => client.AddFriendsAsync(session, new[] { NakamaConnection.Instance.account.user_id })).GetAwaiter().GetResult();
        // Signing in again makes the game fetch and hold the pending request before the server
        // goes.
        SignIn(device, gone.Url);

        gone.Dispose();
        Play.Call("UI/MainPanel Page.OpenPage 3");
        // With the server gone, opening the friends page shows the connection popup and the Normal
        // page's empty fallback.
        Play.Until(() => Play.Text("UI/SimplePopup(Clone)/messageText") == "Connection problem!" && Play.Active(Friends + "/NormalPage/list/errorFallback"), what: "the problem and the friends page");
        Play.Call(Friends + " FriendsPanel.SelectTab 1");
        // The pending request known from before is still listed.
        Assert.True(Play.Active(Row("RequestPending") + "/addFriendItems"));
        Search("no-such-player");
        Play.Until(() => Play.Active(Friends + "/searchBox/list/errorFallback"), what: "the search's fallback");
    }

    [Fact]
    public void ReopenedFriendsPageShowsAFriendWhoAcceptedMeanwhile()
    {
        // The other player exists before the search, so it can be found by its username.
        var (client, session) = Other(server, Guid.NewGuid().ToString("N"));
        SignIn(Guid.NewGuid().ToString("N"));
        OpenFriends();
        Search(session.Username);
        Play.Until(() => Play.Active(Found + "/addFriend"), what: "the other in the search");
        Play.Call(Found + " AccountTemplate.AddFriend");
        Play.Until(() => !Play.Active(Found + "/addFriend"), what: "the request");
        Play.Run(0.5f);
        // The other player adds back, which the server counts as accepting the pending request.
        Task.Run(() => client.AddFriendsAsync(session, new[] { NakamaConnection.Instance.account.user_id })).GetAwaiter().GetResult();
        OpenFriends();
        Play.Until(() => Play.Active(Row("Normal") + "/playItems"), what: "the new friend under Normal");
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SearchShowsOneselfWithoutAddOrTheFallbackWhenNothingIsFound(bool self)
    {
        SignIn(Guid.NewGuid().ToString("N"));
        OpenFriends();
        // Searching for oneself finds one's own row without an add button; an unknown name gives
        // the fallback.
        Search(self ? NakamaConnection.Instance.account.username : "no-such-player");
        Play.Until(() => Play.Active(self ? Found : Friends + "/searchBox/list/errorFallback"), what: "the search result");
        Assert.False(Play.Active(Found + "/addFriend"));
        Assert.Equal(!self, Play.Active(Friends + "/searchBox/list/errorFallback"));
    }

    [Fact]
    public void RankingsListTheTopAndOneselfAfterAGapAndARowOpensThatProfile()
    {
        // Its own server means the leaderboard holds only the players made here.
        using var own = new Server();
        // The top player gets 90 trophies plus the stats checked on its profile below.
        var top = Other(own.Url, Guid.NewGuid().ToString("N"), "account_exchange",
            "{\"id\":\"\",\"costs\":{},\"outcomes\":{\"trophy\":90,\"xp\":150,\"wins\":3,\"matchs\":4,\"totalCoin\":700,\"pottes\":21}}");
        // 49 more players with 1 trophy each make 50 ranked players ahead of the signed-in one.
        for (var i = 0; i < 49; i++)
            Other(own.Url, Guid.NewGuid().ToString("N"), "account_exchange", "{\"id\":\"\",\"costs\":{},\"outcomes\":{\"trophy\":1}}");
        SignIn(Guid.NewGuid().ToString("N"), own.Url);
        Play.Call("UI/MainPanel Page.OpenPage 7");
        var rows = Play.Find("UI/RankingPanel/container").transform;
        // 52 rows: the top 50 (indexes 0 to 49), an empty gap row at index 50, and one's own row
        // at index 51 with rank 51.
        Play.Until(() => rows.childCount == 52, what: "the ranking rows");
        Assert.Equal("Top Players", Play.Text("UI/RankingPanel/tabs/Main/label"));
        Assert.Equal(top.session.Username, rows.GetChild(0).Find("nameText").GetComponent<TMP_Text>().text);
        Assert.Equal("MedalGold", rows.GetChild(0).Find("medalImage").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.Equal("90", rows.GetChild(0).Find("scoreText").GetComponent<TMP_Text>().text);
        Assert.Equal("emptyTemplate(Clone)", rows.GetChild(50).name);
        Assert.Equal("51", rows.GetChild(51).Find("rankText").GetComponent<TMP_Text>().text);
        Assert.Equal("RowMine", rows.GetChild(51).Find("backgroundImage").GetComponent<UnityEngine.UI.Image>().sprite.name);

        rows.GetChild(0).GetComponent<RankingItem>().OnCLick();
        Play.Until(() => Play.Active("UI/ProfilePanel") && Play.Get<UnityEngine.UI.Text>("UI/ProfilePanel/usernameText").text == top.session.Username, what: "the other's profile");
        // 150 xp shows as level 2.
        Assert.Equal("2", Play.Text("UI/ProfilePanel/levelText"));
        // 3 wins of 4 matches show as "3 / 4" and 75 %.
        Assert.Equal("3 / 4", Play.Text("UI/ProfilePanel/matchsText"));
        Assert.Equal("75 %", Play.Text("UI/ProfilePanel/matchsPercentText"));
        Assert.Equal("700", Play.Text("UI/ProfilePanel/totalCoinsText"));
        Assert.Equal("21", Play.Text("UI/ProfilePanel/pottesText"));
        // Another player's profile hides the name and avatar change buttons.
        Assert.False(Play.Active("UI/ProfilePanel/nameChangeButton"));
        Assert.False(Play.Active("UI/ProfilePanel/avatarChangeButton"));
    }

    [Fact]
    public void OwnProfileShowsTheAccountAndChangesTheAvatar()
    {
        SignIn(Guid.NewGuid().ToString("N"));
        // Page 5 is one's own profile, which shows the name change button.
        Play.Call("UI/MainPanel Page.OpenPage 5");
        Play.Until(() => Play.Active("UI/ProfilePanel/nameChangeButton"), what: "one's own profile");
        Assert.Equal(NakamaConnection.Instance.account.username, Play.Get<UnityEngine.UI.Text>("UI/ProfilePanel/usernameText").text);
        Assert.Equal("0 / 100", Play.Text("UI/ProfilePanel/xpText"));
        Play.Call("UI/ProfilePanel ProfilePanel.UpdateAvatar");
        Play.Until(() => Play.Active("UI/SelectAvatarPopup(Clone)/avatars"), what: "the avatar popup");
        // Choosing avatar_5 stores "5" as the avatar url and shows sprite Avatar6 in the header.
        Play.Call("UI/SelectAvatarPopup(Clone) UpdateProfilePopup.UpdateProfile @UI/SelectAvatarPopup(Clone)/avatars/avatar_5");
        Play.Until(() => Play.Get<UnityEngine.UI.Image>("UI/Header/avatarImage").sprite.name == "Avatar6", what: "the new avatar");
        Assert.Equal("5", NakamaConnection.Instance.account.avatar_url);
    }

    /// <summary>
    /// "Bo" (2 characters) and the 16-character name are too short or too long; a space or a
    /// leading digit is not valid; "Bobby_7" is accepted with no error text.
    /// </summary>
    [Theory]
    [InlineData("Bo", "Names are 3 to 15 characters long.")]
    [InlineData("Abcdefghijklmnop", "Names are 3 to 15 characters long.")]
    [InlineData("Bob Smith", "That name is not valid.")]
    [InlineData("7Bobby", "That name is not valid.")]
    [InlineData("Bobby_7", "")]
    public void RenameKeepsTheNameRules(string name, string error)
    {
        SignIn(Guid.NewGuid().ToString("N"));
        Play.Call("UI/MainPanel Page.OpenPage 5");
        Play.Call("UI/ProfilePanel ProfilePanel.UpdateName");
        const string popup = "UI/SelectNamePopup(Clone)";
        Play.Until(() => Play.Active(popup), what: "the name popup");
        Commands.Run("type " + popup + "/inputText " + name);
        Play.Call(popup + " UpdateProfilePopup.UpdateProfile @" + popup);
        // An accepted name shows in the header; a rejected one leaves "Guest".
        Play.Until(() => Play.Text(popup + "/errorText") == error && Play.Text("UI/Header/nameText") == (error == "" ? name : "Guest"), what: "the rename's outcome");
        Play.Run(0.5f);
        // After a short wait, the popup stays open only when there is an error.
        Assert.Equal(error != "", Play.Active(popup));
        Assert.Equal(error == "" ? name : "Guest", NakamaConnection.Instance.account.display_name);
    }

    [Fact]
    public void TheMainPageCountsMessagesAndTheBoxListsTheFriendRequest()
    {
        var device = Guid.NewGuid().ToString("N");
        SignIn(device);
        var id = NakamaConnection.Instance.account.user_id;
        // The RPC sets the other player's display name to Alice, which the message row shows as
        // sender.
        var (client, session) = Other(server, Guid.NewGuid().ToString("N"), "account_update", "{\"display_name\":\"Alice\"}");
        Task.Run(() => client.AddFriendsAsync(session, new[] { id })).GetAwaiter().GetResult();

        // Signing in again loads the incoming request into the message and friend counts.
        SignIn(device);
        Play.Until(() => Play.Active("UI/MainPanel/messagesPendingBadge") && Play.Text("UI/MainPanel/messagesPendingBadge/messagesPending") == "1", what: "the message count");
        Assert.Equal("1", Play.Text("UI/MainPanel/friendsPendingBadge/friendsPending"));
        Play.Call("UI/MainPanel MainPage.OpenMessageBox");
        const string row = "UI/MessageBoxPanel/messagesContainer/messageRow(Clone)";
        Play.Until(() => Play.Active(row), what: "the message row");
        Assert.Equal("Alice", Play.Text(row + "/senderLabel"));
        Assert.Equal("Alice wants to be your friend.", Play.Text(row + "/messageLabel"));
        // The request row has two buttons.
        Assert.Equal(2, Play.Find(row + "/buttonContainer").transform.childCount);
    }

    [Fact]
    public void TheMessageBoxButtonsAcceptOneRequestAndRejectTheOther()
    {
        var device = Guid.NewGuid().ToString("N");
        SignIn(device);
        var id = NakamaConnection.Instance.account.user_id;
        // Two players, Alice and Bob, each send this account a request.
        foreach (var name in new[] { "Alice", "Bob" })
        {
            var (client, session) = Other(server, Guid.NewGuid().ToString("N"), "account_update", "{\"display_name\":\"" + name + "\"}");
            Task.Run(() => client.AddFriendsAsync(session, new[] { id })).GetAwaiter().GetResult();
        }

        SignIn(device);
        Play.Until(() => Play.Text("UI/MainPanel/messagesPendingBadge/messagesPending") == "2", what: "the message count");
        Play.Call("UI/MainPanel MainPage.OpenMessageBox");
        const string row = "UI/MessageBoxPanel/messagesContainer/messageRow(Clone)";
        // Indexing with [1] waits for the second row, so both requests are listed.
        Play.Until(() => Play.Active(row + "[1]"), what: "the two rows");
        var accepted = Play.Text(row + "[0]/senderLabel");
        // The first row's first button accepts it; the second row's second button rejects the
        // other request.
        Play.Click(row + "[0]/buttonContainer/button(Clone)[0]/button");
        Play.Click(row + "[1]/buttonContainer/button(Clone)[1]/button");
        Play.Until(() => Play.Find(row) == null, what: "the rows to go");
        OpenFriends();
        // Only the accepted sender ends up as a friend, and no request stays pending.
        Assert.Equal(accepted, Assert.Single(NakamaConnection.Instance.friends[FriendAccount.State.Normal]).display_name);
        Assert.Empty(NakamaConnection.Instance.friends[FriendAccount.State.RequestPending]);
    }
}
