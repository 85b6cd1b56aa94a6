/*
 * Drives the main menu page: on opening it loads the player's account, prunes the swiper's card
 * list to the features the player has unlocked, and then lays out and animates the swiper. It also
 * fills in the badges for mini-games, pending friend requests and unread messages. Two handlers,
 * PlayMinigame and OpenTower, are hooked to PopUpManager's onAllPopupsClosed event. They re-run
 * whenever the popup queue empties, so an automatic page jump waits until no popup is showing.
 * OnMenuSelect turns the selected card into a scene load, a page navigation or a computer-match
 * request.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nakama.TinyJson;
using DG.Tweening;
using RTLTMPro;
using UnityEngine;

public class MainPage : Page {
    [SerializeField] Swiper swiper;
    [SerializeField] GameObject overlay;
    [SerializeField] RTLTextMeshPro friendsPending;
    [SerializeField] RTLTextMeshPro messagesPending;
    [SerializeField] MiniGamesPanel miniGamesPanel;
    [SerializeField] CoinSpawner videoRewardCoinEffect;

    /// <summary>
    /// Set by CalculatebadgesAsync when any fortune play is available, and consumed by PlayMinigame
    /// so the mini-games page auto-opens at most once per badge calculation.
    /// </summary>
    bool hasMinigame = false;
    Vector3 minigameSwiperPosition;

    /// <summary>
    /// Swiper padding indexed by the number of cards, so the card count must stay between 0 and 4.
    /// For example, with three cards left after pruning, the padding is -490.
    /// </summary>
    int[] paddings = new int[] { 0, 8, -240, -490, -740 };
    List<Message> messageList = new List<Message>();
    
    public override async void Open(Data data) {
        this.data = data;
        gameObject.SetActive(true);

        Account user = await NakamaConnection.Instance.GetAccount();
        if (user != null) {
            int level = user.GetLevel();
            int xpLevel = Header.GetLevelPreperties(user.GetXP()).Item3;

            // Players whose XP-derived level is below 3 lose the mini-games card. Otherwise
            // PlayMinigame is unsubscribed before being subscribed, so reopening the page does not
            // stack duplicate handlers.
            if (xpLevel < 3) {
                Card item = swiper.dataProvider.Find((c) => c.id == "miniGames");
                if (item != null) swiper.dataProvider.Remove(item);
            } else {
                PopUpManager.Instance.onAllPopupsClosed -= PlayMinigame;
                PopUpManager.Instance.onAllPopupsClosed += PlayMinigame;
            }

            // This runs only when the stored level lags behind the XP-derived level and that level
            // is exactly 3. In that case a lucky-shot fortune is performed once and its data is
            // cached in GameData.
            if (level < xpLevel && xpLevel == 3) {
                Result<FortuneLuckyShot> result = await NakamaConnection.Instance.PerformFortune<Result<FortuneLuckyShot>>(Fortune.Type.luckyShot, 0);
                if (result != null && result.response == Error.None) {
                    GameData.fortuneLuckyShotData = result.data;
                }
            }

            if (NakamaConnection.Instance.currentTower == null) {
                Card item = swiper.dataProvider.Find((c) => c.id == "towers");
                if (item != null) swiper.dataProvider.Remove(item);
            } else {
                PopUpManager.Instance.onAllPopupsClosed -= OpenTower;
                PopUpManager.Instance.onAllPopupsClosed += OpenTower;
                // OpenTower is called right away as well as on popup close. Its own guards decide
                // whether the tower page can open now.
                OpenTower();
            }
        }

        if (!swiper.gameObject.activeSelf) {
            swiper.gameObject.SetActive(isOpen = true);
            if (animator == null) animator = swiper.GetComponent<Animator>();
            animator.SetTrigger("open");
        }

        swiper.metadata = NakamaConnection.Instance.remoteConfigs;
        // The padding must be set before Init, after both prunings have fixed the card count.
        swiper.padding = paddings[swiper.dataProvider.Count];
        swiper.Init();

        if (swiper.GetSwipeItem("miniGames") != null) {
            // The badge calculation only runs when a mini-games swipe item exists, which means it
            // only runs after Init has built the items.
            await CalculatebadgesAsync("miniGames");
        }
        
        // The overlay stays up during the first ten tutorial steps and in offline play.
        overlay.SetActive(Prefs.tutorStep < 10 || GameData.playMode == PlayMode.Offline);
        GetFriends();
        GetMessages();
    }

    public void ShowAd() {
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.MainPage, "WhatchVideoAd");
        if (videoRewardCoinEffect == null)
            videoRewardCoinEffect = FindObjectOfType<CoinSpawner>();

        Ads.instance.ShowRewarded();
    }

    private async Task<Card> CalculatebadgesAsync(string id) {
        Card itemData = swiper.dataProvider.Find((d) => d.id == id);
        SwipeItem swiperItem = swiper.GetSwipeItem(id);

        if (GameData.playMode == PlayMode.Offline) return itemData;

        // The badge is rebuilt from zero on every call, so repeated opens do not accumulate
        // counts. Offline mode returns early and keeps the previous badge.
        itemData.badge = 0;

        if (id == "miniGames") {
            // Fortunes
            FortuneWheelData fortuneWheelData = await NakamaConnection.Instance.GetFortune<FortuneWheelData>(Fortune.Type.wheel);
            // A null fortune response counts as zero. For example, one wheel spin plus two lucky
            // shots gives a badge of 3. When a fortune has none left, a local notification is
            // scheduled for when it refills.
            itemData.badge += fortuneWheelData == null ? 0 : fortuneWheelData.availables;

            if (fortuneWheelData != null && fortuneWheelData.availables == 0) 
                LocalNotification.ScheduleMiniGameNotification(Fortune.Type.wheel, fortuneWheelData.RemainWaitTimeSeconds());

            FortuneLuckyShot fortuneLuckyShotData = await NakamaConnection.Instance.GetFortune<FortuneLuckyShot>(Fortune.Type.luckyShot);
            itemData.badge += fortuneLuckyShotData == null ? 0 : fortuneLuckyShotData.availables;

            if (fortuneLuckyShotData != null && fortuneLuckyShotData.availables == 0) 
                LocalNotification.ScheduleMiniGameNotification(Fortune.Type.luckyShot, fortuneLuckyShotData.RemainWaitTimeSeconds());

            hasMinigame = itemData.badge > 0;
            // The card's world position is stored so the mini-games page can be opened with it as
            // metadata, including later from PlayMinigame.
            minigameSwiperPosition = swiperItem.transform.position;

            PlayMinigame();
        }

        MainItem mainItem = swiperItem as MainItem;
        if (mainItem) mainItem.UpdateBadge();

        return itemData;
    }

    void PlayMinigame() {
        // While popups are queued or showing, this does nothing. It is retried through
        // onAllPopupsClosed.
        if (PopUpManager.Instance.QueueCount > 0 || PopUpManager.Instance.HasActivePopup) return;

        if (hasMinigame && !miniGamesPanel.isFortunesPlayChecked) {
            hasMinigame = false;
            Navigator.instance.OpenPage(Page.Mode.MiniGames, new Page.Data() { metadata = minigameSwiperPosition });
        } else {
            // When nothing is playable, or the check is already done, the panel is marked as
            // checked. While that flag stays true, later calls stop auto-opening the page.
            miniGamesPanel.isFortunesPlayChecked = true;
        }
    }

    public void OpenTower() {
        if (
            PopUpManager.Instance == null
            || PopUpManager.Instance.QueueCount > 0
            || PopUpManager.Instance.HasActivePopup
            || NakamaConnection.Instance.currentTower == null
            || GameData.endMatchResult == null
            || Navigator.instance == null
            || GameData.endMatchResult.tower == null
            || GameData.endMatchResult.tower.response == -5
        ) {
            // The guard requires no popups, a current tower, and an end-match tower result whose
            // response is not -5.
            return;
        }

        Navigator.instance.OpenPage(Page.Mode.Tower, new Page.Data() { metadata = GameData.endMatchResult.tower });
        // The consumed result is cleared, so later popup-close events do not reopen the tower page
        // for the same match.
        GameData.endMatchResult.tower = null;
    }

    public void OnMenuSelect() {
        if (Prefs.tutorStep < 10 || swiper.dataProvider[swiper.selectedIndex].id == "tutorials") {
            // The tutorial takes priority. Before step 10 any card starts the tutorial game, and
            // afterwards the tutorials card starts an offline practice game. Both load the Game
            // scene with a zero-cost board.
            GameData.playMode = Prefs.tutorStep < 10 ? PlayMode.Tutorial : PlayMode.Offline;
            if (GameData.playMode == PlayMode.Offline) Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.MainPage, "PlayPracticeMode");

            GameData.selectedBoard = CreateFakeBoard();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        } else {
            if (swiper.dataProvider[swiper.selectedIndex].id == "miniGames") {
                Navigator.instance.OpenPage(Page.Mode.MiniGames, new Page.Data() { metadata = swiper.SelectedItemTransform.position });
            } else if (swiper.dataProvider[swiper.selectedIndex].id == "towers") {
                Navigator.instance.OpenPage(Page.Mode.Tower);
            } else {
                if (Prefs.tutorStep < 20) {
                    NakamaConnection.Instance.RequestComputerMatch();
                    // Before tutorial step 20, the remaining cards request a computer match. This
                    // returns early, so selectedIndex is not reset.
                    return;
                } else {
                    Navigator.instance.OpenPage(Page.Mode.Board);
                }
            }
        }

        // Resetting to -1 clears the selection after navigating.
        swiper.selectedIndex = -1;
    }

    public void GetFriends() {
        // The friend badge is only shown when there are pending requests. It is never hidden here,
        // so the badge's parent starts inactive.
        if (GameData.playMode == PlayMode.Offline || NakamaConnection.Instance.friends.IsNullOrEmpty()) return;

        List<FriendAccount> friendsRequestPending = NakamaConnection.Instance.friends[FriendAccount.State.RequestPending];
        if (!friendsRequestPending.IsNullOrEmpty()) {
            friendsPending.text = friendsRequestPending.Count.ToString();
            friendsPending.transform.parent.gameObject.SetActive(true);
        }
    }

    async void GetMessages() {
        if (GameData.playMode == PlayMode.Offline) return;

        // The fetched list is kept so OpenMessageBox can pass the same messages to the message box
        // page.
        messageList = await NakamaConnection.Instance.GetMessages();

        if (!messageList.IsNullOrEmpty()) {
            messagesPending.text = messageList.Count.ToString();
            messagesPending.transform.parent.gameObject.SetActive(true);
        }
    }

    public void OpenMessageBox() {
        Navigator.instance.OpenPage(Page.Mode.MessageBox, new Page.Data() { metadata = messageList });
    }

    private Board CreateFakeBoard() {
        // This is a local board for tutorial and practice games: every cost and prize is zero, and
        // only the goal length is set.
        return new Board {
            id = "board_0",
            unlockAt = 0,
            cost = new Dictionary<string, int> { { "coin", 0 } },
            winPrizes = new Dictionary<string, int> {
                { "trophy", 0 },
                { "coin", 0 },
                { "point", 0 }
            },
            losePrizes = new Dictionary<string, int> { { "xp", 0 } },
            goalPrizes = new Dictionary<string, int> { { "length", 110 } }
        };
    }

    public async void GetMatchs() {
        Payload payload = new Payload() {
            limit = 100,
            isAuthoritative = false,
            label = null,
            min_size = 0,
            max_size = 4
        };

        // This calls the match_list RPC with a JSON filter for up to 100 non-authoritative matches
        // of size 0 to 4, and prints the raw response payload.
        print((await NakamaConnection.Instance.RPC("match_list", payload.ToJson())).Payload);
    }

    /// <summary>
    /// Serialized with TinyJson's ToJson, so the field names become the JSON keys the RPC receives.
    /// </summary>
    class Payload {
        public int limit;
        public bool isAuthoritative;
        public string label;
        public int min_size;
        public int max_size;
    }
}
