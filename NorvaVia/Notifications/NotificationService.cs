/*
 * Keeps one notification per file id. Each is shown through the controller when created, and a
 * user's close is cancelled and turned into a hide, so the entry stays in the dictionary.
 * ShowHiddenNotifications and AreClosedNotifications scan those entries for invisible ones. Only
 * CloseNotification really closes a notification and drops its entry.
 */
using Solnoto.Notifications;
using Milaren.Notifications;
using System.Collections.Generic;

namespace Solnoto.Notifications
{
    class NotificationService : INotificationService
    {
        private INotificationController controller;
        private Dictionary<string, Notification> notifications;

        public NotificationService(INotificationController controller)
        {
            this.controller = controller;
            this.notifications = new Dictionary<string, Notification>();
        }

        public Notification CreateNotification(NotificationContent content, string fileId)
        {
            var notification = controller.Show(content);
            // Add throws on a file id that is already present, and by then this notification has
            // already been shown.
            notifications.Add(fileId, notification);
            notification.Closing += Notification_Closing;
            return notification;
        }

        public void CloseNotification(string fileId)
        {
            var notification = GetNotificationForFileId(fileId);
            if (notification != null)
            {
                // Detaching the handler first keeps it from cancelling this close and turning it
                // into a hide.
                notification.Closing -= Notification_Closing;
                notification.Close();
                notifications.Remove(fileId);
            }
        }

        public void ShowHiddenNotifications()
        {
            foreach(Notification notification in notifications.Values)
            {
                if(!notification.Visible)
                {
                    notification.Show();
                }
            }
        }

        public Notification GetNotificationForFileId(string fileId)
        {
            if(notifications.TryGetValue(fileId, out var notification))
            {
                return notification;
            }

            return null;
        }

        public bool AreClosedNotifications()
        {
            foreach (Notification notification in notifications.Values)
            {
                if (!notification.Visible)
                {
                    return true;
                }
            }

            return false;
        }
        
        void Notification_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the notification object and its dictionary entry, so it can be
            // shown again later.
            e.Cancel = true;
            ((Notification)sender).Hide();
        }
    }
}
