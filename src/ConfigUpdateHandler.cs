/// <summary>
/// Callback signature for code that receives an updated analytics configuration.
/// </summary>
public delegate void ConfigUpdateHandler(YandexAppMetricaConfig config);
