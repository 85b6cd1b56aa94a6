// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): initialization answers on the next
// frame; an ad loads on the next frame; showing a loaded ad opens it, records an impression and closes it on the next frame
// without a reward. Each show is printed.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class InitializationStatus { }
    public class AdFailedToLoadEventArgs : EventArgs { }
    public class AdErrorEventArgs : EventArgs { }
    public class AdValueEventArgs : EventArgs { }
    public class Reward : EventArgs
    {
        public string Type { get; set; }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public static class MobileAds
    {
        public static void Initialize(Action<InitializationStatus> initCompleteAction) =>
            Engine.Context.Post(_ => initCompleteAction?.Invoke(new InitializationStatus()), null);
    }

    /// <summary>A full-screen ad: loads, opens and closes.</summary>
    public abstract class FullScreenAd
    {
        readonly string adUnitId;
        bool loaded;
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<AdErrorEventArgs> OnAdFailedToShow;
        public event EventHandler<EventArgs> OnAdDidRecordImpression;
        public event EventHandler<AdValueEventArgs> OnPaidEvent;
        public event EventHandler<EventArgs> OnAdClosed;

        internal FullScreenAd(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request) => Engine.Context.Post(_ => { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); }, null);

        public void Show()
        {
            if (!loaded) { Engine.Context.Post(_ => OnAdFailedToShow?.Invoke(this, new AdErrorEventArgs()), null); return; }
            loaded = false;
            Console.WriteLine($"[GoogleMobileAds] Showing {GetType().Name} {adUnitId}; it closes without a reward");
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdDidRecordImpression?.Invoke(this, EventArgs.Empty);
            Engine.Context.Post(_ => OnAdClosed?.Invoke(this, EventArgs.Empty), null);
        }
    }

    public class InterstitialAd : FullScreenAd
    {
        public InterstitialAd(string adUnitId) : base(adUnitId) { }
    }

    public class RewardedAd : FullScreenAd
    {
        /// <summary>Raised when the viewer earns the reward: never here, as the ad is closed first.</summary>
        public event EventHandler<Reward> OnUserEarnedReward;
        public RewardedAd(string adUnitId) : base(adUnitId) { }
    }
}
