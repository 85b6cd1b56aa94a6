/*
 * Shows the friends page: Open fetches the friend lists and then shows tab 0. Each tab index is
 * cast to FriendAccount.State to choose its list of friends, so tab order must follow that enum.
 * lists[3] holds user search results and is filled only by Search.
 */
using UnityEngine;
using TMPro;
using RTLTMPro;
using UnityEngine.UI;

using UnityEngine.SceneManagement;
using UnityEngine.iOS;

public class FriendsPanel : Page
{
	[SerializeField] private RTLTextMeshPro username;
	[SerializeField] private GameObject searchBox;
	[SerializeField] private Button[] tabs;
	[SerializeField] private GameObject[] pages;
	[SerializeField] private ListContainer[] lists;
	[SerializeField] private FriendTemplate friendTemplate;
	[SerializeField] private AccountTemplate accountTemplate;

	int selectedTab = -1;

	public override async void Open(Page.Data data)
	{
		base.Open(data);
		username.text = Singleton<NakamaConnection>.Instance.account.username;
		await Singleton<NakamaConnection>.Instance.FetchFriends();
		// Resetting to −1 makes SelectTab(0) rebuild even when tab 0 was already selected.
		selectedTab = -1;
		SelectTab(0);
	}

	public void SelectTab(int selectedTab)
	{
		if (this.selectedTab == selectedTab) return;
		this.selectedTab = selectedTab;
		for (int i = 0; i < tabs.Length; i++)
		{
			tabs[i].interactable = i != selectedTab;
			// Every tab is passed to Activate so that the other pages are hidden.
			Activate(i);
		}
	}

	void Activate(int index)
	{
		var active = index == selectedTab;
		pages[index].SetActive(active);
		if (!active) return;

		var list = Singleton<NakamaConnection>.Instance.friends[(FriendAccount.State)selectedTab];
		// The list is cleared first, and the fallback shows when there are no entries.
		lists[index].Clear();
		lists[index].errorFallback.SetActive(list.Count <= 0);
		foreach (var item in list)
		{
			// Rows get no callback, so accept and block events are not reported back here.
			Instantiate(friendTemplate, lists[index].transform).Init(item, null);
		}
	}

	public async void Search(TMP_InputField input)
	{
		var response = await Singleton<NakamaConnection>.Instance.FindUsers(input.text);
		// A null response, an error, or empty data all count as failure, which shows the fallback.
		var success = response?.response == Error.None && !Utils.IsNullOrEmpty(response.data);
		
		lists[3].Clear();
		lists[3].errorFallback.SetActive(!success);
		if (success)
		{
			foreach (var item in response.data)
			{
				Instantiate(accountTemplate, lists[3].transform).Init(item);
			}
		}
	}
}
