/*
 * Registers each given channel with the Android notification center once, at construction, and
 * then turns the game's notifications into AndroidNotification posts. CreateNotification hands out
 * AndroidGameNotification objects whose Group already holds the default channel id.
 * ScheduleNotification reads Group as the channel to send on and writes the id the center returns
 * back into the notification.
 */
using Unity.Notifications.Android;

/// <summary>
/// Posts the game's notifications through Android's notification center, on the channels given at
/// creation; a notification without a channel goes to the first one.
/// </summary>
public class AndroidNotificationsPlatform : IGameNotificationsPlatform
{
    readonly string defaultChannelId;

    public AndroidNotificationsPlatform(GameNotificationChannel[] channels)
    {
        foreach (var channel in channels)
        {
            AndroidNotificationCenter.RegisterNotificationChannel(new AndroidNotificationChannel
            {
                Id = channel.Id,
                Name = channel.Name,
                Description = channel.Description,
                Importance = Importance.Default
            });
        }
        // With an empty channel array the default is null, so notifications made here carry no
        // channel unless the caller sets Group.
        defaultChannelId = channels.Length > 0 ? channels[0].Id : null;
    }

    public IGameNotification CreateNotification()
    {
        return new AndroidGameNotification { Group = defaultChannelId };
    }

    public void ScheduleNotification(IGameNotification notification)
    {
        // DeliveryTime must be set: Value on an empty nullable throws InvalidOperationException
        // before anything is sent. Subtitle, BadgeNumber and any Id already on the notification
        // are not passed on.
        var androidNotification = new AndroidNotification
        {
            Title = notification.Title,
            Text = notification.Body,
            FireTime = notification.DeliveryTime.Value,
            SmallIcon = notification.SmallIcon,
            LargeIcon = notification.LargeIcon
        };
        notification.Id = AndroidNotificationCenter.SendNotification(androidNotification, notification.Group ?? defaultChannelId);
    }

    public void CancelAllNotifications()
    {
        AndroidNotificationCenter.CancelAllNotifications();
    }

    public void DismissAllDisplayedNotifications()
    {
        AndroidNotificationCenter.CancelAllDisplayedNotifications();
    }
}
