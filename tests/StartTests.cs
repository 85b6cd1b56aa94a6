/*
 * A fresh device is signed in on the shared server and its main page and header are checked.
 */
using Xunit;

[Collection("server")]
public class StartTests
{
    readonly string server;
    public StartTests(ServerFixture fixture) { server = fixture.Server.Url; }

    [Fact]
    public void NewDeviceSignsInAndSeesTheMainPageWithItsWallet()
    {
        Play.Start("SplashScreen", server);
        // A new account starts with 500 coins, named Guest at level 1; the terms popup appears
        // after the splash screen is gone.
        Play.Until(() => Play.Active("UI/MainPanel") && Play.Text("UI/Header/coinIndicator/valueText") == "500", what: "the main page");
        Assert.Equal("Guest", Play.Text("UI/Header/nameText"));
        Assert.Equal("1", Play.Text("UI/Header/levelText"));
        Assert.True(Play.Active("UI/MainPanel/swiper/scrollHolder/boards"));
        Play.Until(() => Play.Find("SplashScreen") == null, what: "the splash screen to go");
        Play.Until(() => Play.Active("UI/TermsPopup(Clone)"), what: "the terms popup");
    }
}
