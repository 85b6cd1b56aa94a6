/*
 * Asks the player to rate the app. Show skips the base text setup and always uses the two-button
 * animation. Accepting opens the review page for the current store and declining does not. In both
 * cases the next prompt time is written to account metadata and sent to the server before the
 * popup hides.
 */
using System;
using Nakama;
using UnityEngine;
using UnityEngine.Purchasing;

public class RatingPopup : Popup
{
    int selectedRatingStarNum = 0;
    public override void Show(Popup.Data data)
    {
        this.data = data;
        gameObject.SetActive(true);
        animator = GetComponent<Animator>();
        animator.SetTrigger("confirm");
        Singleton<Sounds>.Instance.PlaySound(AudioClips.Swoosh);
        Analytics.GUI(Analytics.GUIMode.Route, Analytics.Page.RateUsPopup);
    }
    public void AcceptRating(){
        try
        {
            if (PurchaseManager.instance.appStore == AppStore.Bazaar)
            {
                Utils.CallIntent("ACTION_EDIT", "bazaar://details?id=" + Application.identifier, "com.farsitel.bazaar");
            }
            else if(PurchaseManager.instance.appStore == AppStore.Myket)
            {
                Utils.CallIntent("ACTION_VIEW", "myket://comment?id=" + Application.identifier);
            }
            else
            {
                // Any store other than the two handled above falls back to the Google Play page.
                Application.OpenURL(StoreData.data[AppStore.GooglePlay].downloadURL + Application.identifier);
            }
        }
        catch
        {
            // A failure opening the store intent also falls back to the Google Play page.
            Application.OpenURL(StoreData.data[AppStore.GooglePlay].downloadURL + Application.identifier);
        }
        finally{
            var account = Singleton<NakamaConnection>.Instance.account;
            // Counts whole hours since the Unix epoch. Accepting moves the next prompt 1440 hours
            // (60 days) ahead, so 480000 becomes 481440.
            var epochHours = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalHours;
            account.metadata["nextRateTime"] = (1440 + epochHours);
            // The whole metadata dictionary is sent, not just the changed key.
            Singleton<NakamaConnection>.Instance.UpdateAccount(new AbstractAccount{metadata = account.metadata});
            Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.RateUsPopup, "RateAccept");
            Hide();
        }
    }
    public void DeclineRating(){
        var account = Singleton<NakamaConnection>.Instance.account;
        var epochHours = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalHours;
        // Declining delays only 24 hours, so the prompt can return a day later.
        account.metadata["nextRateTime"] = (24 + epochHours);
        Singleton<NakamaConnection>.Instance.UpdateAccount(new AbstractAccount{metadata = account.metadata});
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.RateUsPopup, "RateDecline");
        Hide();
    }
}
