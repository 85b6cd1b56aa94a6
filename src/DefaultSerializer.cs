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
        using (var stringWriter = new BinaryWriter(stream))
        {
            stringWriter.Write((Byte)0); //version

            stringWriter.Write(notifications.Count);
            foreach (var p in notifications)
            {
                IGameNotification notification = p.Notification;

                stringWriter.Write(notification.Id.HasValue);
                if (notification.Id.HasValue)
                {
                    stringWriter.Write(notification.Id.Value);
                }
                // Null strings are written as empty, so they load back as empty strings rather
                // than null.
                stringWriter.Write(notification.Title != null ? notification.Title : "");
                stringWriter.Write(notification.Body != null ? notification.Body : "");
                stringWriter.Write(notification.Subtitle != null ? notification.Subtitle : "");
                stringWriter.Write(notification.Group != null ? notification.Group : "");
                stringWriter.Write(notification.BadgeNumber.HasValue);
                if (notification.BadgeNumber.HasValue)
                {
                    stringWriter.Write(notification.BadgeNumber.Value);
                }
                // Only ticks are stored and the DateTimeKind is lost; loading marks every time as
                // Local.
                stringWriter.Write(notification.DeliveryTime.Value.Ticks);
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
        using (var stringReader = new BinaryReader(stream))
        {
            // The version byte is read and not checked.
            stringReader.ReadByte(); //version

            var count = stringReader.ReadInt32();
            var notifications = new List<IGameNotification>(count);
            for (int i = 0; i < count; ++i)
            {
                // Each entry comes from the platform, so fields not stored here keep the
                // platform's defaults.
                var notification = platform.CreateNotification();

                var id = stringReader.ReadBoolean();
                if (id)
                {
                    notification.Id = stringReader.ReadInt32();
                }
                notification.Title = stringReader.ReadString();
                notification.Body = stringReader.ReadString();
                notification.Subtitle = stringReader.ReadString();
                notification.Group = stringReader.ReadString();
                var hasBadge = stringReader.ReadBoolean();
                if (hasBadge)
                {
                    notification.BadgeNumber = stringReader.ReadInt32();
                }
                notification.DeliveryTime = new DateTime(stringReader.ReadInt64(), DateTimeKind.Local);

                notifications.Add(notification);
            }

            return notifications;
        }
    }

    #endregion
}
