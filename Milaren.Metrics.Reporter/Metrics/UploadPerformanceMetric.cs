/*
 * Reports one upload of an edited file. The component, installation type and shared-link flag are
 * fixed at construction, and the caller sets the result, identifiers and timings before it is
 * serialized.
 */
using Milaren.Utilities;
using Newtonsoft.Json;

namespace Milaren.Metrics.Reporter.Metrics
{
    /// <summary>
    /// The result and duration of uploading an edited file.
    /// </summary>
    public class UploadPerformanceMetric : Metric
    {
        public UploadPerformanceMetric(MilarenComponent.Components component, InstalationTypes installationType, bool sharedLink)
        {
            this.Component = component;
            this.InstallationType = installationType;
            this.SharedLink = sharedLink;
        }

        [JsonProperty("component")]
        private MilarenComponent.Components Component { get; }

        [JsonProperty("installation_type")]
        private InstalationTypes InstallationType { get; }

        [JsonProperty("shared_link")]
        private bool SharedLink { get; }

        /// <summary>
        /// Always sent; left unset it reads Success.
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
        /// A string the caller formats, unlike ElapsedTimeToCopyFile, which is a number and, never
        /// being null, is sent as "0" when unset.
        /// </summary>
        [JsonProperty("total_time")]
        public string TotalTime { get; set; }

        [JsonProperty("elapsed_time_to_copy_file")]
        public long ElapsedTimeToCopyFile { get; set; }
    }
}
