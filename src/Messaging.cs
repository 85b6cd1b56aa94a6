/*
 * Connects Firebase Cloud Messaging to the game once Init subscribes its handlers. New
 * registration tokens are cached in PlayerPrefs and written into the Nakama account metadata.
 * Incoming "friendlyMatch" data messages are passed to OnMatchWithFriend, and "rejectMatch" resets
 * friendly-match state and loads the Menu scene.
 */
using Firebase.Messaging;
using Firebase;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Text;

public class Messaging : MonoBehaviour
{
    public System.Action<string, string, string, string> OnMatchWithFriend;

    public void Init()
    {
        // Each Init call adds the handlers again, so calling it twice delivers every event twice.
        FirebaseMessaging.TokenReceived += OnTokenReceivedAsync;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }

    private async void OnTokenReceivedAsync(object sender, TokenReceivedEventArgs token)
    {
        // An unchanged token skips the account update.
        if (PlayerPrefs.GetString("fcm_token") == token.Token)
            return;
        PlayerPrefs.SetString("fcm_token", token.Token);
        Singleton<NakamaConnection>.Instance.account.metadata["fcmToken"] = token.Token;
        await Singleton<NakamaConnection>.Instance.UpdateAccount(new AbstractAccount()
        {
            metadata = Singleton<NakamaConnection>.Instance.account.metadata
        });
        Debug.Log("Received Registration Token: " + token.Token);
    }

    private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Debug.Log("Received a new message");
        Debug.Log(e.Message.Notification.Body);
        Debug.Log(e.Message.Data["body"]);
        if (e.Message.Data["type"] == "friendlyMatch")
        {
            try
            {
                // Any exception thrown while reading these keys or inside the handler is only
                // logged.
                OnMatchWithFriend?.Invoke(e.Message.Data["friendlySecret"], e.Message.Data["displayname"], e.Message.Data["userid"], e.Message.Data["board"]);
            }
            catch (System.Exception  err)
            {
                Debug.Log(err.Message);
            }
         }
        else if(e.Message.Data["type"] == "rejectMatch")
        {
            GameData.friendlySecret = 0;
            SceneManager.LoadScene("Menu");
            GameData.selectedBoard = null;
        }
    }

    /// <summary>
    /// Being async void, the caller cannot await the RPC or observe its failures.
    /// </summary>
    public async void PushMessage(string notif)
    {
        await Singleton<NakamaConnection>.Instance.RPC("push_message", notif);
    }
}
