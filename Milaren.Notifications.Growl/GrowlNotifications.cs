using System.Threading;
using Milaren.Utilities.Util;

namespace Milaren.Notifications.Growl
{
    /// <summary>
    /// Shows each notification as a Notification window, created and shown on the thread that
    /// built this controller (the UI thread) whichever thread asks.
    /// </summary>
    public class GrowlNotifications : INotificationController
    {
        private readonly IDialogManager dialogManager;
        private readonly SynchronizationContext uiContext;

        public GrowlNotifications(IDialogManager dialogManager)
        {
            this.dialogManager = dialogManager;
            this.uiContext = SynchronizationContext.Current;
        }

        public string Title { get; set; }

        public Notification Show(NotificationContent content)
        {
            Notification notification = null;
            SendOrPostCallback show = state =>
            {
                notification = new Notification(Title, content);
                notification.Show();
            };
            if (uiContext == null || uiContext == SynchronizationContext.Current)
            {
                show(null);
            }
            else
            {
                uiContext.Send(show, null);
            }
            return notification;
        }
    }
}
