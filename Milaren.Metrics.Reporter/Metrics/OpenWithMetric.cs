/*
 * Describes one request to open a file for editing. The installation type comes from the
 * constructor, and the caller sets every other field before Data or SendMetricToJsonGen204
 * serializes it; string fields left null are not sent.
 */
using Newtonsoft.Json;
using System;

namespace Milaren.Metrics.Reporter.Metrics
{
    /// <summary>
    /// A request to open a file for editing: where it came from and what the user was asked.
    /// </summary>
    public class OpenWithMetric : Metric
    {
        /// <summary>
        /// Members combine with |, and the serializer writes a combination by name, e.g. OpenWith |
        /// ConsentGranted becomes "OpenWith, ConsentGranted".
        /// </summary>
        [Flags]
        public enum OpenWithEvent
        {
            OpenWith = 1,
            ConsentGranted = 2,
            NotAllowedDomainsCookie = 4,
            AllowedDomainsCookie = 8
        }

        public OpenWithMetric(InstalationTypes installationType)
        {
            this.InstallationType = installationType;
        }

        [JsonProperty("installation_type")]
        private InstalationTypes InstallationType { get; }

        [JsonProperty("event_type")]
        public OpenWithEvent EventTypes { get; set; }

        [JsonProperty("allowed_domains")]
        public string AllowedDomains { get; set; }

        [JsonProperty("browser_type")]
        public string BrowserType { get; set; }

        [JsonProperty("file_id")]
        public string FileId { get; set; }

        [JsonProperty("origin")]
        public string Origin { get; set; }

        [JsonProperty("details")]
        public string Details { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("enterprise_id")]
        public string EnterpriseId { get; set; }
    }
}
