/*
 * Lists coin packs from the remote shop config and carries a store purchase through to a refreshed
 * balance. Open splits the configured items by category and builds the Coins tab, whose cards call
 * Purchase to show the waiting panel and hand the product id to PurchaseManager.
 * OnPurchaseFinished then verifies the receipt, re-fetches the account and reports the credited
 * coins, hiding the waiting panel on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

public class ShopPanel : Page
{
    [SerializeField] private Transform list;
    [SerializeField] private Indicator coinIndicator;
    [SerializeField] private ShopCoinTemplate coinItemtemplate;
    [SerializeField] private ShopCueTemplate cueItemtemplate;
    [SerializeField] private GameObject waitingPanel;
    [SerializeField] private GameObject errorPanel;    
    [SerializeField] private Button[] tabs;
    
    public Tabs selectedTab = Tabs.None;
    private int selectedProductIndex;
    private List<ShopItem> coins; 
    private List<ShopItem> cues;
    public void SelectTab(int selectedTab)
    {
        Tabs tab = (Tabs) selectedTab;
        // Returning on the current tab means a repeat call does not rebuild the list; the selected
        // tab's button is disabled below so it cannot be clicked again.
        if(this.selectedTab == tab) return;

        this.selectedTab = tab;
        
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].interactable = i != selectedTab;
        }

        foreach (Transform child in list)
        {
            Destroy(child.gameObject);
        }
        
        for (int i = 0; i < items.Count; i++)
        {
            // Only the Coins tab builds cards; selecting Cues leaves the list empty.
            switch (this.selectedTab)
            {
                case Tabs.Coins:
                    Instantiate(coinItemtemplate, list).Init(i, items[i], Purchase);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Any tab other than Coins, including None, maps to the cues list.
    /// </summary>
    private List<ShopItem> items => selectedTab == Tabs.Coins? coins : cues;

    public override void Open(Data data)
    {
        base.Open(data);

        coins = new List<ShopItem>();
        cues = new List<ShopItem>();
        
        foreach (var item in NakamaConnection.Instance.remoteConfigs.shop.items.Values)
        {
            if (item.category == "coin")
            {
                coins.Add(item);
            }
            else
            {
                cues.Add(item);
            }
        }
        
        coinIndicator.value = NakamaConnection.Instance.account.GetCoin();

        SelectTab(0);
    }

    public void Purchase(int index, ShopItem item)
    {
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.CuePanel, "Buy-" + item.id);
        waitingPanel.SetActive(true);
        this.selectedProductIndex = index;
        PurchaseManager.instance.Purchase(item.id, OnPurchaseFinished);
    }

    private async void OnPurchaseFinished(IAPResponse<Product> response)
    {
        if (!response.isSucceed)
        {
            waitingPanel.SetActive(false);
            Singleton<PopUpManager>.Instance.PopUp(new Popup.Data()
            {
                message = "shop_purchaseerror_message".L()
            });
            return;
        }
        
        // The waiting panel stays up through verification and the account refresh; a verify status
        // other than 200 ends the flow without refreshing the balance.
        var verifyResult = await PurchaseManager.instance.Verify(response.data);

        if (verifyResult.response != 200)
        {
            waitingPanel.SetActive(false);
            Singleton<PopUpManager>.Instance.PopUp(new Popup.Data()
            {
                message = "shop_verifyerror_message".L()
            });
            return;
        }

        await UpdateUserCoins(response.data.definition.id);

        waitingPanel.SetActive(false);
    }

    private async Task UpdateUserCoins(string productId)
    {
        // The balance is reloaded from the server rather than added locally, so the indicator
        // shows the server's total.
        await NakamaConnection.Instance.GetAccount(null);
        coinIndicator.value = NakamaConnection.Instance.account.GetCoin();

        var item = NakamaConnection.Instance.remoteConfigs.shop.items[productId];
        // The credited amount is the pack's coin outcome times its coefficient, so 1000 with a
        // coefficient of 1.5 shows 1500; the product id must exist in the config or the lookup
        // throws.
        Singleton<PopUpManager>.Instance.PopUp(new Popup.Data()
        {
            message = ("shop_purchase_message".L(item.outcomes["coin"]*item.outcomesCoef))
        });
        
        AnalyticsController.LogCoinChange((int)(item.outcomes["coin"]*item.outcomesCoef), AnalyticsController.ResourceItemType.IAP, AnalyticsController.ResourceItemID.CoinPack);
        Analytics.Purchase("USD", item.costs["real"]/10, item.category, item.id, "Shop");
    }
    
    public override void Close()
    {
        // Hidden here so a page closed mid-purchase does not reopen with the panel still showing.
        waitingPanel.SetActive(false);
        base.Close();
    }
    
    public enum Tabs
    {
        /// <summary>
        /// Starting at -1 makes the first SelectTab(0) differ from the current tab and build the
        /// list; Coins and Cues match tab button indices 0 and 1.
        /// </summary>
        None = -1,
        Coins,
        Cues
    }
}
