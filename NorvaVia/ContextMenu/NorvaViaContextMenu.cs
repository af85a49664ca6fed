/*
 * Builds the tray context menu, whose items open log folders, save all logs through a command,
 * toggle debug logging, reopen closed notifications and quit. Each item gets its click handler
 * when it is created. The menu's Opening event enables the closed-notifications item only while
 * the notification service reports closed notifications. Quitting stops each service in
 * RegisteredServices and then exits the application. If uploads are pending, a dialog first lets
 * the user wait for them or quit at once. Two flags keep the quit path from reopening the dialog
 * and from subscribing twice.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using NorvaVia.Abstractions;
using Milaren.LocalComServer.Abstractions;
using Milaren.Utilities.IO;
using Milaren.Utilities.Util;

using Solnoto.App;
using Solnoto.Extensions;
using Solnoto.Files;
using Solnoto.Notifications;
using Solnoto.Properties;
using Solnoto.Util;

namespace Solnoto.ContextMenu
{
    class NorvaViaContextMenu
    {
        /// <summary>
        /// The Opening handler finds the item by this name in Items, so the two must match.
        /// </summary>
        internal const string ToolStripItemShowClosedNotificationsName = "toolStripItemShowClosedNotifications";

        private readonly IMilarenFileManager milarenFileManager;
        private readonly IMessageService messageService;
        private readonly INotificationService notificationService;
        private readonly INorvaViaEnvironment norvaViaEnvironment;
        private readonly ILocalComServerEnvironment localComServerEnvironment;
        private readonly IIOManagerFactory fileManagerFactory;
        private readonly IDialogManager dialogManager;
        /// <summary>
        /// True only while the quit query dialog is showing.
        /// </summary>
        private bool isQuitDialogOpen;
        /// <summary>
        /// Set once the AllPendingChangesHandled handler is attached, so choosing to wait a second
        /// time does not add a second handler that would quit twice.
        /// </summary>
        private bool isWaitingForUploadsToQuit;
        
        /// <summary>
        /// QuitNorvaVia stops these in list order. The setter is private, but the list itself can
        /// be added to from outside.
        /// </summary>
        public List<IService> RegisteredServices { get; private set; } = new List<IService>();

        public NorvaViaContextMenu(
            IMilarenFileManager milarenFileManager,
            IMessageService messageService,
            INotificationService notificationService,
            INorvaViaEnvironment norvaViaEnvironment,
            ILocalComServerEnvironment localComServerEnvironment,
            IIOManagerFactory fileManagerFactory,
            IDialogManager dialogManager)
        {
            this.milarenFileManager = milarenFileManager;
            this.messageService = messageService;
            this.notificationService = notificationService;
            this.norvaViaEnvironment = norvaViaEnvironment;
            this.localComServerEnvironment = localComServerEnvironment;
            this.fileManagerFactory = fileManagerFactory;
            this.dialogManager = dialogManager;
        }

        /// <summary>
        /// Each call builds a new menu with new items and handlers.
        /// </summary>
        internal ContextMenuStrip GetContextMenu()
        {
            var menu = new ContextMenuStrip
                {
                    DropShadowEnabled = false,
                    Items =
                        {
                            GetShowClosedNotificationsItem(),
                            new ToolStripSeparator(),
                            GetNorvaViaLogsItem(),
                            GetMilarenLocalComServerLogsItem(),
                            GetPickUpAllLogsItem(),
                            new ToolStripSeparator(),
                            GetDebugLoggingItem(),
                            new ToolStripSeparator(),
                            GetQuitItem()
                        }
                };

            // Runs on every opening, so the item reflects the notification state at that moment
            // rather than when the menu was built.
            menu.Opening += (sender, e) =>
                {
                    ((ContextMenuStrip)sender).Items[ToolStripItemShowClosedNotificationsName].Enabled = notificationService.AreClosedNotifications();
                };

            return menu;
        }

        /// <summary>
        /// The in-process flag and the check mark change first, so they switch even if storing the
        /// value fails. The local COM server's value is written only when the NorvaVia value was
        /// stored and the install is not per machine. Example: with logging off, a click turns it
        /// on, checks the item, stores true, and then, for a per-user install, also stores true for
        /// the COM server.
        /// </summary>
        private void GetDebugLoggingClick(ToolStripMenuItem item)
        {
            Logging.DebugLoggingEnabled = !Logging.DebugLoggingEnabled;
            item.Checked = Logging.DebugLoggingEnabled;

            if (!norvaViaEnvironment.SetDebugLogging(Logging.DebugLoggingEnabled))
            {
                Logging.Log("Could not set NorvaVia DebugLogging value into registry", Logging.LogLevel.ERROR);
                return;
            }

            if (!norvaViaEnvironment.IsPerMachine())
            {
                if (!localComServerEnvironment.SetDebugLoggingEnabled(Logging.DebugLoggingEnabled))
                {
                    Logging.Log("Could not set Milaren Local Com Server DebugLogging value into registry", Logging.LogLevel.ERROR);
                }
            }
        }

        private ToolStripMenuItem GetNorvaViaLogsItem()
        {
            var menuItem = new ToolStripMenuItem
            {
                Text = Resources.OpenNorvaViaLogsFolderMenuOptionText,
            };

            // The folder path is resolved at click time, not when the menu is built.
            menuItem.Click += (sender, e) => Shell.Open(norvaViaEnvironment.GetFolderPath(NorvaViaFolder.Logs));

            return menuItem;
        }

        private ToolStripMenuItem GetMilarenLocalComServerLogsItem()
        {
            var menuItem = new ToolStripMenuItem
            {
                Text = Resources.OpenMilarenLocalComServerLogsFolderMenuOptionText,
            };

            menuItem.Click += (sender, e) => Shell.Open(localComServerEnvironment.GetFolderPath(LocalComServerFolder.Logs));

            return menuItem;
        }

        private ToolStripMenuItem GetPickUpAllLogsItem()
        {
            var menuItem = new ToolStripMenuItem
            {
                Text = Resources.SaveAllLogsToAFileMenuOptionText,
            };

            // A new command is built for each click and runs with the shared dialog manager.
            menuItem.Click += (sender, e) => new SaveAllLogsToAFileCommand(norvaViaEnvironment, localComServerEnvironment, messageService, fileManagerFactory)
                                                    .Execute(dialogManager);

            return menuItem;
        }

        private ToolStripMenuItem GetDebugLoggingItem()
        {
            // The initial check mark copies the logging state at the time the menu is built. After
            // that, the click handler keeps it in step.
            var menuItem = new ToolStripMenuItem
            {
                Text = Resources.EnableDebugLoggingMenuOptionText,
                Checked = Logging.DebugLoggingEnabled
            };

            menuItem.Click += (sender, e) => GetDebugLoggingClick((ToolStripMenuItem)sender);

            return menuItem;
        }

        private ToolStripMenuItem GetShowClosedNotificationsItem()
        {
            var menuItem = new ToolStripMenuItem
                {
                    Name = ToolStripItemShowClosedNotificationsName,
                    Text = Resources.ShowClosedNotificationsMenuOptionText,
                };

            menuItem.Click += (sender, e) => notificationService.ShowHiddenNotifications();

            return menuItem;
        }

        private ToolStripMenuItem GetQuitItem()
        {
            var menuItem = new ToolStripMenuItem
            {
                Text = Resources.QuitMenuOptionText,
            };

            menuItem.Click += (sender, e) =>
                {
                    // The pending count is read at each click, and zero quits without asking.
                    int amountOfUploadsInProgress = milarenFileManager.GetPendingUploadsQty();
                    if (amountOfUploadsInProgress == 0)
                    {
                        QuitNorvaVia();
                    }
                    else
                    {
                        ShowUploadsInProgressMessage(amountOfUploadsInProgress);
                    }
                };

            return menuItem;
        }

        private void ShowUploadsInProgressMessage(int amountOfUploadsInProgress)
        {
            // Avoid showing dialog again if user double-clicks on quit option
            if (isQuitDialogOpen)
            {
                return;
            }

            isQuitDialogOpen = true;
            // The finally block clears the flag even if the dialog throws. Otherwise the quit item
            // could never show the dialog again.
            try
            {
                int selectedIndex = messageService.ShowQueryDialog(
                    Resources.QuitDialogTextLabel,
                    this.dialogManager,
                    Resources.QuitDialogWaitForUploadsToCompleteButtonText,
                    Resources.QuitDialogCancelUploadsButtonText);

                // Index 0 is the first button passed, the wait option. Any other index quits
                // without waiting.
                if (selectedIndex == 0)
                {
                    // User chose to wait for uploads to complete
                    Logging.Log(string.Format("Waiting for {0} uploads in progress to quit NorvaVia", amountOfUploadsInProgress), Logging.LogLevel.ERROR);
                    if (!isWaitingForUploadsToQuit)
                    {
                        isWaitingForUploadsToQuit = true;
                        // The handler quits whenever the file manager raises this event, and it
                        // stays attached for the life of the process.
                        milarenFileManager.AllPendingChangesHandled += (s, e) =>
                            {
                                QuitNorvaVia();
                            };
                    }

                    // The uploads may have ended while the dialog was open.
                    if (milarenFileManager.GetPendingUploadsQty() == 0)
                    {
                        QuitNorvaVia();
                    }
                }
                else
                {
                    // Quit without waiting for uploads to complete
                    Logging.Log(
                        string.Format("Stopping {0} uploads in progress before quitting NorvaVia", amountOfUploadsInProgress),
                        Logging.LogLevel.ERROR);
                    QuitNorvaVia();
                }
            }
            finally
            {
                isQuitDialogOpen = false;
            }
        }

        /// <summary>
        /// Each Stop call has its own try, so a failing service neither keeps the others from
        /// stopping nor blocks the exit.
        /// </summary>
        private void QuitNorvaVia()
        {
            foreach (var service in RegisteredServices)
            {
                try
                {
                    service.Stop();
                }
                catch (Exception ex)
                {
                    Logging.Error(string.Format("Unable to stop service: {0}", service));
                    Logging.LogException(ex, Logging.GetModuleAndMethodName());
                }
            }

            Application.Exit();
        }
   }
}
