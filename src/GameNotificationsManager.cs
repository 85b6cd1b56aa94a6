using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Schedules the game's local notifications on the device's platform and keeps the list of those
/// still pending, saved to a file so that a later run knows what the device still holds. Until
/// Initialize, CreateNotification gives null and the clearing calls do nothing.
/// </summary>
public class GameNotificationsManager : Singleton<GameNotificationsManager>
{
    const string PendingFileName = "notifications.bin";

    IGameNotificationsPlatform platform;
    IPendingNotificationsSerializer serializer;
    readonly List<PendingNotification> pendingNotifications = new List<PendingNotification>();

    public void Initialize(params GameNotificationChannel[] channels)
    {
        platform = new AndroidNotificationsPlatform(channels);
        serializer = new DefaultSerializer(Path.Combine(Application.persistentDataPath, PendingFileName));

        var restored = serializer.Deserialize(platform);
        if (restored != null)
        {
            foreach (var notification in restored)
            {
                if (notification.DeliveryTime > DateTime.Now)
                    pendingNotifications.Add(new PendingNotification(notification));
            }
        }
        Save();
    }

    public IGameNotification CreateNotification()
    {
        return platform?.CreateNotification();
    }

    public PendingNotification ScheduleNotification(IGameNotification notification)
    {
        platform.ScheduleNotification(notification);
        var pending = new PendingNotification(notification);
        pendingNotifications.Add(pending);
        Save();
        return pending;
    }

    public void CancelAllNotifications()
    {
        if (platform == null) return;
        platform.CancelAllNotifications();
        pendingNotifications.Clear();
        Save();
    }

    /// <summary>
    /// Clears the notifications shown on the device; those are delivered, so no longer pending.
    /// </summary>
    public void DismissAllNotifications()
    {
        if (platform == null) return;
        platform.DismissAllDisplayedNotifications();
        pendingNotifications.RemoveAll(p => p.Notification.DeliveryTime <= DateTime.Now);
        Save();
    }

    void Save()
    {
        serializer.Serialize(pendingNotifications);
    }
}
