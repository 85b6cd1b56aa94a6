/*
 * Links the menu scene to connection events. On Start it subscribes to the disconnect, ban,
 * update-required, maintenance and connect events, and routes friend match invitations from
 * Messaging to this panel. It then checks whether to prompt for a name or a rating. Every handler
 * except the ban handler unsubscribes on its first call, so each of those prompts appears once for
 * this panel. An invitation's details are kept in a dictionary that the accept and reject buttons
 * read later.
 */
using System;
using System.Collections.Generic;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

public class NetworkHandlingPanel : MonoBehaviour
{
    [SerializeField]
    GameObject friendlyMatchPanel;

    [SerializeField]
    private RTLTMPro.RTLTextMeshPro friendNameText;

    Dictionary<string, string> friendlyMatchData;

    Messaging messaging;
    private void Awake()
    {
        // Clears any popup requests still queued, and the active slot, as soon as the panel
        // awakes.
        PopUpManager.Instance.Clear();
    }

    void Start()
    {
        Singleton<NakamaConnection>.Instance.OnDisconnect += NakamaConnection_DisconnectHandler;
        Singleton<NakamaConnection>.Instance.OnBan += NakamaConnection_BanHandler;
        Singleton<NakamaConnection>.Instance.UpdateNeed += NakamaConnection_UpdateNeedPanelHandler;
        Singleton<NakamaConnection>.Instance.UntilMaintenance += NakamaConnection_UntilMaintenanceHandler;
        Singleton<NakamaConnection>.Instance.OnConnect += NakamaConnection_ConnectHandler;
        messaging = FindObjectOfType<Messaging>();
        messaging.OnMatchWithFriend = Messaging_OnMatchWithFriend;
        messaging.Init();

        // Both checks read the account as it is at Start and return early when it is null.
        CheckNameSelected();
        CheckToPopRatingUs();
    }

    /// <summary>
    /// This unsubscribes at once, so only the first connect event reaches it. If that event is not
    /// the first connection, purchases, notifications, ads and analytics are never set up from
    /// here.
    /// </summary>
    void NakamaConnection_ConnectHandler(bool firstConnection)
    {
        Singleton<NakamaConnection>.Instance.OnConnect -= NakamaConnection_ConnectHandler;

        if (!firstConnection)
        {
            return;
        }

        PurchaseManager.instance.Init(PurchaseManager_InitHandler);

        LocalNotification.Initialize(Singleton<NakamaConnection>.Instance.account.display_name);

        Ads.instance.Init();
        Analytics.SetCustomId(Singleton<NakamaConnection>.Instance.account.user_id);
        Analytics.Funnel("sessionStart");
        // The terms popup is queued three seconds after these services start.
        Invoke(nameof(ShowTerms), 3f);
    }

    void PurchaseManager_InitHandler(IAPResponse<bool> response)
    {
    }

    void ShowTerms()
    {
        // Shown once per device, because the flag is saved right after the popup is queued, not
        // when the user accepts it.
        if (Prefs.GetBool("terms"))
        {
            return;
        }

        PopUpManager.Instance.PopUp(new Popup.Data
        {
            mode = Popup.Mode.TermsPopup,
            closable = false
        });

        Prefs.SetBool("terms", true);
    }

    void CheckNameSelected()
    {
        if (Singleton<NakamaConnection>.Instance.account == null)
        {
            return;
        }

        // Guests are recognised by a display name equal to the localized guest label. Once they
        // have at least three wins, the mentor's callback queues a name popup that cannot be
        // closed.
        if (Singleton<NakamaConnection>.Instance.account.display_name == LocalizationExt.L("guest") && Singleton<NakamaConnection>.Instance.account.GetWins() >= 3)
        {
            Mentor.Show(Mentor.Figure.Thinking, LocalizationExt.L("rename_intro"), null, (_, __) =>
            {
                PopUpManager.Instance.PopUp(new Popup.Data
                {
                    mode = Popup.Mode.SelectNamePopup,
                    closable = false
                });
            });
        }
    }

    void NakamaConnection_DisconnectHandler()
    {
        // Unsubscribing first means repeated disconnects show only one popup.
        Singleton<NakamaConnection>.Instance.OnDisconnect -= NakamaConnection_DisconnectHandler;

        // With a saved account key the user may retry or continue offline. Without one, retry is
        // the only choice and sits on the decline button.
        if (PlayerPrefs.HasKey("account"))
        {
            PopUpManager.Instance.PopUp(new Popup.Data
            {
                message = LocalizationExt.L("connect_problem"),
                accept = LocalizationExt.L("retry_l"),
                onAccept = Relaod,
                decline = LocalizationExt.L("offline_mode"),
                onDecline = LoadOffline,
                closable = false
            });
        }
        else
        {
            PopUpManager.Instance.PopUp(new Popup.Data
            {
                message = LocalizationExt.L("connect_problem"),
                decline = LocalizationExt.L("retry_l"),
                onDecline = Relaod,
                closable = false
            });
        }
    }

    void Relaod()
    {
        // The connection object is destroyed before Menu reloads, so it does not carry over into
        // the new scene.
        Destroy(Singleton<NakamaConnection>.Instance.gameObject);
        SceneManager.LoadScene("Menu");
    }

    void LoadOffline()
    {
        // Sets offline play before handing control to the Loading object.
        GameData.playMode = PlayMode.Offline;
        FindObjectOfType<Loading>().OnNakamaConnect(true);
    }

    void NakamaConnection_UpdateNeedPanelHandler(int version, bool isForce)
    {
        Singleton<NakamaConnection>.Instance.UpdateNeed -= NakamaConnection_UpdateNeedPanelHandler;
        var data = new Popup.Data
        {
            message = LocalizationExt.L("popup_update_message"),
            closable = false,
            closeAfterClickButton = !isForce
        };

        // A forced update shows one button, in the decline slot, that opens the store while the
        // popup stays up. An optional update closes after either click, and only accept opens the
        // store.
        data.decline = LocalizationExt.L(isForce ? "popup_update_accept" : "button_decline");
        data.accept = isForce ? null : LocalizationExt.L("popup_update_accept");

        if (isForce)
        {
            data.onDecline = UpdateGame;
        }
        else
        {
            data.onAccept = UpdateGame;
        }

        PopUpManager.Instance.PopUp(data);
    }

    void UpdateGame()
    {
        // The download address is looked up by the app store that the purchase manager reports.
        Application.OpenURL(StoreData.data[PurchaseManager.instance.appStore].downloadURL);
    }

    void NakamaConnection_BanHandler(string message)
    {
        // This handler stays subscribed, so every ban event queues another popup with the same
        // localized message.
        PopUpManager.Instance.PopUp(new Popup.Data
        {
            message = LocalizationExt.L("popup_ban_message"),
            decline = LocalizationExt.L("popup_ban_submit"),
            onDecline = Contact
        });
    }

    void Contact()
    {
        // Opens the contact route with a fixed subject, then quits the app.
        Utils.Contact("8Ball-Ban");
        Application.Quit();
    }

    void NakamaConnection_UntilMaintenanceHandler(int remainingTime)
    {
        Singleton<NakamaConnection>.Instance.UntilMaintenance -= NakamaConnection_UntilMaintenanceHandler;
        // The remaining seconds go in as metadata, and MaintenancePopup reads them as the start of
        // its countdown.
        PopUpManager.Instance.PopUp(new Popup.Data
        {
            mode = Popup.Mode.MaintenancePopup,
            metadata = remainingTime
        });
    }

    #region Multiplayer

    public void Messaging_OnMatchWithFriend(string friendlySecret, string displayname, string userid, string board)
    {
        // A newer invitation replaces the stored one, and the buttons always act on the latest.
        friendlyMatchData = new Dictionary<string, string>
        {
            { "friendlySecret", friendlySecret },
            { "displayname", displayname },
            { "userid", userid },
            { "board", board }
        };
        friendNameText.text = displayname;
        friendlyMatchPanel.SetActive(true);
        // The invitation panel hides itself after fifteen seconds, but the stored details remain.
        Utils.Invoke(this, () => friendlyMatchPanel.SetActive(false), 15f);
    }

    public void AcceptMatchRequest()
    {
        // The secret arrives as text and must parse as an unsigned int, or uint.Parse throws.
        GameData.friendlySecret = uint.Parse(friendlyMatchData["friendlySecret"]);
        GameData.playMode = PlayMode.Online;
        // The board key must exist in the remote config boards, or the lookup throws.
        GameData.selectedBoard = Singleton<NakamaConnection>.Instance.remoteConfigs.boards.items[friendlyMatchData["board"]];
        SceneManager.LoadScene("Game");
    }

    public void RejectMatchRequest()
    {
        friendlyMatchPanel.SetActive(false);
        // The push is addressed by the inviter's user id, and its data carries the type
        // rejectMatch.
        var data = new PushMessage<Dictionary<string, string>>
        {
            to = friendlyMatchData["userid"],
            notification = new Notification { body = friendlyMatchData["displayname"] + " رقابت تو را رد کرد!", title = "رد رقابت" },
            data = new Dictionary<string, string> { { "body", "reject friendly match" }, { "title", "Title of Your Notification in Title" }, { "type", "rejectMatch" } }
        }.ToJson();
        messaging.PushMessage(data);
    }

    #endregion

    public void CheckToPopRatingUs()
    {
        var account = Singleton<NakamaConnection>.Instance.account;

        // Only players with at least five wins are asked.
        if (account == null || account.GetWins() < 5)
        {
            return;
        }

        // Whole hours since the Unix epoch. A missing nextRateTime counts as 0, so the first
        // eligible check always asks.
        var epochHours = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalHours;
        var nextRateTime = account.MetaContain("nextRateTime") ? account.MetaAsInt("nextRateTime") : 0;

        if (nextRateTime < epochHours)
        {
            var popupData = new Popup.Data
            {
                message = LocalizationExt.L("rating_question"),
                accept = LocalizationExt.L("button_accept"),
                decline = LocalizationExt.L("button_decline"),
                onAccept = () =>
                {
                    // Accepting only opens the rating popup and stores no new time here.
                    PopUpManager.Instance.PopUp(new Popup.Data
                    {
                        mode = Popup.Mode.RatingPopup
                    });
                },
                onDecline = () =>
                {
                    Utils.Contact("My rate is ...");
                    // Declining postpones the next prompt by 168 hours, one week: a decline at
                    // hour 480000 stores 480168, and the updated metadata is sent to the server.
                    account.metadata["nextRateTime"] = epochHours + 168;
                    Singleton<NakamaConnection>.Instance.UpdateAccount(new AbstractAccount
                    {
                        metadata = account.metadata
                    });
                }
            };

            PopUpManager.Instance.PopUp(popupData);
        }
    }

    void OnApplicationFocus(bool focus)
    {
        // Notifications already delivered are dismissed on regaining focus, but only once
        // LocalNotification is initialized.
        if (focus && LocalNotification.IsInit)
        {
            LocalNotification.DismissAllRecievedNotifications();
        }
    }
}
