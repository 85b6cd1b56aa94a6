/*
 * Fills one coin pack card from a ShopItem with its price, base coins, bonus percent, total and
 * VIP extra. A button click reports the card's index and item to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopCoinTemplate : MonoBehaviour
{
    [SerializeField] RTLTMPro.RTLTextMeshPro priceText, countText, coefText, finalText, moreText, badgeText;
    [SerializeField] GameObject badgeObject;

    #region Variables
    int index;
    ShopItem item;
    Action<int, ShopItem> onClickCallback;
    #endregion
    public void Init(int index, ShopItem item, Action<int, ShopItem> onClickCallback)
    {
        this.item = item;
        this.index = index;
        this.onClickCallback = onClickCallback;
        this.priceText.text = PurchaseManager.instance.GetPrice(item).N(true) + "  " + PurchaseManager.instance.GetCurrency(item);                   
        this.countText.text = item.outcomes["coin"].N(true);
        // Turns the coefficient into a bonus percent, so 1.25 gives 125 - 100 = 25, shown as
        // "%25". With 1000 coins the total then reads 1250 and the extra reads "+ 250 VIP".
        this.coefText.text = "%" + (Mathf.Round(item.outcomesCoef * 100) - 100).N();
        this.finalText.text = Mathf.Round(item.outcomes["coin"] * item.outcomesCoef).N(true);
        this.moreText.text = "+ " + Mathf.Round(item.outcomes["coin"] * (item.outcomesCoef - 1)).N(true) + " VIP";

        this.badgeObject.SetActive(item.badgeMode > 0);
        if (item.badgeMode > 0)
            this.badgeText.text = item.badgeMode == 1 ? "shop_popular".L() : "shop_offer".L();
        
        GetComponent<Button>().onClick.AddListener(OnClickHandler);            
    }

    private void OnClickHandler() => onClickCallback?.Invoke(index, item);

}
