/*
 * Builds the game's local reminder schedule on top of the notifications manager singleton.
 * Initialize registers a single channel, clears notifications already delivered and builds the
 * schedule once. Every rebuild cancels all pending notifications. It then queues ten daily
 * reminders and one alert for each mini-game whose stored ready time is still in the future.
 * ScheduleMiniGameNotification updates those static ready times and triggers the same rebuild, so
 * the schedule always reflects the latest times.
 */
using System;
using UnityEngine;

public class LocalNotification
{
    private static DateTime? luckyShotTime;
    private static DateTime? wheelOfFourtuneTime;
    private static DateTime? rewardedAdTime;
    private static string displayName;
    public static bool IsInit
    {
        get;
        private set;
    }

    public static void Initialize(string displayName)
    {
        // Later calls do nothing, so the first displayName and channel setup stay in effect.
        if (!IsInit)
        {
            IsInit = true;
            LocalNotification.displayName = displayName;
            GameNotificationChannel channel = new GameNotificationChannel(
                "default_channel_id",
                "Default Game Channel",
                "Generic notifications");
            Singleton<GameNotificationsManager>.Instance.Initialize(new GameNotificationChannel[] { channel });
            DismissAllRecievedNotifications();
            ScheduleDefaultNotifications();
        }
    }

    static void AddNotification(string title, string body, DateTime deliveryTime, int? id = null,
        int? badgeNumber = null, bool reschedule = false, string channelId = null, string smallIcon = null,
        string largeIcon = null)
    {
        // A null result makes the call return quietly with nothing scheduled.
        IGameNotification notification = Singleton<GameNotificationsManager>.Instance.CreateNotification();
        if (notification == null)
        {
            return;
        }
        notification.Title = title;
        notification.Body = body;
        notification.DeliveryTime = deliveryTime;
        // Null or empty icon names fall back to the default icon resources.
        notification.SmallIcon = string.IsNullOrEmpty(smallIcon) ? "default_icon_small" : smallIcon;
        notification.LargeIcon = string.IsNullOrEmpty(largeIcon) ? "default_icon_large" : largeIcon;
        if (channelId != null)
        {
            notification.Group = channelId;
        }
        if (id != null)
        {
            notification.Id = id;
        }
        if (badgeNumber != null)
        {
            notification.BadgeNumber = badgeNumber;
        }
        // The Reschedule flag is set on the pending wrapper the manager returns, not on the
        // notification itself.
        Singleton<GameNotificationsManager>.Instance.ScheduleNotification(notification).Reschedule = reschedule;
    }

    private static void ScheduleDefaultNotifications()
    {
        // Cancelling first keeps repeated rebuilds from stacking duplicate reminders.
        Singleton<GameNotificationsManager>.Instance.CancelAllNotifications();
        for (int i = 1; i <= 10; i++)
        {
            string title = LocalizationExt.L($"noti_day_title_{i}");
            string body = LocalizationExt.L($"noti_day_message_{i}");
            DateTime time = DateTime.Now.AddDays(i);
            // Run at 10:00, i = 3 gives a reminder three days later between 10:50 and 11:39,
            // because the integer Range excludes 100.
            AddNotification(title, body, time.AddMinutes(UnityEngine.Random.Range(50, 100)));
        }
        // Ready times that have already passed are skipped but stay stored.
        if (luckyShotTime != null && luckyShotTime > DateTime.Now)
        {
            AddNotification("ضربه شانس", "بیا ضربه شانست بزن و جایزه ببر.", luckyShotTime.Value);
        }
        if (rewardedAdTime != null && rewardedAdTime > DateTime.Now)
        {
            AddNotification("جایزه روزانه", "جایزه روزانت آماده هست، بیا تو بازی دریافتش کن.", rewardedAdTime.Value);
        }
        if (wheelOfFourtuneTime != null && wheelOfFourtuneTime > DateTime.Now)
        {
            AddNotification("گردونه شانس", "بیا بچرخون و شانست امتحان کن.", wheelOfFourtuneTime.Value);
        }
    }

    public static void DismissAllRecievedNotifications()
    {
        Singleton<GameNotificationsManager>.Instance.DismissAllNotifications();
    }

    public static void ScheduleMiniGameNotification(Fortune.Type type, long duration)
    {
        // The duration is in seconds, so 3600 makes the alert due one hour from now. Each type
        // keeps only its latest time.
        DateTime time = DateTime.Now.AddSeconds(duration);
        switch (type)
        {
        case Fortune.Type.luckyShot:
            luckyShotTime = time;
            break;
        case Fortune.Type.rewardedAds:
            rewardedAdTime = time;
            break;
        case Fortune.Type.wheel:
            wheelOfFourtuneTime = time;
            break;
        }
        ScheduleDefaultNotifications();
    }
}
