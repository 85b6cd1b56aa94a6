/*
 * Saves pending notifications to a binary file and rebuilds them through a notifications platform.
 * The layout is a version byte and an Int32 count. Each notification follows as a flag plus Int32
 * for Id, the Title, Body, Subtitle and Group as length-prefixed strings, a flag plus Int32 for
 * BadgeNumber, and the delivery time as Int64 ticks. Deserialize reads the fields in exactly this
 * order, so any change must be made to both methods.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class DefaultSerializer : IPendingNotificationsSerializer
{
    readonly string filename;
    public DefaultSerializer(string filename)
    {
        this.filename = filename;
    }
    #region IPendingNotificationsSerializer implementation

    public void Serialize(IList<PendingNotification> notifications)
    {
        // FileMode.Create replaces any earlier file. Every notification needs a DeliveryTime,
        // since .Value on an empty nullable throws InvalidOperationException.
        using (var stream = new FileStream(filename, FileMode.Create))
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write((Byte)0); //version

            writer.Write(notifications.Count);
            foreach (var p in notifications)
            {
                IGameNotification notification = p.Notification;

                writer.Write(notification.Id.HasValue);
                if (notification.Id.HasValue)
                {
                    writer.Write(notification.Id.Value);
                }
                // Null strings are written as empty, so they load back as empty strings rather
                // than null.
                writer.Write(notification.Title != null ? notification.Title : "");
                writer.Write(notification.Body != null ? notification.Body : "");
                writer.Write(notification.Subtitle != null ? notification.Subtitle : "");
                writer.Write(notification.Group != null ? notification.Group : "");
                writer.Write(notification.BadgeNumber.HasValue);
                if (notification.BadgeNumber.HasValue)
                {
                    writer.Write(notification.BadgeNumber.Value);
                }
                // Only ticks are stored and the DateTimeKind is lost; loading marks every time as
                // Local.
                writer.Write(notification.DeliveryTime.Value.Ticks);
            }
        }
    }

    public IList<IGameNotification> Deserialize(IGameNotificationsPlatform platform)
    {
        if (!File.Exists(filename))
        {
            // A missing file yields null, not an empty list.
            return null;
        }

        using (var stream = new FileStream(filename, FileMode.Open))
        using (var reader = new BinaryReader(stream))
        {
            // The version byte is read and not checked.
            reader.ReadByte(); //version

            var count = reader.ReadInt32();
            var notifications = new List<IGameNotification>(count);
            for (int i = 0; i < count; ++i)
            {
                // Each entry comes from the platform, so fields not stored here keep the
                // platform's defaults.
                var notification = platform.CreateNotification();

                var hasId = reader.ReadBoolean();
                if (hasId)
                {
                    notification.Id = reader.ReadInt32();
                }
                notification.Title = reader.ReadString();
                notification.Body = reader.ReadString();
                notification.Subtitle = reader.ReadString();
                notification.Group = reader.ReadString();
                var hasBadge = reader.ReadBoolean();
                if (hasBadge)
                {
                    notification.BadgeNumber = reader.ReadInt32();
                }
                notification.DeliveryTime = new DateTime(reader.ReadInt64(), DateTimeKind.Local);

                notifications.Add(notification);
            }

            return notifications;
        }
    }

    #endregion
}
