/*
 * Manages notifications tied to file IDs: it creates, finds and closes them, reports closed ones
 * and shows hidden ones again.
 */
using Milaren.Notifications;
using Milaren.Notifications.Growl;
using Solnoto.Files;
using Solnoto.Notifications;
using Milaren.Utilities.Util;
using System.Windows.Forms;
using NorvaVia.Abstractions;

namespace Solnoto.Notifications
{
    interface INotificationService
    {
        void CloseNotification(string fileId);
        /// <summary>
        /// The file ID links the notification to a synced file, so later lookups and closes can
        /// find it.
        /// </summary>
        Notification CreateNotification(NotificationContent content, string fileId);
        Notification GetNotificationForFileId(string fileId);
        bool AreClosedNotifications();
        void ShowHiddenNotifications();
    }
}
