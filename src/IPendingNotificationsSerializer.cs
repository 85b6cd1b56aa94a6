/*
 * Saves pending notifications and rebuilds them as game notifications for a given platform.
 */
using System.Collections.Generic;

public interface IPendingNotificationsSerializer {
    void Serialize(IList<PendingNotification> notifications);
    IList<IGameNotification> Deserialize(IGameNotificationsPlatform platform);
}
