/*
 * Shows one account row in the friend lists and runs that row's buttons. Init stores the account
 * and its relationship state, then fills the name, avatar and online status, and Redesign shows
 * the button group for that state. Each handler awaits a server call and then either redraws the
 * row or destroys it; accepting reports code 0 and blocking reports code 1 through the callback.
 * OnPlay sends a friendly-match push with a random secret and loads the Game scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RTLTMPro;
using UnityEngine.SceneManagement;

public class FriendTemplate : MonoBehaviour
{
	[SerializeField] private RTLTextMeshPro username, onlineOffline, level;
	[SerializeField] private GameObject playItems, addFriendItems, blockUserItem;
	[SerializeField] private Image avatar, background;
	[SerializeField] private Sprite onlineBackground,offlineBackground;
	[SerializeField] private GameObject onlineIndicator;
	/// <summary>
	/// Stays None for a plain Account, and Redesign then leaves all three groups as they are in the
	/// prefab.
	/// </summary>
	FriendAccount.State state = FriendAccount.State.None;
	Account account;
	Action<FriendTemplate, int > OnAction;

	public void Init(Account account, Action<FriendTemplate, int> action)
	{
		this.account = account;
		if (account is FriendAccount) state = ((FriendAccount)account).state;
		username.text = account.display_name;
		OnAction = action;

		// The avatar enum index is the account's avatar number minus one, so avatar 1 loads the
		// first name.
		Singleton<AddressableManager>.Instance.LoadSprite(((SpritesName.Avatars)(account.GetAvatar() - 1)).ToString(), (sprite) => avatar.sprite = sprite, 0);
		if(account.online)
		{
			onlineOffline.text = "آنلاین";
			onlineIndicator.SetActive(true);
		}
		else
		{
			onlineOffline.text = $"<color=#D8C023>در حال حاضر آفلاین</color>";
			onlineIndicator.SetActive(false);
		}
		Redesign();
	}

	void Redesign()
	{
		switch (state)
		{
			case FriendAccount.State.Normal:
				playItems.SetActive(true); addFriendItems.SetActive(false);	blockUserItem.SetActive(false); break;
			case FriendAccount.State.RequestPending:
				playItems.SetActive(false); addFriendItems.SetActive(true); blockUserItem.SetActive(false);break;
			case FriendAccount.State.Block:
				playItems.SetActive(false); addFriendItems.SetActive(false); blockUserItem.SetActive(true);break;
		}
	}

	public void OnPlay()
	{
		var secretBytes = new byte[4];
		// Fills four bytes from the cryptographic generator to seed the match secret.
		using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create()) rng.GetBytes(secretBytes);
		// The modulo gives 0 to int.MaxValue − 10001, so after adding 10000 the secret lies
		// between 10000 and int.MaxValue − 1.
		GameData.friendlySecret = 10000u + BitConverter.ToUInt32(secretBytes, 0) % (uint)(int.MaxValue - 10000);
			
			// The same secret is stored in GameData and sent in the payload.
			var pushMessage = new PushMessage<MatchRequest>()
			{
				to = account.user_id,
				notification = new Notification() { body = Singleton<NakamaConnection>.Instance.account.display_name + " تو را به رقابت دعوت می کنه", title = "رقابت بکنیم" },
				data = new MatchRequest() { @type = "friendlyMatch", body = "friendl match", title = "Title of Your Notification in Title", displayname = Singleton<NakamaConnection>.Instance.account.display_name, friendlySecret = GameData.friendlySecret, userid = Singleton<NakamaConnection>.Instance.account.user_id, board = "board_0" }
			};
			
			// Requires a Messaging component in the scene; the push is sent as JSON.
			FindObjectOfType<Messaging>().PushMessage(pushMessage.ToJson());
			GameData.playMode = PlayMode.Online;
			// The board is fixed to board_0, matching the board named in the payload.
			GameData.selectedBoard = Singleton<NakamaConnection>.Instance.remoteConfigs.boards.items["board_0"];
			SceneManager.LoadScene("Game");
	}

	public async void OnAccept()
	{
		await Singleton<NakamaConnection>.Instance.AcceptFriendRequest(account.user_id);
		// The callback runs before the state becomes Normal and the row is redrawn without a
		// refetch.
		OnAction?.Invoke(this, 0);
		state = FriendAccount.State.Normal;
		Redesign();
	}

	public async void OnReject()
	{
		await Singleton<NakamaConnection>.Instance.DeleteFriendRequest(account.user_id);
		// A rejected row is removed without calling the callback.
		Destroy(gameObject);
	}

	public async void OnBlock()
	{
		await Singleton<NakamaConnection>.Instance.BlockFriendRequest(account.user_id);
		OnAction?.Invoke(this, 1);
		Destroy(gameObject);
	}

	public async void OnUnblock()
	{
		// Unblocking uses the same delete call as rejecting a request.
		await Singleton<NakamaConnection>.Instance.DeleteFriendRequest(account.user_id);
		Destroy(gameObject);
	}
}
