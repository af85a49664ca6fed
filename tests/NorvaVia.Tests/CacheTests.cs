/*
 * Checks the cache kept under the documents folder: which cached file folders the file manager's
 * Initialize removes, how it normalizes the days-to-keep setting, and that SyncedFileMetadata
 * persists what it writes. CachedFile builds one cached file folder with metadata for id and name,
 * a temp subfolder, the file, the sha1 of its content and a chosen last-write time, plus the
 * deleted flag on request.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using NorvaVia.Abstractions;
using Solnoto;
using Solnoto.Files;
using Xunit;

namespace NorvaVia.Tests
{
    public class CacheTests
    {
        private static string CachedFile(IFileSystem fileSystem, ISystemTime time, string docs, string fileId, DateTime lastWrite, bool deleted = false)
        {
            var folder = Path.Combine(docs, fileId);
            var metadata = new SyncedFileMetadata(folder, fileSystem, time);
            metadata.WriteFileId(fileId);
            metadata.WriteFileName(fileId + ".docx");
            Directory.CreateDirectory(Path.Combine(folder, "temp"));
            File.WriteAllText(Path.Combine(folder, fileId + ".docx"), "content");
            // The sha1 is computed after the content is written, so it matches the file on disk.
            metadata.WriteSyncedSha1(new Milaren.Utilities.IO.FileChecksumCalculator().ComputeFileSha1(Path.Combine(folder, fileId + ".docx")));
            // The time is set after the content is written, since writing would reset it.
            File.SetLastWriteTime(Path.Combine(folder, fileId + ".docx"), lastWrite);
            if (deleted)
            {
                metadata.WriteDeletedFlag();
            }
            return folder;
        }

        [Fact]
        public void StartDropsDeletedAndOldCachedFilesAndKeepsRecentOnes()
        {
            // A documents folder of its own (LOCALAPPDATA set, as on Windows: the local application data folder).
            System.Environment.SetEnvironmentVariable("LOCALAPPDATA", "set");
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", NorvaViaApp.NewFolder());
            var container = NorvaViaApp.Build();
            var context = container.GetInstance<IApplicationContext>();
            context.Initialize();
            var fileSystem = container.GetInstance<IFileSystem>();
            var time = container.GetInstance<ISystemTime>();
            container.GetInstance<INorvaViaEnvironment>().SetRegistryValue(NorvaViaRegistryValueName.DaysToKeepFilesInCache, "7");
            // With 7 days kept, the deleted-flagged folder goes whatever its age, and the
            // 30-day-old one is past the limit. The 1-day-old one stays.
            var deleted = CachedFile(fileSystem, time, context.ApplicationDocumentsPath, "deleted" + Guid.NewGuid().ToString("N"), DateTime.Now, deleted: true);
            var old = CachedFile(fileSystem, time, context.ApplicationDocumentsPath, "old" + Guid.NewGuid().ToString("N"), DateTime.Now.AddDays(-30));
            var recent = CachedFile(fileSystem, time, context.ApplicationDocumentsPath, "recent" + Guid.NewGuid().ToString("N"), DateTime.Now.AddDays(-1));

            container.GetInstance<IMilarenFileManager>().Initialize();

            Assert.False(Directory.Exists(deleted));
            Assert.False(Directory.Exists(old));
            Assert.True(Directory.Exists(recent));
        }

        /// <summary>
        /// After Initialize, 2.3 rounds up to 3 and 5 stays. 12 and 0 fall outside one to seven and
        /// "many" is not a number, so all three become 7.
        /// </summary>
        [Theory]
        [InlineData("2.3", "3")]
        [InlineData("12", "7")]
        [InlineData("0", "7")]
        [InlineData("many", "7")]
        [InlineData("5", "5")]
        public void DaysToKeepFilesInCacheIsAWholeNumberOfDaysFromOneToSevenInProduction(string stored, string kept)
        {
            var container = NorvaViaApp.Build();
            var environment = container.GetInstance<INorvaViaEnvironment>();
            container.GetInstance<IApplicationContext>().Initialize();
            environment.SetRegistryValue(NorvaViaRegistryValueName.DaysToKeepFilesInCache, stored);

            container.GetInstance<IMilarenFileManager>().Initialize();

            // The value is rewritten in the registry, not only used, so reading it back shows the
            // normalized form.
            Assert.True(environment.GetRegistryValue(NorvaViaRegistryValueName.DaysToKeepFilesInCache, out string value));
            Assert.Equal(kept, value);
        }

        [Fact]
        public void MetadataReadsBackWhatWasWritten()
        {
            var container = NorvaViaApp.Build();
            var folder = NorvaViaApp.NewFolder();
            var metadata = new SyncedFileMetadata(folder, container.GetInstance<IFileSystem>(), container.GetInstance<ISystemTime>());

            metadata.WriteFileId("1234");
            metadata.WriteFileName("report.docx");
            metadata.WriteSyncedSha1("ab12");
            metadata.WriteSharedLink("https://example.test/s/x");
            metadata.WriteDownloadingFlag();
            // Before any scope is written, the scope reads as Folder.
            Assert.Equal(TokenScope.Folder, metadata.ReadTokenScope());
            metadata.WriteTokenScope(TokenScope.File);
            Assert.Equal(TokenScope.File, metadata.ReadTokenScope());

            // A second instance on the same folder reads the values back, so they are stored in
            // the folder rather than held in the object. The deleted flag, never written, reads
            // false.
            var again = new SyncedFileMetadata(folder, container.GetInstance<IFileSystem>(), container.GetInstance<ISystemTime>());
            Assert.Equal("1234", again.ReadFileId());
            Assert.Equal("report.docx", again.ReadFileName());
            Assert.Equal("ab12", again.ReadSyncedSha1());
            Assert.Equal("https://example.test/s/x", again.ReadSharedLink());
            Assert.True(again.ReadDownloadingFlag());
            Assert.False(again.ReadDeletedFlag());
        }
    }
}
