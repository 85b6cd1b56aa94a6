using System;

/// <summary>
/// A notification for Android; the platform turns it into an AndroidNotification when scheduling.
/// </summary>
public class AndroidGameNotification : IGameNotification
{
    public int? Id { get; set; }
    public string Title { get; set; }
    public string Body { get; set; }
    public string Subtitle { get; set; }
    public string Group { get; set; }
    public int? BadgeNumber { get; set; }
    public DateTime? DeliveryTime { get; set; }
    public string SmallIcon { get; set; }
    public string LargeIcon { get; set; }
}
