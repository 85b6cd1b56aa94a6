/// <summary>
/// A channel that notifications are posted to, registered with the platform on initialization.
/// </summary>
public struct GameNotificationChannel
{
    public readonly string Id;
    public readonly string Name;
    public readonly string Description;

    public GameNotificationChannel(string id, string name, string description)
    {
        Id = id;
        Name = name;
        Description = description;
    }
}
