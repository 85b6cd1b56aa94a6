/*
 * Builds one inbox row. Only friend requests are handled: they get the sender and the text, plus
 * accept and reject buttons that call the server with the sender id.
 */
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;


public class MessageRow : MonoBehaviour
{
    [SerializeField] private Image typeImage;
    [SerializeField] private RTLTextMeshPro senderLabel;
    [SerializeField] private RTLTextMeshPro messageLabel;
    [SerializeField] private ButtonManager button;
    [SerializeField] private RectTransform buttonContainer;



    /// <summary>
    /// Other message types leave the row's labels untouched and add no buttons.
    /// </summary>
    public void Init(Message.Type messageType, string senderId, string senderName, string message)
    {
        switch (messageType)
        {
            case Message.Type.FriendRequest:

                senderLabel.text = senderName;
                messageLabel.text = message;

                var acceptButton = Instantiate(button, buttonContainer);
                acceptButton.Init("قبول کردن", SpritesName.Buttons.GreenButton, async () =>
                {
                    await Singleton<NakamaConnection>.Instance.AcceptFriendRequest(senderId);
                    // The row is destroyed only after the server call returns, so it stays on
                    // screen while the request runs.
                    Destroy(gameObject);
                });

                var rejectButton = Instantiate(button, buttonContainer);
                rejectButton.Init("رد کردن", SpritesName.Buttons.RedButton, async () =>
                {
                    await Singleton<NakamaConnection>.Instance.DeleteFriendRequest(senderId);
                    Destroy(gameObject);
                });

                break;
        }
    }
}
