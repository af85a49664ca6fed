/*
 * Describes one upgrade check for serialization by Json.NET. The installation type is fixed at
 * construction, and each stage status is a nullable enum set by the caller as that stage finishes.
 * DownloadStageStatus adds cache for an artifact taken from a cache rather than downloaded.
 */
using Newtonsoft.Json;

namespace Milaren.Metrics.Reporter.Metrics
{
    public enum UpgradeStageStatus
    {
        success,
        failure
    }

    public enum DownloadStageStatus
    {
        cache,
        success,
        failure
    }

    /// <summary>
    /// One upgrade check: the status of each stage it reached (stages not reached are left out) and its outcome.
    /// </summary>
    public class AutoUpgradeMetric : Metric
    {
        public AutoUpgradeMetric(InstalationTypes installationType)
        {
            this.InstallationType = installationType;
        }

        [JsonProperty("installation_type")]
        private InstalationTypes InstallationType { get; }

        /// <summary>
        /// Null until the caller records this stage's status.
        /// </summary>
        [JsonProperty("versions_check")]
        public UpgradeStageStatus? Versions_Check { get; set; }

        [JsonProperty("download_artifact")]
        public DownloadStageStatus? Download_Artifact { get; set; }

        [JsonProperty("unzip_artifact")]
        public UpgradeStageStatus? Unzip_Artifact { get; set; }

        [JsonProperty("install_upgrade")]
        public UpgradeStageStatus? Install_Upgrade { get; set; }

        [JsonProperty("canary_url")]
        public string Canary_Url { get; set; }

        [JsonProperty("previous_canary")]
        public string Previous_Canary { get; set; }

        [JsonProperty("current_canary")]
        public string Current_Canary { get; set; }

        /// <summary>
        /// Both booleans default to false when the caller does not set them.
        /// </summary>
        [JsonProperty("upgrades_disabled")]
        public bool UpgradesDisabled { get; set; }

        [JsonProperty("upgrade_succeded")]
        public bool Upgrade_Succeded { get; set; }

        [JsonProperty("details")]
        public string Details { get; set; }
    }
}
