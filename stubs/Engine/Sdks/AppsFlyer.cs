// Stand-in for the AppsFlyer SDK (AppsFlyerSDK): each event is printed and kept in AppsFlyer.Events.
using System.Collections.Generic;

namespace AppsFlyerSDK
{
    public static class AppsFlyer
    {
        public static readonly List<string> Events = new List<string>();
        public static void sendEvent(string eventName, Dictionary<string, string> eventValues) =>
            SdkLog.Record(Events, "AppsFlyer", $"Event: {eventName} {SdkLog.Fields(eventValues)}");
    }
}
