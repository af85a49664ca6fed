/*
 * Exercises V2Api and the sessions from FileSessionFactory against the local cloud server: how new
 * copies are named and how server errors map to result values. Open first registers an auth code
 * for a file id with the server, then asks the factory for a session with it. Put uploads a local
 * file and returns the id the server prints. Local writes each file into its own random subfolder
 * of a per-test temp folder, so equal names never collide.
 */
using System;
using System.IO;
using Milaren.FileSharing;
using Milaren.FileSharing.Providers.V2;
using Milaren.Utilities.IO;
using Newtonsoft.Json.Linq;
using NorvaVia.Api;
using NorvaVia.Api.V2;
using NorvaVia.Environment.PerMachine;
using Xunit;

namespace Files.Tests
{
    /// <summary>
    /// V2Api on the file sessions of FileSessionFactory, joined as the app's container joins them,
    /// against the cloud stand-in.
    /// </summary>
    [Collection("cloud")]
    public class V2ApiTests
    {
        private readonly CloudStandIn cloud;
        private readonly FileSessionFactory factory;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own folder. Nothing
        /// here deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public V2ApiTests(CloudStandIn cloud)
        {
            this.cloud = cloud;
            factory = new FileSessionFactory(new NorvaViaEnvironmentPerMachine(), cloud, new RestClientFactory(), new ClientInfoFactory());
            Directory.CreateDirectory(folder);
        }

        [Fact]
        public void NewCopyTakesTheFirstFreeNumberedName()
        {
            // report.txt and report (1).txt both exist in the cloud, so the copy is expected to
            // take the next number, report (2).txt.
            var id = Put("report.txt", "first");
            Put("report (1).txt", "taken");
            var local = Local("report.txt", "edited here");

            var result = V2Api.GetInstance().NewCopy(Open(id), MilarenV2.GetInstance(), local, "report.txt", "0", null, new FileChecksumCalculator().ComputeFileSha1(local), out var copy);

            Assert.Equal(NewCopyResult.OK, result);
            Assert.Equal("report (2).txt", copy.Name);
        }

        [Fact]
        public void ApiErrorsBecomeResults()
        {
            var api = V2Api.GetInstance();
            var id = Put("notes.txt", "v1");
            var session = Open(id);
            var local = Local("notes.txt", "v2");

            // The digest passed does not match the local file, and the mismatch is expected to
            // come back as BadDigest rather than an exception. A missing target folder, by
            // contrast, throws.
            Assert.Equal(UploadNewVersionResult.BadDigest, api.UploadNewVersion(session, MilarenV2.GetInstance(), local, null, "0000", out _));
            Assert.Throws<DirectoryNotFoundException>(() => api.Download(session, MilarenV2.GetInstance(), Path.Combine(folder, "gone"), "notes.txt", null, null));

            cloud.Cloud("trash", id);
            Assert.Equal(GetFileInformationResult.Trashed, session.GetFileInformation(out _));
            Assert.Equal(UploadNewVersionResult.Trashed, api.UploadNewVersion(session, MilarenV2.GetInstance(), local, null, new FileChecksumCalculator().ComputeFileSha1(local), out _));

            // No file with this id was put, yet Open still registers a code for it.
            var missing = Open("99999");
            Assert.Equal(GetFileInformationResult.NotFound, missing.GetFileInformation(out _));
            Assert.Equal(DownloadResult.NotFound, api.Download(missing, MilarenV2.GetInstance(), folder, "missing.txt", null, null));

            // Clearing the token turns both calls into Unauthorized results.
            session.SetToken(null);
            Assert.Equal(GetFileInformationResult.Unauthorized, session.GetFileInformation(out _));
            Assert.Equal(DownloadResult.Unauthorized, api.Download(session, MilarenV2.GetInstance(), folder, "notes.txt", null, null));

            // An auth code the server never registered makes the factory throw, carrying the HTTP
            // 400 status.
            var refused = Assert.Throws<MilarenException>(() => factory.GetServiceInstance("1", JObject.FromObject(new { auth_code = "unknown-code" }), "x"));
            Assert.Equal(400, refused.MilarenExceptionObject.Status);
        }

        private FileSession Open(string fileId)
        {
            cloud.Cloud("code", "code-" + fileId);
            return factory.GetServiceInstance(fileId, JObject.FromObject(new { auth_code = "code-" + fileId }), Guid.NewGuid().ToString("N"));
        }

        private string Put(string name, string content)
        {
            return JObject.Parse(cloud.Cloud("put", Local(name, content))).Value<string>("id");
        }

        private string Local(string name, string content)
        {
            var path = Path.Combine(folder, Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }
    }
}
