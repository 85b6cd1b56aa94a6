/*
 * Analytics contract: activate it with a configuration, pause and resume sessions, report named
 * events with parameter dictionaries, and forward log errors where the stack trace may be null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

public interface IYandexAppMetrica {
    void ActivateWithConfiguration(YandexAppMetricaConfig config);
    void ResumeSession();
    void PauseSession();

    void ReportEvent(string message, IDictionary<string, object> parameters);

    void ReportErrorFromLogCallback([NotNull] string condition, [CanBeNull] string stackTrace);
}
