// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): each event is printed and kept in
// GameAnalytics.Events. Remote configs are those a test puts in RemoteConfigs (none otherwise); they are
// ready once the SDK is initialized and some were given.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }
    public enum GAAdAction { Undefined, Clicked, Show, FailedShow, RewardReceived, Request, Loaded }
    public enum GAAdType { Undefined, RewardedVideo, Interstitial, Banner }
    public enum GAResourceFlowType { Undefined, Source, Sink }

    public static class GameAnalytics
    {
        public static readonly List<string> Events = new List<string>();
        public static readonly Dictionary<string, string> RemoteConfigs = new Dictionary<string, string>();
        static bool initialized;
        /// <summary>
        /// Events are recorded whether or not Initialize has run. The real SDK does not accept
        /// events before it is initialized.
        /// </summary>
        static void Record(string line) => SdkLog.Record(Events, "GameAnalytics", line);

        public static void Initialize() { initialized = true; Record("Initialized"); }
        public static bool IsRemoteConfigsReady() => initialized && RemoteConfigs.Count > 0;
        public static string GetRemoteConfigsValueAsString(string key, string defaultValue) =>
            RemoteConfigs.TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetCustomId(string customId) => Record("Custom id: " + customId);

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02) =>
            Record($"Progression event: {status} {progression01}:{progression02}");
        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) =>
            Record($"Business event: {currency} {amount} {itemType}:{itemId} {cartType}");
        public static void NewAdEvent(GAAdAction adAction, GAAdType adType, string adSdkName, string adPlacement, long duration) =>
            Record($"Ad event: {adAction} {adType} {adSdkName} {adPlacement} {duration}");
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
            Record($"Resource event: {flowType} {currency} {amount} {itemType}:{itemId}");
        public static void NewDesignEvent(string eventName) => Record("Design event: " + eventName);
        public static void NewDesignEvent(string eventName, float eventValue) => Record($"Design event: {eventName} {eventValue}");
        public static void NewDesignEvent(string eventName, IDictionary<string, object> fields) =>
            Record($"Design event: {eventName} {SdkLog.Fields(fields)}");
    }
}
