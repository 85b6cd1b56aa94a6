using System;

/// <summary>
/// A local notification as the game fills it, whatever the device's platform.
/// </summary>
public interface IGameNotification
{
    int? Id { get; set; }
    string Title { get; set; }
    string Body { get; set; }
    string Subtitle { get; set; }
    /// <summary>The channel the notification goes to.</summary>
    string Group { get; set; }
    int? BadgeNumber { get; set; }
    DateTime? DeliveryTime { get; set; }
    string SmallIcon { get; set; }
    string LargeIcon { get; set; }
}
