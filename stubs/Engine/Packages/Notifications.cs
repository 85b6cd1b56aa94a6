// Stand-in for Mobile Notifications on Android (Unity.Notifications.Android): the device's notification
// service. Scheduled notifications are kept in a list that the tests read; scheduling prints a
// line. Nothing is shown and no notification opened the app.
using System;
using System.Collections.Generic;

namespace Unity.Notifications.Android
{
    public enum Importance { None, Low, Default, High }

    public struct AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Importance Importance { get; set; }
        public AndroidNotificationChannel(string id, string name, string description, Importance importance)
        {
            Id = id; Name = name; Description = description; Importance = importance;
        }
    }

    public struct AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime FireTime { get; set; }
        public string SmallIcon { get; set; }
        public string LargeIcon { get; set; }
        public string Group { get; set; }
        public AndroidNotification(string title, string text, DateTime fireTime) : this() { Title = title; Text = text; FireTime = fireTime; }
    }

    public class AndroidNotificationIntentData
    {
        public int Id { get; }
        public string Channel { get; }
        public AndroidNotification Notification { get; }
        public AndroidNotificationIntentData(int id, string channel, AndroidNotification notification) { Id = id; Channel = channel; Notification = notification; }
    }

    public static class AndroidNotificationCenter
    {
        static readonly List<AndroidNotificationIntentData> scheduled = new List<AndroidNotificationIntentData>();
        static int lastId;

        /// <summary>The notifications scheduled and not cancelled, for the tests.</summary>
        public static IReadOnlyList<AndroidNotificationIntentData> Scheduled => scheduled;

        public static bool Initialize() => true;
        /// <summary>
        /// This stub keeps no record of channels, unlike Android, where registering creates the
        /// channel that notifications are shown in.
        /// </summary>
        public static void RegisterNotificationChannel(AndroidNotificationChannel channel) { }

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            scheduled.Add(new AndroidNotificationIntentData(++lastId, channelId, notification));
            Console.WriteLine($"[Notifications] Scheduled #{lastId} on {channelId} at {notification.FireTime:yyyy-MM-dd HH:mm}: {notification.Title} - {notification.Text}");
            return lastId;
        }
        public static void CancelAllNotifications() => scheduled.Clear();
        /// <summary>
        /// In this stub this does nothing and keeps the scheduled list as it is.
        /// </summary>
        public static void CancelAllDisplayedNotifications() { }
    }
}
