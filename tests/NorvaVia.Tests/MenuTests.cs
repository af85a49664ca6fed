/*
 * Drives the tray app's context menu and its helpers through the container from NorvaViaApp. Menu
 * items are found by their visible text and clicked with PerformClick. Each test then checks an
 * effect: notification visibility, the contents of the saved log zip, the debug-logging registry
 * value, which folders were opened, or whether registered services stopped. Several tests redirect
 * effects through process environment variables: ProgramW6432, XDG_OPEN_LOG and a PATH starting
 * with a stubs folder. Two private recorders stand in for the message service and a service, so
 * the calls made on them can be checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;
using Milaren.LocalComServer.Abstractions;
using Milaren.Notifications;
using Milaren.Utilities.IO;
using Milaren.Utilities.Util;
using NorvaVia.Abstractions;
using Solnoto;
using Solnoto.ContextMenu;
using Solnoto.Notifications;
using Xunit;

namespace NorvaVia.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Single throws when no item or more than one item has the text. A renamed or duplicated
        /// menu entry therefore fails the test right here.
        /// </summary>
        private static ToolStripItem Item(ContextMenuStrip menu, string text) => menu.Items.Cast<ToolStripItem>().Single(i => i.Text == text);

        [Fact]
        public void ClosedNotificationsAreHiddenShownAgainAndClosed()
        {
            var container = NorvaViaApp.Build();
            var notifications = container.GetInstance<INotificationService>();
            var menu = container.GetInstance<NorvaViaContextMenu>().GetContextMenu();

            // The second argument "a" is the file id that GetNotificationForFileId and
            // CloseNotification use later.
            var notification = notifications.CreateNotification(new NotificationContent("File downloaded", "Opening a.docx"), "a");
            // Closing the notification itself only hides it. It stays tracked, so
            // AreClosedNotifications turns true.
            notification.Close();
            Assert.False(notification.Visible);
            Assert.True(notifications.AreClosedNotifications());

            // The menu command shows every closed notification again, after which none count as
            // closed.
            Item(menu, "Show closed notifications").PerformClick();
            Assert.True(notification.Visible);
            Assert.False(notifications.AreClosedNotifications());

            // Closing through the service by id, unlike Close on the notification, removes it from
            // the lookup and disposes it.
            notifications.CloseNotification("a");
            Assert.Null(notifications.GetNotificationForFileId("a"));
            Assert.True(notification.IsDisposed);
        }

        [Fact]
        public void AllLogsAreSavedToAZipFile()
        {
            var container = NorvaViaApp.Build();
            var environment = container.GetInstance<INorvaViaEnvironment>();
            var localComServer = container.GetInstance<ILocalComServerEnvironment>();
            // ProgramW6432 is redirected to a new folder before any folder path is asked for
            // below.
            System.Environment.SetEnvironmentVariable("ProgramW6432", NorvaViaApp.NewFolder());
            // One file is written per log source: an upgrade log in TemporaryUpgradePath and a
            // NorvaVia log in Logs.
            Directory.CreateDirectory(environment.GetFolderPath(NorvaViaFolder.TemporaryUpgradePath));
            File.WriteAllText(Path.Combine(environment.GetFolderPath(NorvaViaFolder.TemporaryUpgradePath), "upgrade.log"), "upgrade");
            Directory.CreateDirectory(environment.GetFolderPath(NorvaViaFolder.Logs));
            File.WriteAllText(Path.Combine(environment.GetFolderPath(NorvaViaFolder.Logs), "test-norvavia.log"), "norvavia");
            // Only the local com server's log folder is created, with no file in it. The zip still
            // gets the bare "Milaren Local Com Server/" directory entry.
            Directory.CreateDirectory(localComServer.GetFolderPath(LocalComServerFolder.Logs));
            // RecordedMessage keeps the text the command shows the user, and that text is the only
            // place the zip's name appears.
            var message = new RecordedMessage();

            new SaveAllLogsToAFileCommand(environment, localComServer, message, container.GetInstance<IIOManagerFactory>()).Execute(container.GetInstance<IDialogManager>());

            // The zip name is the text after the first " as ", with trailing dots cut. For
            // example, "saved as logs.zip." gives "logs.zip".
            var zipName = message.Content.Substring(message.Content.IndexOf(" as ") + 4).TrimEnd('.');
            // The zip is looked for in the MyDocumentsApplicationData folder.
            using (var zip = ZipFile.Read(Path.Combine(environment.GetFolderPath(NorvaViaFolder.MyDocumentsApplicationData), zipName)))
            {
                // Entry names use forward slashes and a folder per source. System Information.txt
                // is made by the command itself rather than copied from a log folder.
                Assert.Contains("NorvaVia/test-norvavia.log", zip.EntryFileNames);
                Assert.Contains("System Information.txt", zip.EntryFileNames);
                Assert.Contains("Milaren Local Com Server/", zip.EntryFileNames);
                Assert.Contains("GarmeNix/upgrade.log", zip.EntryFileNames);
            }
        }

        [Fact]
        public void DebugLoggingIsSwitchedInTheRegistry()
        {
            var container = NorvaViaApp.Build();
            var environment = container.GetInstance<INorvaViaEnvironment>();
            // The cast to ToolStripMenuItem is needed to read the item's Checked mark.
            var item = (ToolStripMenuItem)Item(container.GetInstance<NorvaViaContextMenu>().GetContextMenu(), "Enable debug logging");
            // The starting value is read rather than assumed, so the test works whichever way the
            // registry is set. The second click puts it back.
            bool before = environment.GetDebugLogging();

            item.PerformClick();
            // One click flips both the stored registry value and the item's check mark.
            Assert.Equal(!before, environment.GetDebugLogging());
            Assert.Equal(!before, item.Checked);
            item.PerformClick();
            Assert.Equal(before, environment.GetDebugLogging());
        }

        [Fact]
        public void DebugLoggingFollowsTheRegistryWhileRunning()
        {
            var environment = NorvaViaApp.Build().GetInstance<INorvaViaEnvironment>();
            environment.SetDebugLogging(false);
            // Registry and in-memory flag both start false, so the wait below can only end through
            // the monitor.
            Logging.DebugLoggingEnabled = false;
            // As Context starts it, with its ConfigureDebugLogging.
            var monitor = new Solnoto.Services.NorvaViaRegistryKeyMonitorService(() => Logging.DebugLoggingEnabled = environment.GetDebugLogging());
            // The monitor runs the callback when the watched registry value changes. Only after
            // Start does a write reach it.
            monitor.Start();

            environment.SetDebugLogging(true);
            var deadline = DateTime.Now.AddSeconds(10);
            // Polls every 100 ms, for at most 10 seconds, until the callback has copied true into
            // the static flag.
            while (!Logging.DebugLoggingEnabled && DateTime.Now < deadline)
            {
                System.Threading.Thread.Sleep(100);
            }
            // The monitor is stopped before the registry is set back to false, so that reset can't
            // flip the flag back before the assertion reads it.
            monitor.Stop();
            environment.SetDebugLogging(false);

            Assert.True(Logging.DebugLoggingEnabled);
        }

        [Fact]
        public void LogsFoldersAreOpenedWithTheShell()
        {
            var opened = Path.Combine(NorvaViaApp.NewFolder(), "opened.log");
            System.Environment.SetEnvironmentVariable("XDG_OPEN_LOG", opened);
            // The stubs folder, four levels above the test's base directory, is put first on PATH
            // with a colon separator. XDG_OPEN_LOG names the file read back below. Both are set
            // before the container is built.
            System.Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs")) + ":" + System.Environment.GetEnvironmentVariable("PATH"));
            var container = NorvaViaApp.Build();
            var menu = container.GetInstance<NorvaViaContextMenu>().GetContextMenu();

            Item(menu, "Open NorvaVia logs folder").PerformClick();
            Item(menu, "Open Milaren Local Com Server logs folder").PerformClick();

            // Waits up to 50 × 100 ms for two lines in the file, one per clicked item.
            for (var i = 0; i < 50 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 2); i++) System.Threading.Thread.Sleep(100);
            // Both lists are sorted before comparing, so the two opens may land in the file in
            // either order.
            Assert.Equal(new[]
            {
                container.GetInstance<INorvaViaEnvironment>().GetFolderPath(NorvaViaFolder.Logs),
                container.GetInstance<ILocalComServerEnvironment>().GetFolderPath(LocalComServerFolder.Logs)
            }.OrderBy(p => p), File.ReadAllLines(opened).OrderBy(p => p));
        }

        [Fact]
        public void QuitStopsTheRegisteredServices()
        {
            var container = NorvaViaApp.Build();
            var contextMenu = container.GetInstance<NorvaViaContextMenu>();
            var service = new RecordedService();
            // RegisteredServices is a public list. The Quit click is expected to call Stop on what
            // it holds, including this recorder.
            contextMenu.RegisteredServices.Add(service);

            Item(contextMenu.GetContextMenu(), "Quit").PerformClick();

            Assert.True(service.Stopped);
        }

        /// <summary>
        /// Only the last shown message's text is kept. Query dialogs always answer option index 0.
        /// </summary>
        private class RecordedMessage : IMessageService
        {
            public string Content;
            public void ShowMessage(string content, string mainInstruction, MessageButton button, Milaren.Utilities.UI.MessageIcon icon, IDialogManager dialogManager) => Content = content;
            public int ShowQueryDialog(string message, IDialogManager dialogManager, params string[] options) => 0;
            public int ShowQueuedQueryDialog(string message, IDialogManager dialogManager, params string[] options) => 0;
        }

        /// <summary>
        /// Records nothing but whether Stop was called.
        /// </summary>
        private class RecordedService : IService
        {
            public bool Stopped;
            public void Start() { }
            public void Stop() => Stopped = true;
        }
    }
}
