// Stand-in for the AppMetrica plugin: AppMetrica.Instance, the library behind src's IYandexAppMetrica.
// Each event is printed on one line and kept in AppMetrica.Events.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>The configuration the library is activated with.</summary>
public class YandexAppMetricaConfig
{
    public string ApiKey;
    public YandexAppMetricaConfig(string apiKey) { ApiKey = apiKey; }
}

public class AppMetrica : IYandexAppMetrica
{
    public static readonly List<string> Events = new List<string>();
    static IYandexAppMetrica instance;
    public static IYandexAppMetrica Instance => instance ??= new AppMetrica();

    static void Record(string line)
    {
        Console.WriteLine("[AppMetrica] " + line);
        Events.Add(line);
        if (Events.Count > 200) Events.RemoveAt(0);
    }

    public void ActivateWithConfiguration(YandexAppMetricaConfig config) => Record("Activated " + config.ApiKey);
    public void ResumeSession() => Record("Session resumed");
    public void PauseSession() => Record("Session paused");
    public void ReportEvent(string message, IDictionary<string, object> parameters) =>
        Record($"Event: {message} {{{string.Join(", ", (parameters ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value))}}}");
    public void ReportErrorFromLogCallback(string condition, string stackTrace) => Record("Error: " + condition);
}
