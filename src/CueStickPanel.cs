/*
 * Builds a two-tab cue-stick list from the remote configs and the account's owned cues, and lets
 * the player equip an owned cue or buy a standard one. Open fills ownedCues and standardCues,
 * sorts both by numeric id, and shows the owned tab. SelectTab destroys the current rows and
 * creates one template for each entry of the list that the selected tab maps to. A successful
 * Purchase calls SetInHandCue, which calls Open again, so both lists are rebuilt with the bought
 * cue on the owned side. Tutorial progress in Prefs.tutorStep is advanced from SelectTab and
 * SetInHandCue through UpdateTutorHints.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

using Juicer;

using RTLTMPro;

public class CueStickPanel: Page
{
	public enum Tabs { None = -1, OwnedCues, StandardCues }

	/// <summary>
	/// Starts at None, so items returns null until SelectTab is called.
	/// </summary>
	[SerializeField] private Tabs selectedTab = Tabs.None;
	[SerializeField] private ScrollRect scrollRect;
	[SerializeField] private VerticalLayoutGroup list;
	[SerializeField] private Indicator coinIndicator;  
	[SerializeField] private ShopCueTemplate ownedCueItemtemplate,cueItemtemplate;
	[SerializeField] GameObject waitingPanel, tutorOverlay, tutorArrow;
	[SerializeField] private Button[] tabs;

	private int selectedProductIndex;
	/// <summary>
	/// Empty until the first Open reads the account's selected cue; after that Open keeps the local
	/// value and does not overwrite it.
	/// </summary>
	private string inhandCueID = "";
	private List<ShopCueTemplate.CueItem> ownedCues,standardCues;

	public void SelectTab(int selectedTab)
	{
		// The first tab selection moves the tutorial from step 20 to 21 and the next one from 21
		// to 22; at any other step nothing changes here.
		if (Prefs.tutorStep == 20) UpdateTutorHints(21);
		else if (Prefs.tutorStep == 21) UpdateTutorHints(22);

		this.selectedTab = (Tabs) selectedTab;
		// Only the current tab's button is disabled, so it cannot be pressed again; button order
		// must match the Tabs values.
		for (int i = 0; i < tabs.Length; i++) tabs[i].interactable = i != selectedTab;
		// Destroy is deferred to the end of the frame, so the old rows are still children while
		// the new ones are added.
		foreach (Transform item in list.transform) Destroy(item.gameObject);
		for (int i = 0; i < items.Count; i++)
		{
			if (this.selectedTab == Tabs.OwnedCues) {
				// The row whose id equals inhandCueID is drawn as InHand; owned rows call
				// SetInHandCue and shop rows call Purchase.
				Instantiate(ownedCueItemtemplate, list.transform).Init(i, items[i], inhandCueID == items[i].powersData.idString ? ShopCueTemplate.State.InHand : ShopCueTemplate.State.Owned, SetInHandCue);
			}
			else Instantiate(cueItemtemplate, list.transform).Init(i, items[i], ShopCueTemplate.State.InShop, Purchase);
		}
	}

    /// <summary>
    /// Returns null for None, so SelectTab only works when given 0 or 1.
    /// </summary>
    List<ShopCueTemplate.CueItem> items
	{
		get
		{
			switch (selectedTab)
			{
				case Tabs.OwnedCues: return ownedCues;
				case Tabs.StandardCues: return standardCues;
				default: return null;
			}
		}
	}

    public override void Open(Page.Data data)
	{
		base.Open(data);
		waitingPanel.SetActive(true);

		// New lists on each call, because Open also runs after every equip.
		ownedCues = new List<ShopCueTemplate.CueItem>();
		standardCues = new List<ShopCueTemplate.CueItem>();

		var shopItems = Singleton<NakamaConnection>.Instance.remoteConfigs.shop.items.Values;
		var cues = Singleton<NakamaConnection>.Instance.remoteConfigs.cues;
		var myCues = Singleton<NakamaConnection>.Instance.account.GetCues(Singleton<NakamaConnection>.Instance.remoteConfigs);
		if (string.IsNullOrEmpty(inhandCueID)) inhandCueID = Singleton<NakamaConnection>.Instance.account.GetSelectedCuePowerData(Singleton<NakamaConnection>.Instance.remoteConfigs).idString;
		// cue_1 is added to the owned list with no shop item, so it appears even when the shop
		// config does not list it.
		ownedCues.Add(new ShopCueTemplate.CueItem(null, cues["cue_1"], SpritesName.Cues.Cue1));
		
		foreach (var item in shopItems)
		{
			// The sprite enum is indexed by the cue's numeric id minus one, so id 3 gives enum
			// value 2; shop items that are neither owned nor in the standard category are skipped.
			if (myCues.ContainsKey(item.id)) ownedCues.Add(new ShopCueTemplate.CueItem(item, myCues[item.id], (SpritesName.Cues)(cues[item.id].id - 1)));
			else if(cues.ContainsKey(item.id) && cues[item.id].category == "standard") standardCues.Add(new ShopCueTemplate.CueItem(item, cues[item.id], (SpritesName.Cues)(cues[item.id].id - 1)));
		}

		// Sorting by id gives a fixed order whatever order the dictionary enumerates in.
		ownedCues.Sort((a,b)=> a.powersData.id.CompareTo(b.powersData.id));
		standardCues.Sort((a,b)=> a.powersData.id.CompareTo(b.powersData.id));

		waitingPanel.SetActive(false);
		if (coinIndicator.gameObject.activeSelf) coinIndicator.value = Singleton<NakamaConnection>.Instance.account.GetCoin();
		Navigator.instance?.UpdateHeader();
		// Every load returns to the owned tab.
		SelectTab((int)Tabs.OwnedCues);
	}

	void UpdateTutorHints(int step) {
		// Reads the stored step before it is updated below: a call with 30 while at 22 keeps the
		// overlay on, and only the later call from the dialog callback, which sees 30, turns it
		// off.
		bool isTutoring = Prefs.tutorStep >= 20 && Prefs.tutorStep < 30;
		// Lower steps are ignored, so progress never moves backwards.
		if (step < Prefs.tutorStep) return;
		if (step == 30 && Prefs.tutorStep < 30) {
			Mentor.Show(Mentor.Figure.Smile, "tutor_cue_end".L(),null,(f,o)=> UpdateTutorHints(30));
		}	

		// A step of 0 or less leaves the stored step alone but still refreshes the layout below.
		if (step > 0) Prefs.tutorStep = step;
		if (Prefs.tutorStep == 21) {
			Mentor.Show(Mentor.Figure.Suffering, "tutor_cue_message".L(), null,(f, o) =>
			{
				tutorArrow.SetActive(true);
			});
		}
		else tutorArrow.SetActive(false);

		// While tutoring, the list gets 130 of right padding instead of 20, the overlay is shown,
		// scrolling is locked, and the owned tab's button is disabled, overriding SelectTab.
		list.padding.right = isTutoring ? 130 : 20;
		tutorOverlay.SetActive(isTutoring);
		scrollRect.vertical = !isTutoring;
		tabs[0].interactable = !isTutoring;
	}

	void SetInHandCue(int index, ShopCueTemplate.CueItem item, bool force)
	{
		// Choosing the cue that is already equipped makes no server call and no reload.
		if (inhandCueID == item.powersData.idString) return;
		inhandCueID = item.powersData.idString;

		Singleton<NakamaConnection>.Instance.UpdateCue(inhandCueID);
		// Rebuilds both lists; inhandCueID is already set, so Open keeps it.
		Open(null);
		onSelectedCueStickChange?.Invoke(item.powersData);
		UpdateTutorHints(30);
	}

	async public void Purchase(int index, ShopCueTemplate.CueItem item, bool force)
	{
		// Confirmation is asked only once the tutorial has reached step 30 and force is false;
		// during the tutorial the exchange runs at once.
		if (!force && Prefs.tutorStep >= 30)
		{
			var confirmMessage = "popup_confirm_message".L();
			var acceptMessage = "button_accept".L(); var declineMessage = "button_decline".L();
			Singleton<PopUpManager>.Instance.PopUp(new Popup.Data()
			{
				message = confirmMessage,
				accept = acceptMessage,
				decline = declineMessage,
				onAccept = () => Purchase(index, item, true)
    		});
			return;
		}

		Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.CuePanel, "Buy-"+ item.shopItem.id);
		waitingPanel.SetActive(true);
		selectedProductIndex = index;
		var result = await Singleton<NakamaConnection>.Instance.Exchange(item.shopItem.id);
		// Any result other than Error.None is shown as a lack of coins.
		if (result.response == Error.None)
		{
			AnalyticsController.LogShopItemPurchase(item.shopItem.id, item.shopItem.costs["coin"]);
			// Logs the coin cost as a negative change.
			AnalyticsController.LogCoinChange(-item.shopItem.costs["coin"], AnalyticsController.ResourceItemType.Shop, AnalyticsController.ResourceItemID.ShopCuestick);
			// Equipping calls Open, which hides waitingPanel again.
			SetInHandCue(index, item, false);
		}
		else
		{
			waitingPanel.SetActive(false);
			Singleton<PopUpManager>.Instance.PopUp(new Popup.Data()
			{
				message = "coin_notenough_message".L(),
				decline = "buy_coin".L(),
				onDecline = GotoShop
    		});
		}
	}

    void GotoShop()
    {
        Close();
		Navigator.instance?.OpenPage(Page.Mode.Shop);
    }

	/// <summary>
	/// Called after a successful equip with the new cue's power data.
	/// </summary>
	public Action<CueStickPowerData> onSelectedCueStickChange;
}
