/*
 * Pairs a scheduled notification with a Reschedule flag, and the constructor rejects a null
 * notification.
 */
using System;

public class PendingNotification
{
    public bool Reschedule;
    public readonly IGameNotification Notification;
    public PendingNotification(IGameNotification notification)
    {
        this.Notification = notification ?? throw new ArgumentNullException("notification");
    }
}
