// Stand-in for the Adivery ad SDK (AdiveryUnity): a prepared placement loads on the next frame; showing
// it opens it and closes it on the next frame, a rewarded one without a reward. Each show is printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdiveryUnity
{
    public class AdiveryListener
    {
        public event EventHandler<AdiveryError> OnError;
        public event EventHandler<string> OnInterstitialAdLoaded, OnInterstitialAdShown, OnInterstitialAdClicked, OnInterstitialAdClosed;
        public event EventHandler<string> OnRewardedAdLoaded, OnRewardedAdShown, OnRewardedAdClicked;
        public event EventHandler<AdiveryReward> OnRewardedAdClosed;

        internal void Loaded(string placementId, bool rewarded) =>
            (rewarded ? OnRewardedAdLoaded : OnInterstitialAdLoaded)?.Invoke(this, placementId);
        internal void Shown(string placementId, bool rewarded) =>
            (rewarded ? OnRewardedAdShown : OnInterstitialAdShown)?.Invoke(this, placementId);
        internal void Closed(string placementId, bool rewarded)
        {
            if (rewarded) OnRewardedAdClosed?.Invoke(this, new AdiveryReward { PlacementId = placementId, IsRewarded = false });
            else OnInterstitialAdClosed?.Invoke(this, placementId);
        }
        internal void Failed(string placementId, string reason) => OnError?.Invoke(this, new AdiveryError { PlacementId = placementId, Reason = reason });
    }

    public static class Adivery
    {
        static readonly List<AdiveryListener> listeners = new List<AdiveryListener>();
        /// <summary>The placements prepared, and whether each is rewarded; loaded ones are ready to show.</summary>
        static readonly Dictionary<string, bool> rewardedById = new Dictionary<string, bool>();
        static readonly HashSet<string> loaded = new HashSet<string>();
        static string appId;

        static void Later(Action action) => Engine.Context.Post(_ => action(), null);

        public static void Configure(string appId) => Adivery.appId = appId;
        /// <summary>
        /// Logging is ignored here; in the SDK this switch turns its log output on or off.
        /// </summary>
        public static void SetLoggingEnabled(bool enabled) { }
        public static void AddListener(AdiveryListener listener) => listeners.Add(listener);

        public static void PrepareInterstitialAd(string placementId) => Prepare(placementId, false);
        public static void PrepareRewardedAd(string placementId) => Prepare(placementId, true);
        static void Prepare(string placementId, bool rewarded)
        {
            rewardedById[placementId] = rewarded;
            Later(() =>
            {
                // Loading fails here only when Configure was never called; the SDK fetches ads
                // over the network and can also report an error when none is served.
                if (appId == null) { foreach (var l in listeners) l.Failed(placementId, "not configured"); return; }
                loaded.Add(placementId);
                foreach (var l in listeners) l.Loaded(placementId, rewarded);
            });
        }

        public static void Show(string placementId)
        {
            if (!loaded.Remove(placementId)) { Later(() => { foreach (var l in listeners) l.Failed(placementId, "not loaded"); }); return; }
            var rewarded = rewardedById[placementId];
            Console.WriteLine($"[Adivery] Showing {(rewarded ? "rewarded" : "interstitial")} {placementId}; it closes without a reward");
            foreach (var l in listeners) l.Shown(placementId, rewarded);
            Later(() => { foreach (var l in listeners) l.Closed(placementId, rewarded); });
        }
    }
}
