/*
 * Loads and shows interstitial and rewarded ads through one of two ad SDKs, chosen once in Init
 * from the app store: Google Mobile Ads for Google Play, Adivery otherwise. Each placement's Ad
 * record holds the loaded ad object, its latest State and a TaskCompletionSource. SDK callbacks
 * move the State through UpdateEvent, which also reports to Analytics. The close callbacks
 * complete the task that the Show methods await. Init must run before any other member, because it
 * builds the placement dictionary and starts the first loads, and one instance survives scene
 * loads behind the static instance property.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AdiveryUnity;
using UnityEngine;
using UnityEngine.Purchasing;
using GoogleMobileAds.Api;

public class Ads : MonoBehaviour
{
    public enum Placement { Banner, Interstitial, Rewarded }
    public enum SDK { None, Google, Unity, Adivery, TapSell }
    public enum State { None, Click, Close, Impression, Load, LoadFail, Paid, Request, Show, ShowFail }

    [SerializeField] private List<SDKKey> sdkKeys;
    [SerializeField] private List<Ad> initialAds;

    /// <summary>
    /// Pairs an SDK with its key; Init looks up the Adivery entry here to configure that SDK.
    /// </summary>
    [Serializable] public class SDKKey 
    { 
        public SDK sdk; 
        public string key; 
    }

    /// <summary>
    /// Per-placement record edited in the inspector and changed at runtime by callbacks; Init
    /// stores the same object in the ads dictionary, so initialAds and ads share state.
    /// </summary>
    [Serializable] public class Ad
    {
        public Placement placement;

        [SerializeField] private string googleAndroidKey, googleIOSKey, adiveryKey;
        [HideInInspector] public SDK sdk;
        public string placementId 
        { 
            // Google returns the Android key on every platform; any other SDK value returns the
            // Adivery key.
            get { return sdk.Equals(SDK.Google) ? googleAndroidKey : adiveryKey; }
        }

        /// <summary>
        /// Each Show call replaces this, and the matching close callback completes it; the result
        /// is true only for a rewarded ad that granted its reward.
        /// </summary>
        public TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
        [HideInInspector] public State state;
        public static int MAX_ATTEMPTS = 3;
        /// <summary>
        /// Counts Google load failures in a row: starting at 0, failures raise it to 1, 2, 3 and 4,
        /// and at 4 the request sees 4 &gt; 3, resets to 0 and stops, so one load plus three
        /// retries are tried.
        /// </summary>
        public int attemps;
        /// <summary>
        /// Holds the Google InterstitialAd or RewardedAd; the Adivery path leaves it unset.
        /// </summary>
        public object ad;
        public Reward reward;
    }

    [SerializeField] private Dictionary<Placement, Ad> ads;
    public static Ads instance => _instance;
    private static Ads _instance;

    public void Awake()
    {
        if (!Application.isPlaying) { return; }

        // A second copy destroys its own GameObject, so the first stays the instance.
        if (_instance != null) 
        {
            Debug.LogWarning("Destroying duplicate Ads object - only one is allowed per scene!");
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
         if (!Application.isPlaying) { return; }

         // Only the registered instance clears the static, so destroying a duplicate leaves the
         // original reachable.
         if (_instance == this) { _instance = null; }
    }

    private AdiveryListener adiveryListener;
    private SDK initialSDK;

    public void Init()
    {
        // PurchaseManager must already be set up, since its store decides the SDK for the whole
        // session.
        initialSDK = PurchaseManager.instance.appStore.Equals(AppStore.GooglePlay) ? SDK.Google : SDK.Adivery;
        ads = new Dictionary<Placement, Ad>();
        foreach (var ad in initialAds)
        {
            ad.sdk = initialSDK;
            // Dictionary.Add throws if initialAds lists the same placement twice.
            ads.Add(ad.placement, ad);
        }
        print($"Ads Init {initialSDK}");

        if (initialSDK.Equals(SDK.Adivery))
        {
            // Uses the first Adivery entry in sdkKeys; if there is none, Find returns null and
            // reading its key throws.
            Adivery.Configure(sdkKeys.Find(x => x.sdk == SDK.Adivery).key);
            Adivery.SetLoggingEnabled(true);

            adiveryListener = new AdiveryListener();
            // Errors are matched back to a placement through FindAd and marked LoadFail.
            adiveryListener.OnError += (object c, AdiveryError e) => UpdateEvent(FindAd(e.PlacementId), State.LoadFail);


            Adivery.AddListener(adiveryListener);
            //Interstitial
            adiveryListener.OnInterstitialAdClicked += (object c, string e) => UpdateEvent(ads[Placement.Interstitial], State.Click);
            adiveryListener.OnInterstitialAdLoaded += (object c, string p) => UpdateEvent(ads[Placement.Interstitial], State.Load);
            adiveryListener.OnInterstitialAdShown += (object c, string e) => UpdateEvent(ads[Placement.Interstitial], State.Show);
            adiveryListener.OnInterstitialAdClosed += (object c, string e) =>
            {
                // The task completes before the state update, so a waiting ShowIntrestitial
                // resumes with false.
                ads[Placement.Interstitial].taskCompletionSource.SetResult(false);
                UpdateEvent(ads[Placement.Interstitial], State.Close);
            };
            RequestInterstitial();
            //Rewarded
            adiveryListener.OnRewardedAdClicked += (object c, string e) => UpdateEvent(ads[Placement.Rewarded], State.Click); ;
            adiveryListener.OnRewardedAdLoaded += (object c, string p) => UpdateEvent(ads[Placement.Rewarded], State.Load);
            adiveryListener.OnRewardedAdShown += (object c, string e) => UpdateEvent(ads[Placement.Rewarded], State.Show);
            adiveryListener.OnRewardedAdClosed += (object c, AdiveryReward reward) =>
            {
                // Completes with true only when the SDK passed a reward marked as granted.
                ads[Placement.Rewarded].taskCompletionSource.SetResult(reward != null && reward.IsRewarded);
                UpdateEvent(ads[Placement.Rewarded], State.Close);
            };
            RequestRewarded();
        }
        else
        {
            try
            {
                // Both first loads wait for the SDK's initialization callback; an exception here
                // is only logged, and then no ad is requested.
                MobileAds.Initialize(initStatus => { RequestInterstitial(); RequestRewarded(); });
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.Message);
            }
        }
    }

    private void RequestInterstitial()
    {
        var place = ads[Placement.Interstitial];
        // Adivery loads by placement id and reports through the listener set in Init, so no
        // attempt counting applies.
        if (initialSDK.Equals(SDK.Adivery))
        {
            Adivery.PrepareInterstitialAd(place.placementId);
            return;
        }

        if (place.attemps > Ad.MAX_ATTEMPTS) 
        { 
            place.attemps = 0;
            return;
        }
        
        var ad = new InterstitialAd(place.placementId);
        ad.OnAdLoaded += (s, e) => UpdateEvent(place, State.Load);
        // Each failure is counted and retried at once, up to the limit checked above.
        ad.OnAdFailedToLoad += (s, e) => { place.attemps++; UpdateEvent(place, State.LoadFail); RequestInterstitial(); };
        ad.OnAdOpening += (s, e) => UpdateEvent(place, State.Show);
        ad.OnAdFailedToShow += (s, e) => UpdateEvent(place, State.ShowFail);
        ad.OnAdDidRecordImpression += (s, e) => UpdateEvent(place, State.Impression);
        ad.OnPaidEvent += (s, e) => UpdateEvent(place, State.Paid);
        ad.OnAdClosed += (s, e) =>
        {
            place.attemps = 0;
            // A closed ad cannot be shown again, so a fresh one is requested before the waiting
            // task is completed.
            RequestInterstitial();
            place.taskCompletionSource.SetResult(false);
            UpdateEvent(place, State.Close);
        };

        var request = new AdRequest.Builder().Build();
        ad.LoadAd(request);
        UpdateEvent(place, State.Request);

        // Stores the new ad so the Show methods use the latest request.
        place.ad = ad;
        ads[Placement.Interstitial] = place;
    }
    private void RequestRewarded()
    {
        var place = ads[Placement.Rewarded];
        if (initialSDK.Equals(SDK.Adivery))
        {
            Adivery.PrepareRewardedAd(place.placementId);
            return;
        }

        if (place.attemps > Ad.MAX_ATTEMPTS) 
        { 
            place.attemps = 0;
            return;
        }
        
        var ad = new RewardedAd(place.placementId);
        // Clearing reward on load makes the close handler report true only when this ad granted
        // one.
        ad.OnAdLoaded += (s, e) => { place.reward = null; UpdateEvent(place, State.Load); };
        ad.OnAdFailedToLoad += (s, e) => { place.attemps++; UpdateEvent(place, State.LoadFail); RequestRewarded(); };
        ad.OnAdOpening += (s, e) => UpdateEvent(place, State.Show);
        ad.OnAdFailedToShow += (s, e) => UpdateEvent(place, State.ShowFail);
        ad.OnAdDidRecordImpression += (s, e) => UpdateEvent(place, State.Impression);
        ad.OnPaidEvent += (s, e) => UpdateEvent(place, State.Paid);
        ad.OnUserEarnedReward += (s, r) => place.reward = r;
        ad.OnAdClosed += (s, e) =>
        {
            place.attemps = 0;
            RequestRewarded();
            place.taskCompletionSource.SetResult(place.reward!=null);
            UpdateEvent(place, State.Close);
        };

        var request = new AdRequest.Builder().Build();
        ad.LoadAd(request);
        UpdateEvent(place, State.Request);

        place.ad = ad;
        ads[Placement.Rewarded] = place;
    }
    /// <summary>
    /// Every callback goes through here: it records the latest state, which IsReady reads, and
    /// forwards the mapped action and type to Analytics.Ad with duration 0. The placement text is
    /// the literal ad.placement_ followed by the platform name.
    /// </summary>
    private void UpdateEvent(Ad ad, State state)
    {
        ad.state = state;
        print($"Ads {ad.placement} State=> {state}");
        //Internal Ad Analytics   
        Analytics.Ad(state.GA(),ad.placement.GA(),ad.sdk.ToString(),$"ad.placement_{Application.platform}",0);
    }
    public bool IsReady(Placement placement)
    {
        print($"Ads IsReady {placement}");
        // True only while the last event was Load; a later Request, Show or Close makes it false
        // until the next load.
        return ads.ContainsKey(placement) && ads[placement].state == State.Load;
    }
    public async void ShowIntrestitial()
    {
        var ad = ads[Placement.Interstitial];
        // A new task is made before Show so the close callback completes the one awaited here;
        // being async void, callers cannot await the close.
        ad.taskCompletionSource = new TaskCompletionSource<bool>();
        print($"Ads ShowIntrestitial {initialSDK} {ad.placementId}");
        if (initialSDK.Equals(SDK.Adivery))
            Adivery.Show(ad.placementId);
        else
        {
            (ad.ad as InterstitialAd).Show();
        }
        await ad.taskCompletionSource.Task;
    }

    public async Task<bool> ShowRewarded()
    {
        var ad = ads[Placement.Rewarded];
        // Replaced before Show for the same reason as in ShowIntrestitial.
        ad.taskCompletionSource = new TaskCompletionSource<bool>();
        if (initialSDK.Equals(SDK.Adivery))
            Adivery.Show(ad.placementId);
        else
        {
            (ad.ad as RewardedAd).Show();
        }
        print($"Ads ShowRewarded {initialSDK} {ad.placementId}");
        // Resolves at close: true when a reward was earned, false otherwise.
        return await ad.taskCompletionSource.Task;
    }

    public Ad FindAd(string placementId)
    {
        // Searches initialAds by the SDK-dependent placementId and returns null when no entry
        // matches.
        return initialAds.Find(a => a.placementId == placementId);
    }
}
