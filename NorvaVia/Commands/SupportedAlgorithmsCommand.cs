/*
 * A smart-card command that returns the algorithms the adapter supports as JSON. It relies on the
 * base class for timing, error mapping and metrics.
 */
using Solnoto.SmartCard;
using Milaren.Metrics.Reporter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solnoto.Commands
{
    class SupportedAlgorithmsCommand : SmartCardCommand
    {
        public SupportedAlgorithmsCommand(IMetricsSenderBuilder metricsSenderBuilder) : base(metricsSenderBuilder)
        {
            EventType = MetricsConfig.EventTypes.SmartCardSupportedAlgorithms;
        }

        protected override string ExecuteImplementation(JObject rawJsonCommandRequest)
        {
            return JsonConvert.SerializeObject(new SupportedAlgorithmsResponse
            {
                algorithms = SmartCardAdapter.SupportedAlgorithms()
            });
        }

        /// <summary>
        /// The command needs no parameters, so every request passes validation.
        /// </summary>
        protected override void Validate(JObject rawJsonCommandRequest)
        {
        }
    }
}
