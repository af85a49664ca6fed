using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Milaren.Metrics.Reporter.Metrics
{
    /// <summary>
    /// A metric: its name and its data, the properties marked with JsonProperty (enums by name, unset ones left out).
    /// </summary>
    public abstract class Metric
    {
        public enum InstalationTypes
        {
            PerMachine,
            PerUser,
            machine,
            user
        }

        public enum Results
        {
            Success,
            Failure,
            Error
        }

        private static readonly JsonSerializer Serializer = new JsonSerializer
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        protected Metric(string category = "plugins_metrics_engineering")
        {
            this.Category = category;
            this.EventGuid = Guid.NewGuid().ToString();
            this.Created = ((long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            this.OsVersion = Environment.OSVersion.Version.ToString();
        }

        /// <summary>
        /// The metric name: the class name without "Metric".
        /// </summary>
        [JsonIgnore]
        public string Name => GetType().Name.EndsWith("Metric") ? GetType().Name.Substring(0, GetType().Name.Length - "Metric".Length) : GetType().Name;

        [JsonProperty("category")]
        private string Category { get; }

        [JsonProperty("event_guid")]
        private string EventGuid { get; }

        [JsonProperty("created")]
        private string Created { get; }

        [JsonProperty("os_version")]
        private string OsVersion { get; }

        public Dictionary<string, string> Data()
        {
            return JObject.FromObject(this, Serializer).Properties().ToDictionary(
                p => p.Name,
                p => p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None));
        }

        /// <summary>
        /// Posts the metric to the metrics endpoint at once and waits for the answer.
        /// </summary>
        public void SendMetricToJsonGen204(string metricName)
        {
            MetricsSender.SendMetricToJsonGen204Async(metricName, this.Data(), null).GetAwaiter().GetResult();
        }
    }
}
