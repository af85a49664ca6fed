/*
 * Lets a notification act as the file-sharing progress sink. Each reported value is written to the
 * notification's content as a determinate progress value, and then the adapter and value are
 * passed to the callback.
 */
using Milaren.FileSharing;
using Milaren.Notifications;
using System;

namespace Solnoto.Notifications
{
    public class ProgressAdapter : IMilarenProgress<int>
    {
        public Notification Notification { get; private set; }

        private Action<ProgressAdapter, int> reportCallback;

        public ProgressAdapter(Notification notification, Action<ProgressAdapter, int> reportCallback)
        {
            this.Notification = notification;
            this.reportCallback = reportCallback;
        }

        public void Report(int value)
        {
            Notification.Content.Progress = value;
            Notification.Content.Marquee = false;
            reportCallback.Invoke(this, value);
        }
    }
}
