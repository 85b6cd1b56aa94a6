/// <summary>
/// The device's notification service: makes notifications, schedules them and clears them.
/// </summary>
public interface IGameNotificationsPlatform
{
    IGameNotification CreateNotification();
    void ScheduleNotification(IGameNotification notification);
    void CancelAllNotifications();
    void DismissAllDisplayedNotifications();
}
