// Stand-in for the Metrix SDK (ir.metrix.unity): each event and revenue is printed and kept in Metrix.Events.
using System.Collections.Generic;

namespace ir.metrix.unity
{
    public static class Metrix
    {
        public static readonly List<string> Events = new List<string>();
        static void Record(string line) => SdkLog.Record(Events, "Metrix", line);

        public static void Initialize(string appId) => Record("Initialized " + appId);
        public static void NewEvent(string slug) => Record("Event: " + slug);
        public static void NewEvent(string slug, Dictionary<string, string> attributes) => Record($"Event: {slug} {SdkLog.Fields(attributes)}");
        public static void NewRevenue(string slug, double revenue, int currency, string orderId) => Record($"Revenue: {slug} {revenue} {currency} {orderId}");
    }
}
