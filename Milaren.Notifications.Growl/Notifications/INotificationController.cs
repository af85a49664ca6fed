/*
 * Shows a notification content and returns the window showing it.
 */
namespace Milaren.Notifications
{
    public interface INotificationController
    {
        Notification Show(NotificationContent content);
    }
}
