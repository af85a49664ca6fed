/*
 * Runs the upgrade service against the LocalMachine registry values under
 * Software\Milaren\NorvaVia. The constructor sets a version and a rollout id for each test, and
 * Dispose deletes every value the tests write. Manifest writes a new JSON file and stores its file
 * URL in the registry, where GetLatestUpgrade is expected to read it. Probe replaces the download
 * step with a record of the chosen upgrade, so track and rollout choices can be checked without
 * files. Test parallelization is off for the assembly because the tests share these registry
 * values, environment variables and one temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Ionic.Zip;
using Microsoft.Win32;
using Milaren.Desktop.DeviceId;
using Milaren.Metrics.Reporter;
using Milaren.Utilities.IO;
using Newtonsoft.Json.Linq;
using NorvaVia.Abstractions;
using NorvaVia.Environment.PerMachine;
using NorvaVia.UpgradeService;
using NorvaVia.UpgradeService.PerMachine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpgradeTests
{
    /// <summary>
    /// The upgrade service on the per-machine environment and registry, with the manifest and the zip as local files.
    /// </summary>
    public class UpgradeTests : IDisposable
    {
        /// <summary>
        /// Being static, this is one folder per test run, shared by every instance even though
        /// xUnit builds a new instance for each test.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "Upgrade.Tests", Guid.NewGuid().ToString("N"));
        private readonly NorvaViaEnvironmentPerMachine environment = new NorvaViaEnvironmentPerMachine();

        public UpgradeTests()
        {
            Directory.CreateDirectory(Folder);
            environment.SetRegistryValue(NorvaViaRegistryValueName.Version, "1.2.3.4");
            environment.SetRegistryValue(NorvaViaRegistryValueName.RolloutID, "50");
        }

        public void Dispose()
        {
            // The ?. skips a missing key, and DeleteValue with false doesn't throw for a missing
            // value. This keeps one test's track or URL from reaching the next.
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Milaren\NorvaVia", true))
            {
                foreach (var name in new[] { "Version", "RolloutID", "AutoUpgradeTrack", "AutoUpgradesURL" })
                {
                    key?.DeleteValue(name, false);
                }
            }
        }

        [Fact]
        public void GarmeNixStartsAndItsUpgradeCheckRefusesTheUnsignedInstaller()
        {
            // A new msi name per run lets the file check below find this run's download and no
            // earlier one.
            var msiName = "Setup" + Guid.NewGuid().ToString("N") + ".msi";
            var zip = Zip(msiName);
            var manifest = Manifest(new JObject { { "default", Track("9.0.0.0", 100, zip, msiName) } });
            System.Environment.SetEnvironmentVariable("ProgramW6432", Folder);
            var started = false;
            var service = new GarmeNix();
            service.ServiceStarted += (s, e) => started = true;

            // OnStart isn't public, so it is invoked by reflection with an empty argument array,
            // as a service host would pass.
            typeof(GarmeNix).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });

            // Only a metric whose canary_url equals this test's manifest URL counts, so metrics
            // from other tests are skipped. The wait lasts up to 30 seconds.
            var metric = WaitForMetric(environment.GetMetricDataBasePath(), m => (string)m["data"]["canary_url"] == manifest, 30);
            Assert.True(started);
            Assert.True(File.Exists(Path.Combine(new FileOperations().GetDownloadFolderPath(), msiName)));
            Assert.Equal("AutoUpgrade", (string)metric["name"]);
            Assert.Equal("success", (string)metric["data"]["unzip_artifact"]);
            // The zip entry is plain text, so the signature check fails after unzipping.
            // install_upgrade is then absent from the metric.
            Assert.Equal("Check signature failed.", (string)metric["data"]["details"]);
            Assert.Null(metric["data"]["install_upgrade"]);
            Assert.Contains(Directory.GetFiles(environment.GetFolderPath(NorvaViaFolder.TemporaryUpgradePath)), log => File.ReadAllText(log).Contains("Sending Upgrade Service Start Time metric"));
        }

        [Fact]
        public void DeviceIdIsCreatedInTheRegistryAndItsMetricRecorded()
        {
            // With false, deleting a missing tree doesn't throw. Removing the key makes
            // RunDeviceIdChecker create a new id.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Milaren\DeviceId", false);
            var metrics = Path.Combine(Folder, "Metrics");
            var sender = new MetricsSender("app", "product", "device", "1.0", "test", metrics, "Test", WellKnownSidType.AuthenticatedUserSid);
            var manager = new DeviceIdManager(environment, true);

            // The checker runs before its metrics are stored through the sender, which writes into
            // the Metrics folder used only by this test.
            manager.RunDeviceIdChecker();
            manager.StoreDeviceIdCheckerMetricsAndRemoveObject(sender);

            Assert.True(Guid.TryParse(DeviceIdHelper.GetDeviceId(true), out _));
            // Any file matches, since nothing else writes to this folder.
            var metric = WaitForMetric(metrics, m => true, 10);
            Assert.Equal("DeviceId", (string)metric["name"]);
            Assert.Equal("NewDeviceIdCreated", (string)metric["data"]["event_type"]);
        }

        [Theory]
        [InlineData("1.2.3,beta,default", "beta", "1.2.3")]
        [InlineData("beta,default", "beta", "beta")]
        [InlineData("beta,default", null, "default")]
        [InlineData("beta", null, null)]
        public void TrackIsChosenByVersionThenRegistryTrackThenDefault(string trackNames, string registryTrack, string chosen)
        {
            // The track is only written when a row gives one, and Dispose deletes it afterwards.
            if (registryTrack != null)
            {
                environment.SetRegistryValue(NorvaViaRegistryValueName.AutoUpgradeTrack, registryTrack);
            }

            var tracks = new JObject();
            foreach (var name in trackNames.Split(','))
            {
                // Each track's install executable is its own name, so Chosen tells which track
                // won. Its download URL names no file, so Track gives the checksum "0".
                tracks[name] = Track("2.0.0.0", 100, "file:///" + name, name);
            }

            // The returned URL isn't needed; the registry write inside Manifest is what the
            // service reads.
            Manifest(tracks);
            var probe = new Probe(environment);

            // The Probe override is only reached when a track qualifies, so Chosen stays null
            // otherwise.
            var result = probe.VerifyUpgradeAndStartDownload(probe.GetLatestUpgrade());

            Assert.Equal(chosen, probe.Chosen?.InstallExecutable);
            // None is expected when nothing qualifies, and Success is what the Probe override
            // returns.
            Assert.Equal(chosen == null ? UpgradeService.UpgradeResult.None : UpgradeService.UpgradeResult.Success, result);
        }

        [Fact]
        public void WithoutTheRegistryVersionTheServicesOwnVersionIsCompared()
        {
            // The key surely exists here, because the constructor wrote values into it.
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Milaren\NorvaVia", true))
            {
                key.DeleteValue("Version", false);
            }

            Manifest(new JObject { { "default", Track("999.0.0.0", 100, "file:///x", "x") } });
            var probe = new Probe(environment);

            Assert.Equal(UpgradeService.UpgradeResult.Success, probe.VerifyUpgradeAndStartDownload(probe.GetLatestUpgrade()));
        }

        /// <summary>
        /// Rows: id 50 passes a rollout of 50 but not 49, so equal counts as within. A null rollout
        /// admits no one. The ids "abc" and "0" are replaced by a new id, which a rollout of 100
        /// always admits.
        /// </summary>
        [Theory]
        [InlineData("50", 49, false)]
        [InlineData("50", 50, true)]
        [InlineData("50", null, false)]
        [InlineData("abc", 100, true)]
        [InlineData("0", 100, true)]
        public void UpgradesOnlyWhenTheLocalRolloutIdIsWithinTheTrackRollout(string localRolloutId, int? rollout, bool upgrades)
        {
            environment.SetRegistryValue(NorvaViaRegistryValueName.RolloutID, localRolloutId);
            Manifest(new JObject { { "default", Track("2.0.0.0", rollout, "file:///x", "x") } });
            var probe = new Probe(environment);

            probe.VerifyUpgradeAndStartDownload(probe.GetLatestUpgrade());

            Assert.Equal(upgrades, probe.Chosen != null);
            // An invalid local id is replaced by a new one from 1 to 100.
            Assert.True(environment.GetRegistryValue(NorvaViaRegistryValueName.RolloutID, out string stored));
            // This holds in every row: either 50 is kept or a replacement from 1 to 100 is stored.
            Assert.InRange(int.Parse(stored), 1, 100);
        }

        [Fact]
        public void FailedChecksAreRetriedFourTimesThenGivenUp()
        {
            // The URL points at a file that is never created, so every check fails.
            environment.SetRegistryValue(NorvaViaRegistryValueName.AutoUpgradesURL, new Uri(Path.Combine(Folder, "missing.json")).AbsoluteUri);
            var results = new List<UpgradeService.UpgradeResult>();
            var done = new ManualResetEvent(false);
            // With Fast, the first check comes after 200 ms and each retry after 50 ms.
            var probe = new Probe(environment) { Fast = true };
            probe.UpgradeCompleted += (s, e) =>
            {
                results.Add(e.Result);
                // Only the first result that isn't Retry releases the wait.
                if (e.Result != UpgradeService.UpgradeResult.Retry)
                {
                    done.Set();
                }
            };

            probe.Start();

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            // Four failures report Retry and the fifth reports RetryFailed, after which no further
            // result is added.
            Assert.Equal(new[] { "Retry", "Retry", "Retry", "Retry", "RetryFailed" }, results.Select(r => r.ToString()));
        }

        [Theory]
        [InlineData("../Outside.msi", false)]
        [InlineData("Inside.msi", true)]
        public void InstallerIsDownloadedOnlyWithinTheDownloadFolder(string installExecutable, bool downloaded)
        {
            // Both rows download the same Inside.msi.zip. Only the install executable, which names
            // the local file, differs.
            var zip = Zip("Inside.msi");
            var downloads = new FileOperations().GetDownloadFolderPath();
            // A leftover from an earlier run is removed first, so the absence check below means
            // something.
            File.Delete(Path.Combine(downloads, "..", "Outside.msi.zip"));
            var service = new UpgradeService(environment, typeof(NorvaVia.UpgradeService.Upgrade), new FileOperations());

            var result = service.DownloadUpgradeOrUseCachedOne(new NorvaVia.UpgradeService.Upgrade { InstallExecutable = installExecutable, DownloadUrl = zip, CheckSum = "0" });

            Assert.Equal(UpgradeService.UpgradeResult.Retry, result); // the checksum is wrong either way
            Assert.False(File.Exists(Path.Combine(downloads, "..", "Outside.msi.zip")));
            // The download keeps its name inside the download folder. The "../Outside.msi" row
            // leaves nothing in the folder above it.
            Assert.Equal(downloaded, File.Exists(Path.Combine(downloads, "Inside.msi.zip")));
        }

        [Fact]
        public void InstallerLogsAreRolledKeepingTen()
        {
            var logs = Path.Combine(Folder, "Logs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "MilarenToolsInstallerLog.log"), "0");
            // This makes ten logs: the base log holding "0" and numbered logs .1 to .9 holding
            // their own numbers.
            for (var i = 1; i < 10; i++)
            {
                File.WriteAllText(Path.Combine(logs, $"MilarenToolsInstallerLog.{i}.log"), i.ToString());
            }

            var name = new UpgradeService(environment, typeof(NorvaVia.UpgradeService.Upgrade), new FileOperations()).GetInstallerLogName(logs);

            Assert.Equal(Path.Combine(logs, "MilarenToolsInstallerLog.log"), name);
            // The base name is returned free for the new log, and its old content has moved to .1.
            Assert.False(File.Exists(name));
            for (var i = 1; i < 10; i++)
            {
                // Each numbered log now holds the content of the one below it: .1 has "0" and .9
                // has "8". The old .9 content "9" is gone, so ten logs remain, counting the new
                // one.
                Assert.Equal((i - 1).ToString(), File.ReadAllText(Path.Combine(logs, $"MilarenToolsInstallerLog.{i}.log")));
            }
        }

        [Fact]
        public void UpgradeStateIsSavedAndLoadedOnTheFirstRun()
        {
            var dataHome = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // On .NET under Linux, XDG_DATA_HOME sets the local application data folder. The empty
            // folder makes the first Load run with no saved state.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "LocalAppData"));
            var state = new UpgradeState();
            state.Load();
            state.Version = "2.0.0.0";
            state.Save();
            var loaded = new UpgradeState();
            loaded.Load();
            // The variable is set back before the assertion, so a failing assertion can't leave it
            // redirected.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);

            Assert.Equal("2.0.0.0", loaded.Version);
        }

        private static JObject Track(string version, int? rollout, string downloadUrl, string installExecutable)
        {
            // The fields carry the win_ prefix. The rollout may be JSON null. The checksum is the
            // SHA-1 of the local file when the URL names an existing file, and "0" otherwise.
            return new JObject
            {
                { "win_version", version },
                { "rollout", rollout },
                { "win_download_url", downloadUrl },
                { "win_checksum", File.Exists(new Uri(downloadUrl).LocalPath) ? FileChecksumCalculator.ComputeSHA1(new Uri(downloadUrl).LocalPath) : "0" },
                { "win_install_executable", installExecutable }
            };
        }

        /// <returns>The manifest's file URL, set as the registry's upgrade URL.</returns>
        private string Manifest(JObject tracks)
        {
            // A new file on every call gives each test its own manifest URL, which GarmeNix's
            // metric is matched on.
            var path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, new JObject { { "win", tracks } }.ToString());
            var url = new Uri(path).AbsoluteUri;
            environment.SetRegistryValue(NorvaViaRegistryValueName.AutoUpgradesURL, url);
            return url;
        }

        /// <returns>The file URL of a zip holding an msi of that name.</returns>
        private static string Zip(string msiName)
        {
            var path = Path.Combine(Folder, msiName + ".zip");
            using (var zip = new ZipFile())
            {
                // The entry is plain text, which fails any signature check.
                zip.AddEntry(msiName, "not a signed installer");
                zip.Save(path);
            }

            return new Uri(path).AbsoluteUri;
        }

        private static JObject WaitForMetric(string folder, Func<JObject, bool> match, int seconds)
        {
            // Tries seconds × 10 times, sleeping 100 ms after each miss. Each try parses every
            // JSON file again, and a missing folder counts as empty.
            for (var i = 0; i < seconds * 10; i++, Thread.Sleep(100))
            {
                var metric = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0])
                    .Select(f => JObject.Parse(File.ReadAllText(f))).FirstOrDefault(match);
                if (metric != null)
                {
                    return metric;
                }
            }

            // Throwing here fails the test with the folder name once the time runs out.
            throw new TimeoutException("No matching metric in " + folder);
        }

        /// <summary>
        /// The service as GarmeNix builds it, noting the track it would download instead of downloading,
        /// and with short timer delays when Fast.
        /// </summary>
        private class Probe : UpgradeService
        {
            public Probe(INorvaViaEnvironment environment) : base(environment, typeof(NorvaVia.UpgradeService.Upgrade), new FileOperations())
            {
            }

            public UpgradeBase Chosen { get; private set; }

            public bool Fast { get; set; }

            public override UpgradeResult DownloadUpgradeOrUseCachedOne(UpgradeBase latestUpgrade)
            {
                // Records the upgrade and reports Success without touching any file, so the timer
                // paths can be tested without downloading.
                Chosen = latestUpgrade;
                return UpgradeResult.Success;
            }

            /// <summary>
            /// Outside Fast, the base delays are used unchanged.
            /// </summary>
            public override TimeSpan GetInitialTimerDelay() => Fast ? TimeSpan.FromMilliseconds(200) : base.GetInitialTimerDelay();

            public override TimeSpan GetRetryTimerDelay() => Fast ? TimeSpan.FromMilliseconds(50) : base.GetRetryTimerDelay();
        }
    }
}
