namespace NorvaVia.UpgradeService
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using Milaren.Desktop.DeviceId;
    using NorvaVia.Abstractions;
    using Milaren.Metrics.Reporter;
    using Milaren.Metrics.Reporter.Metrics;
    using Solnoto;
    using Newtonsoft.Json;

    /// <summary>
    /// This is the actual service class which handles the automatic upgrade checks.
    /// </summary>
    public class UpgradeService
    {
        /// <summary>
        /// The maximum number of upgrade retry attempts.
        /// </summary>
        private const int MaxUpgradeAttempts = 4;

        /// <summary>
        /// Initial delay time for service start.
        /// </summary>
        private const int InitialDelayInSeconds = 5;
        private const int RetryDelayInSeconds = 60;

        /// <summary>
        /// How many logs are kept in the log folder
        /// </summary>
        private const int MaxLogCount = 10;

        /// <summary>
        /// MilarenToolsInstallerLog
        /// </summary>
        private const string LogFileName = "MilarenToolsInstallerLog";

        /// <summary>
        /// The milaren tools registry location.
        /// </summary>
        private const string MilarenToolsRegistryLocation = "Software\\Milaren\\Milaren Tools";

        /// <summary>
        /// Environment registry key
        /// </summary>
        private const string EnvironmentRegistryKey = "Environment";

        /// <summary>
        /// Default environment
        /// </summary>
        private const string DefaultEnvironment = "Prod";

        /// <summary>
        /// dev environment
        /// </summary>
        private const string DevEnvironment = "Dev";

        /// <summary>
        /// The auto upgrade URL_ Current
        /// </summary>
        private const string AutoUpgradeURL_Current = "https://cdn07.updates.example/EditAutoupdate4.json";

        /// <summary>
        /// The boxtools environment has path and other data
        /// </summary>
        private readonly INorvaViaEnvironment environment;

        /// <summary>
        /// The upgrade track for NorvaVia and Milaren Tools Edit
        /// </summary>
        private readonly Type upgradeType;

        /// <summary>
        /// The metrics sender
        /// </summary>
        private readonly IMetricsSender metricSender;

        /// <summary>
        /// Device Id Checker for the right user
        /// </summary>
        private readonly DeviceIdManager deviceIdManager;

        /// <summary>
        /// The file operations wrapper class
        /// </summary>
        private readonly FileOperations fileOperations;

        /// <summary>
        /// The retry attempts
        /// </summary>
        private int retryAttempts;

        /// <summary>
        /// The auto upgrade metric object
        /// </summary>
        private AutoUpgradeMetric upgradeMetric;

        /// <summary>
        /// The install type.
        /// </summary>
        private Metric.InstalationTypes installationType;

        /// <summary>
        /// Checks for updates timer
        /// </summary>
        private Timer checkForUpdatesTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeService" /> class.
        /// </summary>
        /// <param name="environment">boxtools environment path and constants</param>
        /// <param name="upgradeType">Upgrade track type to differentiate between NorvaVia and Milaren Tools Edit</param>
        /// <param name="fileOperations">File Wrapper class to Operations</param>
        public UpgradeService(INorvaViaEnvironment environment, Type upgradeType, FileOperations fileOperations)
        {
            this.installationType = environment.IsPerMachine() ? Metric.InstalationTypes.machine : Metric.InstalationTypes.user;
            this.environment = environment;
            this.upgradeType = upgradeType;
            this.upgradeMetric = new AutoUpgradeMetric(this.installationType);
            this.fileOperations = fileOperations;

            this.deviceIdManager = new DeviceIdManager(environment, environment.IsPerMachine());
            this.deviceIdManager.RunDeviceIdChecker();

            this.metricSender = new MetricsSender("Milaren Tools Win exe", "MilarenTools", DeviceIdHelper.GetDeviceId(isPerMachine: false), Assembly.GetExecutingAssembly().GetName().Version.ToString(), "GarmeNix", environment.GetMetricDataBasePath(), environment.GetEnvironment(), environment.GetMetricsEndpoint(), WellKnownSidType.AuthenticatedUserSid, null);
            this.deviceIdManager.StoreDeviceIdCheckerMetricsAndRemoveObject(this.metricSender);
        }

        /// <summary>
        /// Unit testing constructor
        /// </summary>
        /// <param name="environment">boxtools environment path and constants</param>
        /// <param name="upgradeType">Upgrade track type to differentiate between NorvaVia and Milaren Tools Edit</param>
        /// <param name="metricsSender">The metrics sender</param>
        /// <param name="deviceIdManager">The device id manager</param>
        /// <param name="fileOperations">File Wrapper class to Operations</param>
        public UpgradeService(INorvaViaEnvironment environment, Type upgradeType, IMetricsSender metricsSender, DeviceIdManager deviceIdManager, FileOperations fileOperations)
        {
            this.installationType = environment.IsPerMachine() ? Metric.InstalationTypes.machine : Metric.InstalationTypes.user;
            this.deviceIdManager = deviceIdManager;
            this.metricSender = metricsSender;
            this.environment = environment;
            this.upgradeType = upgradeType;
            this.upgradeMetric = new AutoUpgradeMetric(this.installationType);
            this.fileOperations = fileOperations;

            this.deviceIdManager.RunDeviceIdChecker();
            this.deviceIdManager.StoreDeviceIdCheckerMetricsAndRemoveObject(this.metricSender);
        }

        /// <summary>
        /// Triggered when an upgrade completes
        /// </summary>
        public event EventHandler<UpgradeEventArgs> UpgradeCompleted;

        /// <summary>
        /// Starts the service.
        /// </summary>
        public void Start()
        {
            Logging.Info("Starting Autoupdater");
            var initialDelay = this.GetInitialTimerDelay();
            var interval = this.GetTimerDefaultInterval();
            Logging.Info($"Starting update check timer - delay: {initialDelay}, interval: {interval}");
            this.checkForUpdatesTimer = new Timer(this.CheckForUpgradesTimerCallback, null, initialDelay, interval);
        }

        /// <summary>
        /// Gets the timer default interval.
        /// </summary>
        /// <returns>Default interval timespan.</returns>
        public virtual TimeSpan GetTimerDefaultInterval()
        {
            var random = new Random();
            return TimeSpan.FromHours(5) + TimeSpan.FromMinutes(random.Next(RetryDelayInSeconds));
        }

        /// <summary>
        /// Gets the initial timer delay.
        /// </summary>
        /// <returns>Initial delay timespan.</returns>
        public virtual TimeSpan GetInitialTimerDelay()
        {
            return TimeSpan.FromSeconds(InitialDelayInSeconds);
        }

        /// <summary>
        /// Gets the retry timer delay.
        /// </summary>
        /// <returns>Retry delay timespan.</returns>
        public virtual TimeSpan GetRetryTimerDelay()
        {
            return TimeSpan.FromSeconds(RetryDelayInSeconds);
        }

        /// <summary>
        /// Checks for upgrades timer callback.
        /// </summary>
        /// <param name="state">state</param>
        private void CheckForUpgradesTimerCallback(object state)
        {
            Logging.Debug("CheckForUpgradesTimerCallback");

            // Defer next execution. Sometimes update checking takes longer than default sleep period and some threads are started twice gradually, leading to more and more delays in execution.
            ScheduleNextUpdateCheck(ScheduleTimerType.Delay);

            ScheduleTimerType scheduleType = ScheduleTimerType.Reset;
            UpgradeResult upgradeResult = this.CheckForUpgrades();

            Logging.Info($"Check for updates returned {upgradeResult}");
            if (upgradeResult == UpgradeResult.Retry)
            {
                if (this.retryAttempts < MaxUpgradeAttempts)
                {
                    Logging.Info($"Attempting update retry - attempt: {this.retryAttempts}");
                    scheduleType = ScheduleTimerType.Retry;
                }
                else
                {
                    Logging.Error("Performed too many retries");
                    upgradeResult = UpgradeResult.RetryFailed;
                    scheduleType = ScheduleTimerType.Delay;
                    this.retryAttempts = 0;
                }
            }

            this.ScheduleNextUpdateCheck(scheduleType);

            if (upgradeResult != UpgradeResult.None)
            {
                this.HandleUpgradeResult();
            }

            UpgradeCompleted?.Invoke(this, new UpgradeEventArgs { Result = upgradeResult });
        }

        /// <summary>
        /// Schedules the next upgrade check.
        /// </summary>
        private void ScheduleNextUpdateCheck(ScheduleTimerType timerDelay)
        {
            Logging.Info($"Scheduling next upgrade check: {timerDelay}");
            var checkInterval = this.GetTimerDefaultInterval();
            var timerTimeSpan = checkInterval;
            switch (timerDelay)
            {
                case ScheduleTimerType.Retry:
                    timerTimeSpan = this.GetRetryTimerDelay();
                    this.retryAttempts++;
                    break;
                case ScheduleTimerType.Reset:
                    this.retryAttempts = 0;
                    break;
                case ScheduleTimerType.Delay:
                    timerTimeSpan = TimeSpan.FromDays(1);
                    break;
            }

            Logging.Log($"Next autoupgrade timer will fire after: {timerTimeSpan}", Logging.LogLevel.Debug);
            this.checkForUpdatesTimer.Change(timerTimeSpan, checkInterval);
        }

        /// <summary>
        /// Checks for new upgrades.
        /// </summary>
        /// <returns>A flag indicating if the upgrade check was successful</returns>
        private UpgradeResult CheckForUpgrades()
        {
            Logging.Info("Checking for upgrade");
            if (!this.ShouldUpgrade())
            {
                return UpgradeResult.None;
            }

            this.upgradeMetric = new AutoUpgradeMetric(this.installationType);

            Logging.Info("Checking for upgrades");
            try
            {
                var latestUpgradeTracks = this.GetLatestUpgrade();
                return this.VerifyUpgradeAndStartDownload(latestUpgradeTracks);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
                return UpgradeResult.Retry;
            }
        }

        /// <summary>
        /// Verifies the download and startes the installation.
        /// </summary>
        /// <param name="latestUpgradeTracks">Latest track info.</param>
        /// <returns>Result of upgrade.</returns>
        public virtual UpgradeResult VerifyUpgradeAndStartDownload(UpgradeTracks latestUpgradeTracks)
        {
            Logging.Debug("VerifyUpgradeAndStartDownload");

            if (latestUpgradeTracks != null && latestUpgradeTracks.Tracks != null)
            {
                UpgradeBase upgrade = null;
                Version latestUpgradeVersion = null;

                Version currentVersion = new Version(GetNorvaViaVersion());

                List<string> upgradeTrackNames = GetAutoUpgradeTracks(currentVersion);
                foreach (string trackName in upgradeTrackNames)
                {
                    upgrade = latestUpgradeTracks.GetCustomTrack(trackName);

                    if (upgrade != null)
                    {
                        Logging.Info("Track " + trackName + " for upgrade found");
                        break;
                    }
                    else
                    {
                        Logging.Debug("Track " + trackName + " not found");
                    }
                }

                if (upgrade == null)
                {
                    Logging.Error("No default track is defined, cancelling upgrade process");
                    return UpgradeResult.None;
                }

                int? rollout = upgrade.Rollout;
                if (!rollout.HasValue || rollout.Value <= 0)
                {
                    Logging.Info("Rollout is " + (rollout == null ? "null" : rollout.Value.ToString()) + ", using 0 instead");
                    rollout = 0;
                }

                int localRolloutID = this.GetLocalRolloutID();
                if (localRolloutID <= rollout.Value)
                {
                    latestUpgradeVersion = new Version(upgrade.Version);
                    if (latestUpgradeVersion > currentVersion)
                    {
                        this.upgradeMetric.Versions_Check = UpgradeStageStatus.success;
                        this.upgradeMetric.Previous_Canary = localRolloutID.ToString();
                        Logging.Info($"Newer version found {latestUpgradeVersion}");
                        return this.DownloadUpgradeOrUseCachedOne(upgrade);
                    }
                    else
                    {
                        Logging.Info("No upgrade available");
                    }
                }
                else
                {
                    Logging.Info("Not upgrading because RolloutID is not in range");
                }
            }

            return UpgradeResult.None;
        }

        /// <summary>
        /// Gets the local rollout identifier used for Canary rollout plan.
        /// </summary>
        /// <returns>The local RolloutID</returns>
        private int GetLocalRolloutID()
        {
            string rolloutID = this.GetRolloutIdFromRegistry();
            bool create = false;
            if (string.IsNullOrWhiteSpace(rolloutID))
            {
                Logging.Info("No RolloutID found on Registry. Creating");
                create = true;
            }
            else
            {
                int id;
                if (int.TryParse(rolloutID, out id))
                {
                    if (id <= 0 || id > 100)
                    {
                        Logging.Error($"Invalid RolloutID on Registry: {id}. Recreating");
                        create = true;
                    }
                    else
                    {
                        Logging.Info("RolloutID set to " + rolloutID);
                    }
                }
                else
                {
                    Logging.Error("RolloutID " + rolloutID + " is not numeric. Recreating");
                    create = true;
                }
            }

            if (create)
            {
                rolloutID = this.CreateAndSaveRolloutId().ToString();
            }

            return int.Parse(rolloutID);
        }

        /// <summary>
        /// Checks if it should upgrade or not
        /// </summary>
        /// <returns>true if the autoupgrades are enabled, False if autoupgrades are disabled.</returns>
        private bool ShouldUpgrade()
        {
            if (!this.AutoUpgradesEnabled())
            {
                Logging.Info("AutoUpgrades disabled");
                this.upgradeMetric.UpgradesDisabled = true;
                this.SendMetric(this.upgradeMetric);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the rollout id from registry.
        /// </summary>
        /// <returns>The RolloutID</returns>
        private string GetRolloutIdFromRegistry()
        {
            try
            {
                string value;
                return this.environment.GetRegistryValue(NorvaViaRegistryValueName.RolloutID, out value) ? value : null;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
                return null;
            }
        }

        /// <summary>
        /// Creates the RolloutID and save it into registry.
        /// </summary>
        /// <returns>The new RolloutID</returns>
        public virtual int CreateAndSaveRolloutId()
        {
            int id = 0;
            try
            {
                id = new Random().Next(1, 101);
                if (!this.environment.SetRegistryValue(NorvaViaRegistryValueName.RolloutID, id.ToString()))
                {
                    Logging.Error("Could not set RolloutID into registry");
                }
            }
            catch (Exception ex)
            {
                Logging.Error("Could not create RolloutID");
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
            }

            return id;
        }

        /// <summary>
        /// Gets the auto upgrade track
        /// </summary>
        /// <returns>The track</returns>
        private string GetAutoUpgradeTrack()
        {
            try
            {
                string value;
                return this.environment.GetRegistryValue(NorvaViaRegistryValueName.AutoUpgradeTrack, out value) && !string.IsNullOrWhiteSpace(value) ? value : null;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
                return null;
            }
        }

        /// <summary>
        /// Gets the auto upgrade tracks
        /// </summary>
        /// <param name="currentVersion">The track name based on current version.</param>
        /// <returns>The result list that should contain tracks names in order of increasing priority</returns>
        private List<string> GetAutoUpgradeTracks(Version currentVersion)
        {
            var tracks = new List<string>() { };

            string idForTrack = $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.Build}";
            Logging.Info("### current version track name: " + idForTrack);
            tracks.Add(idForTrack);

            string customTrack = this.GetAutoUpgradeTrack();
            if (!string.IsNullOrEmpty(customTrack))
            {
                Logging.Info("Registry track name: " + customTrack);
                tracks.Add(customTrack);
            }
            else
            {
                Logging.Info("No custom track name in registry");
            }

            tracks.Add(UpgradeTracks.FieldDefault);

            return tracks;
        }

        /// <summary>
        /// Checks if auto upgrades are enabled
        /// </summary>
        /// <returns>True if auto upgrades are enabled</returns>
        internal bool AutoUpgradesEnabled()
        {
            try
            {
                int dontUpgradeValue;
                return !this.environment.GetRegistryValue(NorvaViaRegistryValueName.AutoUpgradesDisabled, out dontUpgradeValue) || (dontUpgradeValue != 1);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
            }

            return true;
        }

        /// <summary>
        /// Returns if auto upgrade url is overriden
        /// </summary>
        /// <returns>The URL</returns>
        private string GetAutoUpgradeURL()
        {
            try
            {
                string autoupgradeURL;
                if (this.environment.GetRegistryValue(NorvaViaRegistryValueName.AutoUpgradesURL, out autoupgradeURL) && !string.IsNullOrEmpty(autoupgradeURL))
                {
                    return autoupgradeURL;
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
            }

            return AutoUpgradeURL_Current;
        }

        /// <summary>
        /// Returns current NorvaVia version
        /// </summary>
        /// <returns>The NorvaVia version</returns>
        private string GetNorvaViaVersion()
        {
            try
            {
                string regVersion;
                if (this.environment.GetRegistryValue(NorvaViaRegistryValueName.Version, out regVersion))
                {
                    return regVersion;
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
            }

            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Gets the latest upgrade.
        /// </summary>
        /// <returns>
        /// Track container
        /// </returns>
        public virtual UpgradeTracks GetLatestUpgrade()
        {
            UpgradeTracks latestUpgradeTracks = null;
            try
            {
                string autoUpgradeUrl = this.GetAutoUpgradeURL();
                Logging.Info("Url used to upgrade: {0}", autoUpgradeUrl);
                this.upgradeMetric.Canary_Url = autoUpgradeUrl;
                latestUpgradeTracks = JsonConvert.DeserializeObject<UpgradeTracks>(this.fileOperations.DownloadManifest(autoUpgradeUrl));

                foreach (KeyValuePair<string, object> track in latestUpgradeTracks.JsonTracks)
                {
                    latestUpgradeTracks.Tracks.Add(track.Key, (UpgradeBase)JsonConvert.DeserializeObject(track.Value.ToString(), this.upgradeType));
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
                this.upgradeMetric.Versions_Check = UpgradeStageStatus.failure;
                this.upgradeMetric.Details = ex.ToString();
                throw ex;
            }

            return latestUpgradeTracks;
        }

        /// <summary>
        /// Downloads the latest upgrade context.
        /// </summary>
        /// <param name="latestUpgrade">Track info of the upgrade.</param>
        /// <returns>Result of the download and installation.</returns>
        public virtual UpgradeResult DownloadUpgradeOrUseCachedOne(UpgradeBase latestUpgrade)
        {
            Logging.Debug("DownloadUpgradeOrUseCachedOne");

            try
            {
                string folderPath = this.fileOperations.GetDownloadFolderPath();

                if (!Directory.Exists(folderPath))
                {
                    Logging.Info("Creating downloader dir: '" + folderPath + "'");
                    Directory.CreateDirectory(folderPath);
                }

                if (this.environment.IsPerMachine())
                {
                    LockDownInstallerDirectoryPermissions(folderPath);
                }

                var filename = latestUpgrade.InstallExecutable + ".zip";
                var fullFileName = CombineWithinFolder(folderPath, filename);
                if (this.CheckCachedUpgrade(fullFileName, latestUpgrade.CheckSum))
                {
                    this.upgradeMetric.Download_Artifact = DownloadStageStatus.cache;
                }
                else
                {
                    folderPath = this.SetupDownloadFolder();
                    var temporaryFilename = CombineWithinFolder(folderPath, filename);
                    var url = new Uri(latestUpgrade.DownloadUrl);
                    this.fileOperations.DownloadFile(url, temporaryFilename);
                    Logging.Info("Download of upgrade " + latestUpgrade.DownloadUrl + " to " + temporaryFilename + " completed");
                    this.upgradeMetric.Download_Artifact = DownloadStageStatus.success;
                    fullFileName = temporaryFilename;
                }

                return this.VerifyDownloadedFile(fullFileName, latestUpgrade.CheckSum);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
                this.upgradeMetric.Download_Artifact = DownloadStageStatus.failure;
                this.upgradeMetric.Details = ex.ToString();
                return UpgradeResult.Retry;
            }
        }

        public virtual void RollLogs(string logsDirectoryPath)
        {
            Logging.Log("Rolling logs", Logging.LogLevel.Debug);
            try
            {
                var lastLog = GetLogPath(logsDirectoryPath, MaxLogCount - 1);
                if (this.fileOperations.FileExists(lastLog))
                {
                    Logging.Log("Deleting log - path: '" + lastLog, Logging.LogLevel.Debug);
                    this.fileOperations.FileDelete(lastLog);
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e, "Failed to delete oldest log");
            }

            for (var i = MaxLogCount - 2; i >= 0; --i)
            {
                var oldLog = GetLogPath(logsDirectoryPath, i);
                var newLog = GetLogPath(logsDirectoryPath, i + 1);
                try
                {
                    if (this.fileOperations.FileExists(oldLog))
                    {
                        Logging.Log("Rolling log - from: '" + oldLog + "', to: '" + newLog + "'", Logging.LogLevel.Debug);
                        this.fileOperations.FileMove(oldLog, newLog);
                    }
                }
                catch (Exception e)
                {
                    Logging.LogException(e, "Failed to roll log - from: '" + oldLog + "', to: '" + newLog + "'");
                }
            }
        }

        /// <summary>
        /// Checks if we already have the upgrade we need in the system
        /// </summary>
        /// <param name="fullFileName">The full file name of the upgrade package.</param>
        /// <param name="checksum">The SHA1 check sum</param>
        /// <returns>true if we have it in the system, false if we don't</returns>
        private bool CheckCachedUpgrade(string fullFileName, string checksum)
        {
            try
            {
                Logging.Log("Looking for previously downloaded " + fullFileName + ", checksum: " + checksum, Logging.LogLevel.Debug);
                if (this.fileOperations.FileExists(fullFileName) && this.fileOperations.ComputeSHA1(fullFileName).Equals(checksum))
                {
                    Logging.Log("Found cached installer with correct checksum", Logging.LogLevel.Debug);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Checking for previously downloaded upgrade failed");
            }

            Logging.Info("Cached installer was not found");
            return false;
        }

        /// <summary>
        /// Verifies that the downloaded upgrade is good to install
        /// </summary>
        /// <param name="fullFileName">The full file name of the downloaded upgrade package.</param>
        /// <param name="checksum">The SHA1 checksum</param>
        /// <returns>True if the upgrade is verified, false if the upgrade is not verified and should be retried</returns>
        private UpgradeResult VerifyDownloadedFile(string fullFileName, string checksum)
        {
            Logging.Debug("VerifyDownloadedFile");
            if (this.fileOperations.ComputeSHA1(fullFileName).Equals(checksum))
            {
                Logging.Info("Upgrade verified correctly and passed SHA1 verification");

                return this.ExtractFile(fullFileName);
            }
            else
            {
                Logging.Info("SHA1 verification failed");
                this.upgradeMetric.Details = "SHA1 verification failed";
                return UpgradeResult.Retry;
            }
        }

        private string SetupDownloadFolder()
        {
            // Clear out the directory
            string downloadFolder = this.fileOperations.GetDownloadFolderPath();
            if (this.fileOperations.DirectoryExists(downloadFolder))
            {
                try
                {
                    this.fileOperations.DirectoryDelete(downloadFolder, true);
                }
                catch (Exception)
                {
                    // This error is not critical.  Maybe directory is undeletable because it is in use, which happens when user tries to upgrade on many windows users, or user had left an open upgrade directory.
                    // Recover from this error by falling back to unique download directory name.

                    downloadFolder = downloadFolder + "_" + Guid.NewGuid().ToString();
                    Logging.Warning("Default download folder could not be deleted. Using a random folder " + downloadFolder);
                }
            }

            try
            {
                this.fileOperations.DirectoryCreate(downloadFolder);
            }
            catch (Exception)
            {
                // This error is not critical.  Maybe directory could not be created because of whatever problem.  Fall back to unique download directory name.
                downloadFolder = downloadFolder + "_" + Guid.NewGuid().ToString();
                Logging.Warning("Default download folder could not be created. Using a random folder " + downloadFolder);

                // If this fails than there is such an error and upgrade fails
                this.fileOperations.DirectoryCreate(downloadFolder);
            }

            if (this.environment.IsPerMachine())
            {
                LockDownInstallerDirectoryPermissions(downloadFolder);
            }

            return downloadFolder;
        }

        private static string CombineWithinFolder(string folderPath, string fileName)
        {
            var combined = Path.Combine(folderPath, fileName);
            var basePath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(combined).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Installer file name '" + fileName + "' resolves outside of the download folder");
            }

            return combined;
        }

        private static void LockDownInstallerDirectoryPermissions(string folderPath)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return; // Mono off Windows has no access control lists
            }

            var security = new DirectorySecurity();

            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.NoPropagateInherit,
                AccessControlType.Allow));

            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.NoPropagateInherit,
                AccessControlType.Allow));

            // disable inheritance of access rules
            security.SetAccessRuleProtection(true, false);

            // apply new security to directory
            var directoryInfo = new DirectoryInfo(folderPath);
            directoryInfo.SetAccessControl(security);
        }

        /// <summary>
        /// Extracts the contents of the zip file
        /// </summary>
        /// <param name="fullFileName">The name of the file to be extracted</param>
        /// <returns>True if the file is successfully extracted</returns>
        private UpgradeResult ExtractFile(string fullFileName)
        {
            Logging.Debug("Extracting " + fullFileName + " file");

            try
            {
                var destination = Path.GetDirectoryName(fullFileName);
                this.fileOperations.ExtractZipFile(fullFileName, destination);
                Logging.Info("Upgrade extracted");
                this.upgradeMetric.Unzip_Artifact = UpgradeStageStatus.success;
                fullFileName = fullFileName.Replace(".zip", string.Empty);

                if (this.fileOperations.CheckSignature(fullFileName))
                {
                    return this.RunInstaller(fullFileName);
                }
                else
                {
                    Logging.Error("Check signature failed. Not running the downloaded installer.");
                    this.upgradeMetric.Details = "Check signature failed.";
                }
            }
            catch (Exception e)
            {
                this.upgradeMetric.Details = e.ToString();
                this.upgradeMetric.Unzip_Artifact = UpgradeStageStatus.failure;
                Logging.LogException(e, Logging.GetModuleAndMethodName());
                return UpgradeResult.Retry;
            }

            return UpgradeResult.Failure;
        }

        private string GetFirstLogPath(string logsDirectoryPath)
        {
            return Path.ChangeExtension(Path.Combine(logsDirectoryPath, LogFileName), "log");
        }

        private string GetLogPath(string logsDirectoryPath, int index)
        {
            var firstLogPath = GetFirstLogPath(logsDirectoryPath);
            return index > 0 ? Path.ChangeExtension(firstLogPath, $"{index}.log") : firstLogPath;
        }

        public string GetInstallerLogName(string logsDirectoryPath)
        {
            var firstLogPath = GetFirstLogPath(logsDirectoryPath);
            if (this.fileOperations.FileExists(firstLogPath))
            {
                RollLogs(logsDirectoryPath);
            }

            return firstLogPath;
        }

        /// <summary>
        /// Runs the downloaded installer.
        /// </summary>
        /// <param name="fullFileName">The full file name of the installer.</param>
        /// <returns>Returns true if the installer was successfully able to run.</returns>
        private UpgradeResult RunInstaller(string fullFileName)
        {
            try
            {
                Logging.Info("Installing upgrade");

                var logsDirectoryPath = this.environment.GetInstallerLogsPath();
                if (!string.IsNullOrEmpty(logsDirectoryPath))
                {
                    try
                    {
                        if (!this.fileOperations.DirectoryExists(logsDirectoryPath))
                        {
                            this.fileOperations.DirectoryCreate(logsDirectoryPath);
                        }
                    }
                    catch (Exception e)
                    {
                        Logging.LogException(e, $"Failed to create or write installation log folder: {logsDirectoryPath}, storing log in NorvaVia installation folder", Logging.LogLevel.Warn);
                        logsDirectoryPath = string.Empty;
                    }
                }
                
                var installerLogName = this.GetInstallerLogName(logsDirectoryPath);
                var startInfo = new ProcessStartInfo();

                startInfo.FileName = "msiexec";
                startInfo.Arguments = "/i \"" + fullFileName + "\" /quiet /L*V \"" + installerLogName + "\"";

                var installProcess = new Process();
                installProcess.StartInfo = startInfo;
                this.fileOperations.StartProcess(installProcess);

                string currentCanary = this.GetRolloutIdFromRegistry();
                if (currentCanary == null)
                {
                    currentCanary = string.Empty; // avoid sending invalid data to metrics reporter
                }

                this.upgradeMetric.Current_Canary = currentCanary;
                this.upgradeMetric.Install_Upgrade = UpgradeStageStatus.success;
                this.upgradeMetric.Upgrade_Succeded = true;
                return UpgradeResult.Success;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
                this.upgradeMetric.Install_Upgrade = UpgradeStageStatus.failure;
                this.upgradeMetric.Details = ex.ToString();
            }

            return UpgradeResult.Retry;
        }

        /// <summary>
        /// Handles success or failure during upgrade.
        /// </summary>
        private void HandleUpgradeResult()
        {
            try
            {
                this.SendMetric(this.upgradeMetric);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
            }
        }

        private void SendMetric(Metric metric)
        {
            this.metricSender.RecordSingleMetricAsync(metric.Name, metric.Data());
            Logging.Info("Recorded AU metric.");
        }

        public enum UpgradeResult
        {
            /// <summary>
            /// No update needed
            /// </summary>
            None,

            /// <summary>
            /// Upgrade succeeded
            /// </summary>
            Success,

            /// <summary>
            /// Upgrade failed
            /// </summary>
            Failure,

            /// <summary>
            /// Upgrade failed but can be retried
            /// </summary>
            Retry,

            /// <summary>
            /// Upgrade failed and can NOT be retried
            /// </summary>
            RetryFailed
        }
        
        public enum ScheduleTimerType
        {
           /// <summary>
           /// Retry after fixed interval
           /// </summary>
           Retry,
           
           /// <summary>
           /// Retry at next default interval
           /// </summary>
           Reset,
           
           /// <summary>
           /// Retry after another default interval. e.g. when the host is offline and we need to wait for network to be available
           /// </summary>
           Delay
        }

        /// <summary>
        /// arguments used when one of the upgrade completes
        /// </summary>
        public class UpgradeEventArgs : EventArgs
        {
            /// <summary>
            /// The result of the upgrade
            /// </summary>
            public UpgradeResult Result { get; set; }
        }
    }
}
