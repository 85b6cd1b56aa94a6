// Stand-in support for the analytics SDKs: each event is printed on one line to standard output and
// kept in its SDK's public list of recent events, which tests read.
using System;
using System.Collections.Generic;

static class SdkLog
{
    const int Kept = 200;

    public static void Record(List<string> events, string sdk, string line)
    {
        Console.WriteLine("[" + sdk + "] " + line);
        events.Add(line);
        if (events.Count > Kept) events.RemoveAt(0);
    }

    public static string Fields<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> fields)
    {
        var parts = new List<string>();
        if (fields != null) foreach (var f in fields) parts.Add(f.Key + "=" + f.Value);
        return "{" + string.Join(", ", parts) + "}";
    }
}
