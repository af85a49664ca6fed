using Milaren.Metrics.Reporter.Metrics;
using Newtonsoft.Json;

namespace Milaren.Metrics.Reporter.Events
{
    /// <summary>
    /// A smart-card command: whether it succeeded, how long it took and why it failed.
    /// </summary>
    public class SmartCardCommandMetric : Metric
    {
        public SmartCardCommandMetric(MetricsConfig.EventTypes eventType)
        {
            this.EventType = eventType;
        }

        [JsonProperty("event_type")]
        private MetricsConfig.EventTypes EventType { get; }

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("total_time")]
        public string TotalTime { get; set; }

        [JsonProperty("result_details")]
        public string ResultDetails { get; set; }
    }
}
