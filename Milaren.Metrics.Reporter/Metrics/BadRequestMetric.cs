/*
 * A bad request metric for serialization by Json.NET. Environment, component, installation type
 * and detail are fixed at construction in private properties. The user and enterprise ids are set
 * afterwards and stay null when the caller does not set them.
 */
using Milaren.Utilities;
using Newtonsoft.Json;

namespace Milaren.Metrics.Reporter.Metrics
{
    /// <summary>
    /// A request that could not be handled, with what was wrong with it.
    /// </summary>
    public class BadRequestMetric : Metric
    {
        public BadRequestMetric(string environment, MilarenComponent.Components component, InstalationTypes installationType, string detail)
        {
            this.Environment = environment;
            this.Component = component;
            this.InstallationType = installationType;
            this.Detail = detail;
        }

        [JsonProperty("environment")]
        private string Environment { get; }

        [JsonProperty("component")]
        private MilarenComponent.Components Component { get; }

        [JsonProperty("installation_type")]
        private InstalationTypes InstallationType { get; }

        [JsonProperty("detail")]
        private string Detail { get; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("enterprise_id")]
        public string EnterpriseId { get; set; }
    }
}
