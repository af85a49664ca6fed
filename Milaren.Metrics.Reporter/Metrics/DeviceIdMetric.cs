/*
 * The installation type and event type are fixed at construction. Result and details are set
 * afterwards by the caller and stay null if unset.
 */
using Newtonsoft.Json;

namespace Milaren.Metrics.Reporter.Metrics
{
    /// <summary>
    /// What the device id check found or did.
    /// </summary>
    public class DeviceIdMetric : Metric
    {
        public DeviceIdMetric(InstalationTypes installationType, MetricsConfig.EventTypes eventType)
        {
            this.InstallationType = installationType;
            this.EventType = eventType;
        }

        [JsonProperty("installation_type")]
        private InstalationTypes InstallationType { get; }

        [JsonProperty("event_type")]
        private MetricsConfig.EventTypes EventType { get; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("result_details")]
        public string ResultDetails { get; set; }
    }
}
