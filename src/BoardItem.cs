/*
 * Fills one board card in a Swiper from the Board at its index, using the shared NakamaConnection
 * account to decide whether the board is unlocked, whether its goal prize is owned and whether it
 * is affordable. An affordable unlocked board registers itself as the Swiper's initial focus,
 * which Swiper.Run reads later. Selecting takes two taps and is handled in OnSelect.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using NaughtyAttributes;

public class BoardItem : SwipeItem
{
    [SerializeField] private List<Card> watermarks;
    
    [SerializeField] private Image goalPrize;
    [SerializeField] private Image progressBar;
    [SerializeField] private GameObject remainingTrophy;
    [SerializeField] private Image watermarkImage;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Button backgroundButton;
    [SerializeField] private GameObject lockSign;
    [SerializeField] private RTLTMPro.RTLTextMeshPro titleText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro infoText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro costText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro prizeText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro unlockAt;
    [SerializeField] private RTLTMPro.RTLTextMeshPro winHintText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro loseHintText;
    [SerializeField] private RTLTMPro.RTLTextMeshPro goalProgressText;

    private Board data;
    private bool available;

    public override void Init(Swiper owner, int index, string id)
    {
        base.Init(owner, index, id);
        data = (Board)owner.dataProvider[index];
        available = Singleton<NakamaConnection>.Instance.account.wallet["maxTrophy"] >= data.unlockAt;

        // Cloned so the grayscale value set below affects only this item's image.
        goalPrize.material = new Material(goalPrize.material);

        //setting the goal image
        if (Singleton<NakamaConnection>.Instance.account.Inventory().Contains(data.goalPrize))
        {
            remainingTrophy.SetActive(false);
            goalPrize.material.SetFloat("_GrayscaleAmount", 0);
        }
        else
        {
            // A length of 5 and a step of 2 give 3 remaining and a fill of 0.4; the bar is filled
            // only in this unowned branch.
            var remaining = Mathf.Clamp(data.goalPrizes["length"] - data.record.step, 0, data.goalPrizes["length"]);
            remainingTrophy.transform.GetChild(0).GetComponent<RTLTMPro.RTLTextMeshPro>().text = "board_remaining_trophy".L(remaining);
            progressBar.fillAmount = (float)data.record.step / data.goalPrizes["length"];
            goalPrize.material.SetFloat("_GrayscaleAmount", 1);
        }


        titleText.text = $"board_{data.order}_title".L();
        infoText.text = $"board_{data.order}_info".L();
        // Shows the first entry of winPrizes and of cost in their enumeration order.
        prizeText.text = data.winPrizes.ElementAt(0).Value.N();
        costText.text = (data.cost.ElementAt(0).Value).N();
        winHintText.text = data.winPrizes["trophy"].N();
        loseHintText.text = data.losePrizes["trophy"].N();
        goalProgressText.text = $"{data.record.step} / {data.goalPrizes["length"]}".N();

        // If the text does not parse as a color, the background keeps its current color.
        if (ColorUtility.TryParseHtmlString($"board_{data.order}_color".L(), out var backgroundColor))
        {
            backgroundImage.color = backgroundColor;
        }

        var watermarkCard = watermarks.Find(c => c.id == $"board_{data.order}_name".L());
        if (watermarkCard != null)
        {
            watermarkImage.sprite = watermarkCard.sprite;
        }

        lockSign.SetActive(!available);
        goalPrize.gameObject.SetActive(available);
        if (available)
        {
            SpriteManager.SetPrizeSprite(data.goalPrize, goalPrize);

            // Each such board overwrites the initial index, so the last affordable unlocked board
            // in data order gets focus.
            if (Singleton<NakamaConnection>.Instance.account.Has(data.cost)) SetAsDefaultItem();
        }
        else
        {
            unlockAt.text = data.unlockAt.N();
        }
    }
    

    protected override void OnSelect()
    {
        // The first tap scrolls to the board; a tap on the focused board selects it only when
        // unlocked, so locked boards can be viewed but never chosen.
        if (!IsFocusedOnItem())
        {
            SetFocused();
        }
        else if (available)
        {
            base.OnSelect();
        }
    }
}
