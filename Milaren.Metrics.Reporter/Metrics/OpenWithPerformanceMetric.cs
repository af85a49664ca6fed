/*
 * Collects the durations of the steps of opening a file for editing, together with the component,
 * the installation type and whether a shared link was used; those three are fixed at construction.
 * The caller fills the timing and result fields before the metric is sent.
 */
using Milaren.Utilities;
using Newtonsoft.Json;
using System.Diagnostics;

namespace Milaren.Metrics.Reporter.Metrics
{
    /// <summary>
    /// How long each step of opening a file for editing took.
    /// </summary>
    public class OpenWithPerformanceMetric : Metric
    {
        public OpenWithPerformanceMetric(MilarenComponent.Components component, InstalationTypes installationType, bool sharedLink)
        {
            this.Component = component;
            this.InstallationType = installationType;
            this.SharedLink = sharedLink;
        }

        [JsonProperty("component")]
        private MilarenComponent.Components Component { get; }

        [JsonProperty("installation_type")]
        private InstalationTypes InstallationType { get; }

        /// <summary>
        /// Sent as "true" or "false", since Data writes every non-string value as its JSON text.
        /// </summary>
        [JsonProperty("shared_link")]
        private bool SharedLink { get; }

        /// <summary>
        /// Times the steps; each step restarts it.
        /// </summary>
        [JsonIgnore]
        public Stopwatch Watch { get; } = new Stopwatch();

        /// <summary>
        /// Like every value-type field here, this is never null and so always sent: left unset,
        /// Result reads Success and each duration "0".
        /// </summary>
        [JsonProperty("result")]
        public Results Result { get; set; }

        [JsonProperty("result_details")]
        public string ResultDetails { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("enterprise_id")]
        public string EnterpriseId { get; set; }

        /// <summary>
        /// A double, unlike the other durations: 12.5 is sent as "12.5", while the long fields
        /// carry whole numbers.
        /// </summary>
        [JsonProperty("elapsed_ms_to_receive_request")]
        public double ElapsedMillisecondsToReciveRequest { get; set; }

        [JsonProperty("elapsed_ms_to_start_download_file")]
        public long ElapsedMillisecondsToStartDownloadFile { get; set; }

        [JsonProperty("elapsed_ms_to_download_file")]
        public long ElapsedMillisecondsToDownloadFile { get; set; }

        [JsonProperty("elapsed_ms_to_start_default_app")]
        public long ElapsedMillisecondsToStartDefaultApp { get; set; }

        [JsonProperty("total_time")]
        public string TotalTime { get; set; }
    }
}
