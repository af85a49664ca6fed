/*
 * Drives the file manager built by Context's container end to end against the local cloud server:
 * it opens a file by id and auth code, saves edits back, and resumes a download left by an earlier
 * run. Manager swaps the container's configuration, message, network and documents services for
 * test versions, then initializes the context before the manager. The cloud's state is read
 * straight from its meta.json files. Until polls conditions while pumping Windows Forms messages,
 * so work posted to the test thread can run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.IO.Abstractions;
using Milaren.Notifications;
using Milaren.Notifications.Growl;
using Milaren.Utilities.Configuration;
using Milaren.Utilities.IO;
using Milaren.Utilities.Util;
using NorvaVia.Abstractions;
using Newtonsoft.Json.Linq;
using SimpleInjector;
using Solnoto;
using Solnoto.Files;
using Solnoto.IoC;
using Solnoto.Notifications;
using Solnoto.Util;
using NorvaVia.Api;
using Xunit;

namespace Files.Tests
{
    /// <summary>
    /// Job N3 through MilarenFileManager and SyncedFile as Context's container joins them, against the
    /// cloud stand-in: open (download, open with the default app, watch), save (new version), save after
    /// the cloud copy moved on (new copy). Messages are recorded instead of shown; the connectivity ping
    /// answers online.
    /// </summary>
    [Collection("cloud")]
    public class OpenEditSaveTests
    {
        private readonly CloudStandIn cloud;

        private readonly string xdgLog;

        public OpenEditSaveTests(CloudStandIn cloud)
        {
            this.cloud = cloud;
            xdgLog = Path.Combine(cloud.DataPath, "xdg-open.log");
            // Programs in the stubs folder are found before system ones. The tests read the last
            // line of this log as the path of the file that was opened.
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", xdgLog);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(cloud.Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        [Fact]
        public void OpenEditSaveAndConflict()
        {
            var upload = Path.Combine(cloud.DataPath, "plan.txt");
            File.WriteAllText(upload, "first plan");
            // The put command prints JSON for the new cloud file, and its "id" is what the launch
            // request names. The "code" command then makes n3-code an auth code the server
            // accepts.
            var id = JObject.Parse(cloud.Cloud("put", upload)).Value<string>("id");
            cloud.Cloud("code", "n3-code");
            var manager = Manager(Path.Combine(cloud.DataPath, "Documents"));

            // The download reports to the notification windows on this (the UI) thread, whose messages Until pumps.
            var launch = System.Threading.Tasks.Task.Run(() => manager.LaunchEditorForFile(JObject.FromObject(new { file_id = id, auth_code = "n3-code", timestamp = 1.0 })));
            Assert.True(Until(() => launch.IsCompleted), "opened");
            // Until only waits. Wait afterwards rethrows any exception the launch threw, so a
            // failed open fails the test here.
            launch.Wait();

            var opened = File.ReadAllLines(xdgLog).Last();
            var sha1 = new FileChecksumCalculator();
            // The opened local file must match the sha1 of the latest version in the cloud's
            // meta.json, which shows the download is complete.
            Assert.Equal(Current(id).Value<string>("sha1"), sha1.ComputeFileSha1(opened));
            try
            {
                File.WriteAllText(opened, "plan, edited");
                // Writing the opened file is all the test does. The upload is expected to follow
                // from the manager's watch, making a second version.
                Assert.True(Until(() => Versions(id) == 2), "new version uploaded");
                Assert.Equal(sha1.ComputeFileSha1(opened), Current(id).Value<string>("sha1"));

                // Uploading to the same id first gives the cloud a third version the local copy
                // was not based on. The local save after that must go to a new file named plan
                // (1).txt carrying the local sha1, while the original stays at 3 versions.
                File.WriteAllText(upload, "plan, edited in the cloud");
                cloud.Cloud("put", upload, id);
                File.WriteAllText(opened, "plan, edited here too");
                Assert.True(Until(() => Named("plan (1).txt") != null), "new copy made");
                Assert.Equal(sha1.ComputeFileSha1(opened), Named("plan (1).txt")["versions"].Last.Value<string>("sha1"));
                Assert.Equal(3, Versions(id));
            }
            finally
            {
                // Removes the folder holding the opened file whether or not an assertion failed.
                Directory.Delete(Path.GetDirectoryName(opened), true);
            }
        }

        [Fact]
        public void FileLeftDownloadingByAnEarlierRunOpensOnceItsResumeHasEnded()
        {
            var draft = Path.Combine(cloud.DataPath, "draft.txt");
            File.WriteAllText(draft, "first draft");
            var id = JObject.Parse(cloud.Cloud("put", draft)).Value<string>("id");
            cloud.Cloud("code", "resume-code");
            var documents = Path.Combine(cloud.DataPath, "Resumed");
            // Recreates what an interrupted run leaves behind: a file folder with a temp
            // subfolder, a partial file reading "first", and metadata with the id, the name and
            // the downloading flag set.
            Directory.CreateDirectory(Path.Combine(documents, "left", "temp"));
            File.WriteAllText(Path.Combine(documents, "left", "draft.txt"), "first");
            var metadata = new SyncedFileMetadata(Path.Combine(documents, "left"), new FileSystem(), new SystemTime());
            metadata.WriteFileId(id);
            metadata.WriteFileName("draft.txt");
            metadata.WriteDownloadingFlag();

            // The start resumes the download, which this run cannot make: the earlier run's token is gone.
            var manager = Manager(documents);

            // Each try starts a new launch and counts only if it finishes without fault. The outer
            // Until repeats tries until one succeeds, and the file must then hold the full cloud
            // content, not the partial one.
            Assert.True(Until(() =>
            {
                var launch = System.Threading.Tasks.Task.Run(() => manager.LaunchEditorForFile(JObject.FromObject(new { file_id = id, auth_code = "resume-code", timestamp = 1.0 })));
                return Until(() => launch.IsCompleted) && !launch.IsFaulted;
            }), "opened");
            Assert.Equal("first draft", File.ReadAllText(File.ReadAllLines(xdgLog).Last()));
        }

        private IMilarenFileManager Manager(string documents)
        {
            var container = new Container();
            Context.RegisterDependencyInjection(container, new Window());
            // Must come after Context's registrations, because the four registrations below
            // replace existing ones, which SimpleInjector otherwise rejects.
            container.Options.AllowOverridingRegistrations = true;
            container.Register<IConfigurationManagerWrapper>(() => cloud, Lifestyle.Singleton);
            container.Register<IMessageService, RecordedMessages>(Lifestyle.Singleton);
            container.Register<INetworkState, Online>(Lifestyle.Singleton);
            container.Register<IApplicationContext>(() => new Documents(documents), Lifestyle.Singleton);
            // The context is initialized first, which creates the documents folder, and only then
            // the manager.
            container.GetInstance<IApplicationContext>().Initialize();
            var manager = container.GetInstance<IMilarenFileManager>();
            manager.Initialize();
            return manager;
        }

        private JObject Meta(string id) => JObject.Parse(File.ReadAllText(Path.Combine(cloud.DataPath, "cloud", "files", id, "meta.json")));

        private JToken Current(string id) => Meta(id)["versions"].Last;

        private int Versions(string id) => Meta(id)["versions"].Count();

        /// <summary>
        /// Returns the first file in the cloud folder whose meta.json has the given name, or null
        /// when none does.
        /// </summary>
        private JObject Named(string name) => Directory.GetDirectories(Path.Combine(cloud.DataPath, "cloud", "files"))
            .Select(d => Meta(Path.GetFileName(d))).FirstOrDefault(m => m.Value<string>("name") == name);

        private static bool Until(Func<bool> condition)
        {
            // Makes at most 300 checks 100 ms apart, about 30 seconds. DoEvents runs the calling
            // thread's pending messages between checks, and the result is one last check after the
            // loop.
            for (var i = 0; i < 300 && !condition(); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(100);
            }

            return condition();
        }

        private class RecordedMessages : IMessageService
        {
            public void ShowMessage(string content, string mainInstruction, MessageButton button, Milaren.Utilities.UI.MessageIcon icon, IDialogManager dialogManager) => Logging.Info("Message: {0} {1}", mainInstruction, content);
            /// <summary>
            /// Every query answers 0, the first option.
            /// </summary>
            public int ShowQueryDialog(string message, IDialogManager dialogManager, params string[] options) => 0;
            public int ShowQueuedQueryDialog(string message, IDialogManager dialogManager, params string[] options) => 0;
        }

        private class Documents : IApplicationContext
        {
            public Documents(string path) => ApplicationDocumentsPath = path;
            public string ApplicationDocumentsPath { get; }
            public void Initialize() => Directory.CreateDirectory(ApplicationDocumentsPath);
        }

        private class Online : INetworkState
        {
            public bool GetIsInternetConnectionAvailable() => true;
        }
    }
}
