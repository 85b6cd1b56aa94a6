/*
 * Fills one account row with its display name and shows the add-friend button only for other users
 * not already listed under any of the first three friend states. Pressing the button sends a
 * friend request through NakamaConnection.
 */
using System.Linq;
using RTLTMPro;
using UnityEngine;

public class AccountTemplate : MonoBehaviour
{
    [SerializeField]
    private RTLTextMeshPro displayName;
    [SerializeField]
    private GameObject addFriend;
    private Account account;

    public void Init(Account account)
    {
        this.account = account;
        displayName.text = account.display_name;
        addFriend.SetActive(Connectable());
    }

    /// <summary>
    /// Returns false for the signed-in account itself, or when the user id appears in friend state
    /// 0, 1 or 2.
    /// </summary>
    private bool Connectable()
    {
        if (account.user_id == NakamaConnection.Instance.account.user_id)
            return false;
        for (var state = 0; state < 3; state++)
        {
            if (NakamaConnection.Instance.friends[(FriendAccount.State)state].Any(f => f.user_id.Equals(account.user_id)))
            {
                return false;
            }
        }

        return true;
    }

    public async void AddFriend()
    {
        addFriend.SetActive(false);
        await NakamaConnection.Instance.AddFriendRequest(account.user_id);
    }
}
