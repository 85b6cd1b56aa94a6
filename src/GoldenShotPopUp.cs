/*
 * Drives the lucky-shot popup: prize labels in the header and body, the choice between the buy and
 * play buttons, and the skin for VIP or common mode, all read from GameData.fortuneLuckyShotData.
 * Init fills the labels and resets the prize marks. AnimateUI and DesignUI pick the layout and
 * flip the body when a non-VIP player has no shots left. gotPrizes holds 1-based prize numbers
 * that Prizes marks as collected. A successful store purchase refetches the fortune data with the
 * receipt, re-runs Init and enables play. CollectPrize can grant adPrize coins after a rewarded
 * ad, and it reopens the body when no shots remain.
 */
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using UnityEngine.Rendering;

public class GoldenShotPopUp : MonoBehaviour
{
    [SerializeField] private PrizeUI[] headerPrizes;
    [SerializeField] private PrizeUI[] bodyPrizes;
    [SerializeField] private GameObject body;
    [SerializeField] private GameObject footer;
    [SerializeField] private Image header;
    [SerializeField] private Image bodyPrizeFrame;
    [SerializeField] private GameObject dimPanel;
    [SerializeField] private GameObject playButton;
    [SerializeField] private GameObject purchaseButton;
    [SerializeField] private GameObject[] titles;
    [SerializeField] private Sprite[] bodySkins;
    [SerializeField] private Sprite[] headerSkins;
    [SerializeField] private string goldenPurchaseSku = "goldenshot";

    public RTLTextMeshPro prizeText;
    public RTLTextMeshPro prizeTextAd;

    /// <summary>
    /// Holds 1-based numbers, matching the prize − 1 indexing in GotPrize.
    /// </summary>
    internal HashSet<int> gotPrizes = new HashSet<int>();
    /// <summary>
    /// Coins granted after a rewarded ad in CollectPrize.
    /// </summary>
    internal int adPrize = 100;

    [System.Serializable]
    public class PrizeUI
    {
        public Image circle;
        public Image checkMark;
        public Image icon;
        public RTLTextMeshPro prizeCount;
    }

    /// <summary>
    /// Lets AnimateUI run once after Init even for a VIP player who has shots left.
    /// </summary>
    bool firstTime;

    public void Init()
    {
        Singleton<Sounds>.Instance.PlaySound(AudioClips.LuckyShotPrizeTapOpen);
        // A prize of 50 with vipCoef 2 is shown as 100; non-VIP players use a factor of 1.
        float vipCoef = GameData.fortuneLuckyShotData.isVIP ? GameData.fortuneLuckyShotData.vipCoef : 1;
        for (int i = 0; i < headerPrizes.Length; i++)
        {
            headerPrizes[i].prizeCount.text = ((GameData.fortuneLuckyShotData.prizes[i].ElementAt(0).Value) * vipCoef).ToString().L();
            bodyPrizes[i].prizeCount.text = ((GameData.fortuneLuckyShotData.prizes[i].ElementAt(0).Value) * vipCoef).ToString().L();
            // Resets every slot to full opacity with no check mark.
            GotPrize(i + 1, true);
        }
        firstTime = true;

        var price = Singleton<NakamaConnection>.Instance.remoteConfigs.shop.items[goldenPurchaseSku].costs["real"].ToString();
        purchaseButton.GetComponentInChildren<RTLTextMeshPro>().text = LocalizationExt.N("golden_shot_price".L(price), false);
        // Marks the prizes already collected as faded and checked.
        Prizes(false);

        //Schedule notification
        if (GameData.fortuneLuckyShotData.availables == 0)
        {
            LocalNotification.ScheduleMiniGameNotification(Fortune.Type.luckyShot, GameData.fortuneLuckyShotData.RemainWaitTimeSeconds());
        }
    }

    public void LogAnalyticOnPlayBtn()
    {
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.MiniGames, GameData.fortuneLuckyShotData.isVIP ? "PlayGoldenLuckyShot" : "PlayCommonLuckyShot");
    }

    public void GotPrize(int prize, bool active)
    {
        // Collected (inactive) prizes fade to alpha 0.2 and show their check mark.
        headerPrizes[prize - 1].circle.color = new Color(1, 1, 1, active ? 1f : 0.2f);
        bodyPrizes[prize - 1].circle.color = new Color(1, 1, 1, active ? 1f : 0.2f);
        headerPrizes[prize - 1].checkMark.enabled = !active;
        bodyPrizes[prize - 1].checkMark.enabled = !active;
    }

    public void ShowBody(bool active)
    {
        Prizes(false);
        AnimateUI(active);
    }

    public void ShowFooter(bool active)
    {
        footer.SetActive(active);
    }

    public void GoToMenu()
    {
        SceneManager.LoadScene("Menu");
    }

    public void BuyShot()
    {
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.MiniGames, "Buy-GoldenShot");
        PurchaseManager.instance.Purchase("goldenshot", OnPurchaseFinished);
    }

    async void OnPurchaseFinished(IAPResponse<Product> response)
    {
        if (!response.isSucceed)
        {
            Debug.Log("Purchase failed");
            Singleton<PopUpManager>.Instance.PopUp(new Popup.Data() { message = "shop_purchaseerror_message".L() });
            return;
        }

        Singleton<PopUpManager>.Instance.PopUp(new Popup.Data() { message = "golden_shot_purchase_succeeded".L() });
        Debug.Log("Purchase succeeded");
        // A new purchase starts with no collected prizes.
        gotPrizes = new HashSet<int>();
        GameData.fortuneLuckyShotData = await Singleton<NakamaConnection>.Instance.GetFortune<FortuneLuckyShot>(Fortune.Type.luckyShot, response.data.receipt);
        Init();
        // Null fortune data fails this test, so the play setup is skipped.
        if (GameData.fortuneLuckyShotData?.availables > 0)
        {
            FindObjectOfType<GoldenShotPlayer>().InitTarget();
            playButton.SetActive(true);
            purchaseButton.SetActive(false);

            // Every slot is shown faded and checked before the body opens.
            for (int i = 0; i < headerPrizes.Length; i++) GotPrize(i + 1, false);
            ShowBody(true);
        }

        var shopItem = Singleton<NakamaConnection>.Instance.remoteConfigs.shop.items["goldenshot"];
        // The real cost is divided by 10 for the USD amount, so a cost of 50 is reported as 5.
        Analytics.Purchase("USD", shopItem.costs["real"] / 10, shopItem.category, shopItem.id, "GoldenShot");
    }


    void DesignUI(bool isGolden)
    {
        // The buy button appears only when a non-VIP player has no shots left.
        if (GameData.fortuneLuckyShotData.availables == 0 && !GameData.fortuneLuckyShotData.isVIP)
        {
            purchaseButton.SetActive(true);
            playButton.SetActive(false);
        }
        else
        {
            playButton.SetActive(true);
            purchaseButton.SetActive(false);
        }

        if (isGolden)
        {
            body.GetComponent<Image>().sprite = bodySkins[0];
            body.transform.GetChild(0).GetComponent<RTLTextMeshPro>().color = new Color(3f / 255f, 3f / 255f, 7f / 255f);
            header.sprite = headerSkins[0];
            bodyPrizeFrame.sprite = headerSkins[0];
            titles[0].SetActive(true);
            titles[1].SetActive(false);

            for (int i = 0; i < headerPrizes.Length; i++)
            {
                // The golden skin shows prizes scaled by vipCoef, but unlike Init the text is not
                // localised.
                headerPrizes[i].prizeCount.text = (GameData.fortuneLuckyShotData.prizes[i].ElementAt(0).Value * GameData.fortuneLuckyShotData.vipCoef).ToString();
                bodyPrizes[i].prizeCount.text = (GameData.fortuneLuckyShotData.prizes[i].ElementAt(0).Value * GameData.fortuneLuckyShotData.vipCoef).ToString();
                GotPrize(i + 1, true);
            }
            Prizes(false);
        }
        else
        {
            body.GetComponent<Image>().sprite = bodySkins[1];
            body.transform.GetChild(0).GetComponent<RTLTextMeshPro>().color = new Color(251f / 255f, 228f / 255f, 71f / 255f);
            header.sprite = headerSkins[1];
            bodyPrizeFrame.sprite = headerSkins[1];
            titles[0].SetActive(false);
            titles[1].SetActive(true);

            for (int i = 0; i < headerPrizes.Length; i++)
            {
                headerPrizes[i].prizeCount.text = (GameData.fortuneLuckyShotData.prizes[i].ElementAt(0).Value).ToString();
                bodyPrizes[i].prizeCount.text = (GameData.fortuneLuckyShotData.prizes[i].ElementAt(0).Value).ToString();
                GotPrize(i + 1, true);
            }
            Prizes(false);
        }
        // Requires a TableDesigner in the scene, which is re-initialised after each redesign.
        FindObjectOfType<TableDesigner>().Init();
    }

    void AnimateUI(bool active)
    {
        // A VIP player with shots left gets the body only on the first call after Init.
        if (GameData.fortuneLuckyShotData.availables > 0 && GameData.fortuneLuckyShotData.isVIP && !firstTime) return;
        firstTime = false;
        body.SetActive(active);
        dimPanel.SetActive(active);
        if (!footer.activeSelf) DesignUI(GameData.fortuneLuckyShotData.isVIP);
        // At 100 degrees per second each 90-degree turn takes 0.9 s; at the edge-on midpoint the
        // body switches to the golden skin and turns back, so the flip shows the golden offer.
        if (GameData.fortuneLuckyShotData.availables == 0 && !GameData.fortuneLuckyShotData.isVIP)
            body.transform.DORotate(new Vector3(0, 90f, 0), 100f).SetRelative().SetSpeedBased().OnComplete(() =>
            {
                // The footer is checked again because it may have opened while the first turn was
                // running.
                if (!footer.activeSelf)
                {
                    DesignUI(true);
                    body.transform.DORotate(new Vector3(0, -90f, 0), 100f).SetRelative().SetSpeedBased();
                }
            });
    }

    public async void CollectPrize(bool showAd)
    {
        if (showAd)
        {
            bool rewarded = await Ads.instance.ShowRewarded();
            if (rewarded)
            {
                // Coins are granted only if the ad finished with a reward; the exchange has an
                // empty id and no costs.
                await Singleton<NakamaConnection>.Instance.Exchange("", new Dictionary<string, int>(), new Dictionary<string, int>() { { "coin", adPrize } });
            }
        }
        else
        {
            // The interstitial is not awaited, so the UI updates below run at once.
            Ads.instance.ShowIntrestitial();
        }

        Prizes(false);

        ShowFooter(false);
        Singleton<Sounds>.Instance.PlaySound(AudioClips.LuckyShotGoldPopupIn);

        // With no shots left the body reopens, which leads to the buy-or-flip layout.
        if (GameData.fortuneLuckyShotData.availables == 0)
        {
            ShowBody(true);
        }
    }

    void Prizes(bool state)
    {
        foreach (int index in gotPrizes)
        {
            GotPrize(index, state);
        }
    }
}
