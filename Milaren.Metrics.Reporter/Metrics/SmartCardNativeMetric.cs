/*
 * Wraps one event from the native smart-card library. The event type and user are fixed at
 * construction, and Result and ResultDetails are plain strings the caller sets, omitted while
 * null.
 */
using Newtonsoft.Json;

namespace Milaren.Metrics.Reporter.Metrics
{
    /// <summary>
    /// A metric that the native smart-card library reported.
    /// </summary>
    public class SmartCardNativeMetric : Metric
    {
        public SmartCardNativeMetric(MetricsConfig.EventTypes eventType, string userId)
        {
            this.EventType = eventType;
            this.UserId = userId;
        }

        /// <summary>
        /// Sent by name, e.g. "SmartCardIdentitiesList".
        /// </summary>
        [JsonProperty("event_type")]
        private MetricsConfig.EventTypes EventType { get; }

        [JsonProperty("user_id")]
        private string UserId { get; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("result_details")]
        public string ResultDetails { get; set; }
    }
}
