/*
 * Runs the fortune wheel mini-game. Server data passed to SetFortuneWheel picks the common or
 * golden wheel, fills the slot labels and starts the idle animations. BtnSpin then turns the wheel
 * to the slot the server chose, while SendResult asks the server for the next state. CollectPrize
 * closes the prize panel and can grant an ad bonus. The isSpining flag blocks spinning and
 * purchasing during flips, spins, the open prize panel and server calls, and SetDataDelayed holds
 * new data until the flag clears. wheelIndex picks the entry of every paired array.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using RTLTMPro;
using UnityEngine.UI;

public class WheelOfFortune : MonoBehaviour
{
    [SerializeField] Transform commonWheelRoot;
    [SerializeField] Transform goldenWheelRoot;
    [SerializeField] Transform wheelSideEdge;
    [Tooltip("One For CommonWheel and another for GoldenWheel")]
    [SerializeField] Transform[] wheelToRotate;
    [Tooltip("One For CommonWheel and another for GoldenWheel")]
    [SerializeField] Transform[] arrowRoot;
    [Tooltip("One For CommonWheel and another for GoldenWheel")]
    [SerializeField] Transform[] stopper;
    [Tooltip("One For CommonWheel and another for GoldenWheel")]
    [SerializeField] Transform[] ItemsContainer;
    [Tooltip("One For CommonWheel and another for GoldenWheel")]
    [SerializeField] Image[] wheelPurpleLight;
    [Tooltip("One For CommonWheel and another for GoldenWheel")]
    [SerializeField] Image[] wheelYellowLight;
    [Tooltip("One For CommonWheel and another for GoldenWheel")]
    [SerializeField] Image[] wheelBeneathLight;
    [Tooltip("One For CommonWheel and another for GoldenWheel")]
    [SerializeField] Sprite[] wheelMidleGroundSprite;
    [SerializeField] Image midleGroundImg;

    [SerializeField] Transform winPrizePanel;
    [SerializeField] GameObject winPrizeButtonAd;
    [SerializeField] RTLTextMeshPro winPrizeText;
    [SerializeField] RTLTextMeshPro winPrizeAdText;
    [SerializeField] RTLTextMeshPro goldenWheelPriceCount;
    [SerializeField] RTLTextMeshPro goldenWheelOnArrowCoefCount;
    [SerializeField] RTLTextMeshPro vipCounter;
    [SerializeField] RTLTextMeshPro spinCounter;

    [SerializeField] string goldenPurchaseSku = "goldenwheel";
    /// <summary>
    /// Extra coins granted through the exchange call after a rewarded ad succeeds; also shown on
    /// the ad button text.
    /// </summary>
    int adPrize = 100;

    /// <summary>
    /// Zero-based index of the server's chosen slot; the spin ends at this slot's angle and its
    /// label becomes the shown prize.
    /// </summary>
    int selectedItem;
    int selectedItemPrizeValue;
    /// <summary>
    /// 0 for the common wheel, 1 for the golden one; indexes every paired serialized array.
    /// </summary>
    int wheelIndex;
    bool isGolden;
    /// <summary>
    /// While true, BtnSpin and BtnPurchaseGoldenSpin return at once and SetDataDelayed keeps
    /// waiting.
    /// </summary>
    bool isSpining;
    void OnEnable()
    {
        // Each enable starts from the common wheel, so the next SetFortuneWheel treats the wheel
        // as not yet golden.
        wheelIndex = 0;
        isGolden = false;
    }
    public void SetFortuneWheel(FortuneWheelData data)
    {
        isSpining = false;
        // Read before wheelIndex changes, so the golden flip runs once per enable.
        bool wasGolden = wheelIndex == 1;
        isGolden = data.isVIP;
        if (isGolden == false && wasGolden == false)
        {
            wheelIndex = 0;
            commonWheelRoot.gameObject.SetActive(true);
            commonWheelRoot.localScale = Vector3.one;
            goldenWheelRoot.gameObject.SetActive(false);
            midleGroundImg.sprite = wheelMidleGroundSprite[wheelIndex];
        }
        // With no spins left, a notification is scheduled for when the remaining wait time ends.
        if (data.availables == 0)
        {
            LocalNotification.ScheduleMiniGameNotification(Fortune.Type.wheel, data.RemainWaitTimeSeconds());
        }
        // Running out of spins and VIP data both lead to the golden wheel.
        if (data.availables == 0 || isGolden)
        {
            if (!wasGolden)
            {
                wheelIndex = 1;
                spinCounter.transform.parent.gameObject.SetActive(false);
                goldenWheelOnArrowCoefCount.text = "× " + data.vipCoef.N();
                ShopItem goldenSkuShopItem = Singleton<NakamaConnection>.Instance.remoteConfigs.shop.items[goldenPurchaseSku];
                goldenWheelPriceCount.text = PurchaseManager.instance.GetPrice(goldenSkuShopItem).N(true) + " " + PurchaseManager.instance.GetCurrency(goldenSkuShopItem);
                if (!isGolden)
                {
                    // For non-VIP data the golden wheel starts collapsed on X, so it can grow in
                    // as the current wheel shrinks.
                    goldenWheelRoot.localScale = new Vector3(0f, 1, 1);
                }
                Transform currentWheel = wasGolden ? goldenWheelRoot : commonWheelRoot;
                // Blocks spins until the flip ends. The current wheel shrinks from 0.5 to 1.0 s,
                // then the golden wheel grows until 1.5 s and clears the flag. The side edge grows
                // from 0.8 s and shrinks away from 1.0 s.
                isSpining = true;
                currentWheel.DOScaleX(0f, 0.5f).SetDelay(0.5f).OnComplete(() =>
                {
                    currentWheel.gameObject.SetActive(false);
                    goldenWheelRoot.gameObject.SetActive(true);
                    goldenWheelRoot.DOScaleX(1f, 0.5f).OnComplete(() =>
                    {
                        isSpining = false;
                        midleGroundImg.sprite = wheelMidleGroundSprite[wheelIndex];
                    });
                    wheelSideEdge.DOScaleX(0f, 0.1f).OnComplete(() =>
                    {
                        wheelSideEdge.gameObject.SetActive(false);
                    });
                });
                wheelSideEdge.gameObject.SetActive(true);
                wheelSideEdge.localScale = new Vector3(0f, 1, 1);
                wheelSideEdge.DOScaleX(1f, 0.2f).SetDelay(0.8f);
                // wasGolden is recomputed so the labels below include the VIP multiplier.
                isGolden = true;
                wasGolden = wheelIndex == 1;
            }
        }
        spinCounter.text = data.availables.ToString();
        // data.item is one-based. The prize is the slot's first dictionary value, times vipCoef
        // for VIP data, truncated to int; for example 50 × 2 = 100.
        selectedItem = data.item - 1;
        selectedItemPrizeValue = (int)(data.prizes[selectedItem].Values.First() * (data.isVIP ? data.vipCoef : 1f));
        // Labels are filled only up to the smaller of the slot count and the prize count.
        for (int i = 0; i < ItemsContainer[wheelIndex].childCount && i < data.prizes.Count; i++)
        {
            ItemsContainer[wheelIndex].GetChild(i).GetComponent<RTLTextMeshPro>().text =
            wasGolden ? (data.prizes[i].Values.First() * data.vipCoef).ToString().N() : data.prizes[i].Values.First().ToString().N();
        }

        // Jumps any running rotation to its end before the next spin.
        wheelToRotate[wheelIndex].DOComplete();

        arrowRoot[wheelIndex].gameObject.SetActive(true);
        arrowRoot[wheelIndex].DOComplete();
        // The arrow bobs 20 units right and back each second until BtnSpin kills it.
        arrowRoot[wheelIndex].DOLocalMoveX(20, 1).SetRelative().SetLoops(int.MaxValue - 1, LoopType.Yoyo);

        wheelPurpleLight[wheelIndex].DOKill();
        // Each light snaps to full alpha, then pulses to 0.2 and back; the yellow light is offset
        // by 0.5 s.
        wheelPurpleLight[wheelIndex].DOFade(1f, 0f);
        wheelPurpleLight[wheelIndex].DOFade(0.2f, 0.7f).SetLoops(int.MaxValue, LoopType.Yoyo);
        wheelYellowLight[wheelIndex].DOKill();
        wheelYellowLight[wheelIndex].DOFade(1f, 0f);
        wheelYellowLight[wheelIndex].DOFade(0.2f, 0.7f).SetDelay(0.5f).SetLoops(int.MaxValue, LoopType.Yoyo);
        
        wheelBeneathLight[wheelIndex].DOKill();
        wheelBeneathLight[wheelIndex].DOFade(1f, 0f);
        wheelBeneathLight[wheelIndex].DOFade(0.2f, 2).SetLoops(int.MaxValue, LoopType.Yoyo);
    }

    public void BtnSpin()
    {
        if (isSpining) return;
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.MiniGames, "Spin" + (isGolden ? "Golden" : "Common") + "WheelOfFourtun");
        isSpining = true;
        arrowRoot[wheelIndex].DOKill();
        arrowRoot[wheelIndex].gameObject.SetActive(false);
        // With 8 slots each slot is 45°, so lastWheelRotation starts 67.5° past the current angle
        // and marks where the next stopper tick fires.
        float eachItemRotation = 360f / ItemsContainer[wheelIndex].childCount;
        float lastWheelRotation = (wheelToRotate[wheelIndex].eulerAngles.z + eachItemRotation + (eachItemRotation / 2)) % 360;
        Singleton<Sounds>.Instance.PlaySound(isGolden ? AudioClips.SpinGoldenSpinPrize : AudioClips.SpinNormalSpinPrize, 1f);
        
        // Relative turn of 3 to 5 full turns (the int overload excludes 6) plus the selected
        // slot's angle, minus the current angle. The wheel therefore ends at selectedItem ×
        // eachItemRotation, turning at 200° per second.
        wheelToRotate[wheelIndex].DORotate
        (new Vector3(0f, 0f, Random.Range(3, 6) * 360 + selectedItem * eachItemRotation - (wheelToRotate[wheelIndex].eulerAngles.z)), 200, RotateMode.FastBeyond360).SetSpeedBased().SetRelative().OnUpdate(() =>
        {
            float wheelEuler = wheelToRotate[wheelIndex].eulerAngles.z;
            // The 3-slot window stops the wrapped 0–360 angle from firing on the wrong side of the
            // threshold. Each crossing moves the threshold on by one slot and kicks the stopper.
            if (wheelEuler > lastWheelRotation && wheelEuler - lastWheelRotation < 3 * eachItemRotation)
            {
                lastWheelRotation = (lastWheelRotation + eachItemRotation) % 360;
                stopper[wheelIndex].DOComplete();
                stopper[wheelIndex].DOPunchRotation(new Vector3(0f, 0f, -90f), duration: 0.4f, vibrato: 1, elasticity: 1f);
            }
        }).OnComplete(() =>
        {
            winPrizePanel.gameObject.SetActive(true);
            // The ad button is shown only when a rewarded ad is ready.
            winPrizeButtonAd.SetActive(Ads.instance.IsReady(Ads.Placement.Rewarded));
            // The prize text is read from the slot label, so it already includes any VIP
            // multiplier.
            string coins = ItemsContainer[wheelIndex].GetChild(selectedItem).GetComponent<RTLTextMeshPro>().text;
            winPrizeText.text = coins;
            winPrizeAdText.text = coins + " + " + adPrize.N();
            Singleton<Sounds>.Instance.PlaySound(isGolden ? AudioClips.Cheering : AudioClips.Coins, 1f);
        });
        // Requests the next wheel state while the spin is still animating; it is applied only
        // after isSpining clears.
        SendResult();
        AnalyticsController.LogCoinChange(selectedItemPrizeValue, AnalyticsController.ResourceItemType.Minigames, AnalyticsController.ResourceItemID.WheelOfFortune);
    }
    /// <summary>
    /// Bonus coins are granted only when the rewarded ad reports success; declining shows an
    /// interstitial instead. Clearing isSpining releases SetDataDelayed, and then the account and
    /// header are refreshed.
    /// </summary>
    public async void CollectPrize(bool showAd)
    {
        if (showAd)
        {
            if (await Ads.instance.ShowRewarded())
            {
                await Singleton<NakamaConnection>.Instance.Exchange("", new System.Collections.Generic.Dictionary<string, int>(), new System.Collections.Generic.Dictionary<string, int> { { "coin", adPrize } });
            }
        }
        else
        {
            Ads.instance.ShowIntrestitial();
        }
        isSpining = false;
        winPrizePanel.gameObject.SetActive(false);
        await Singleton<NakamaConnection>.Instance.GetAccount(null);
        Navigator.instance.UpdateHeader();
    }
    public void BtnPurchaseGoldenSpin()
    {
        if (isSpining) return;
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.MiniGames, "Buy-GoldenWheelOfFourtun");
        PurchaseManager.instance.Purchase(goldenPurchaseSku, OnPurchaseFinish);
    }
    async void OnPurchaseFinish(IAPResponse<UnityEngine.Purchasing.Product> response)
    {
        if (response.isSucceed)
        {
            print("[WheelOfFortune]: Successfull Purchase of Golden Spin.");
            // Blocks input during the receipt lookup; a null reply ends here and leaves the wheel
            // unchanged.
            isSpining = true;
            FortuneWheelData wheelData = await Singleton<NakamaConnection>.Instance.GetFortune<FortuneWheelData>(Fortune.Type.wheel, response.data.receipt);
            isSpining = false;
            if (wheelData == null) return;
            AnalyticsController.LogInAppPurchase(Singleton<NakamaConnection>.Instance.remoteConfigs.shop.items[goldenPurchaseSku], "GoldenWheelOfFortune");
            // With spins available, the wheel is reset with the new data and spun at once.
            if (wheelData.availables > 0)
            {
                SetFortuneWheel(wheelData);
                BtnSpin();
            }
        }
        else
        {
            Singleton<PopUpManager>.Instance.PopUp(new Popup.Data { message = "shop_purchaseerror_message".L() });
        }
    }
    async void SendResult()
    {
        // With maxRetry 1 the loop makes a single request; a null or failed result leaves the
        // wheel as it is.
        const int maxRetry = 1;
        int retry = 0;
        while (retry < maxRetry)
        {
            Result<FortuneWheelData> result = await Singleton<NakamaConnection>.Instance.PerformFortune<Result<FortuneWheelData>>(Fortune.Type.wheel, -1);
            if (result != null && result.response == Error.None)
            {
                StartCoroutine(SetDataDelayed(result.data));
                break;
            }
            retry++;
        }
    }
    /// <summary>
    /// Polls every 0.1 s, so new data never replaces the wheel during a spin, a flip or an open
    /// prize panel.
    /// </summary>
    IEnumerator SetDataDelayed(FortuneWheelData result)
    {
        while (isSpining)
        {
            yield return new WaitForSeconds(0.1f);
        }
        SetFortuneWheel(result);
    }
}
