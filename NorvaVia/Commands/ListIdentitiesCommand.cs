/*
 * A smart-card command that returns the card's identities as JSON. The base class handles timing,
 * error mapping and the metric.
 */
using Solnoto.SmartCard;
using Milaren.Metrics.Reporter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solnoto.Commands
{
    class ListIdentitiesCommand : SmartCardCommand
    {

        public ListIdentitiesCommand(IMetricsSenderBuilder metricsSenderBuilder) : base(metricsSenderBuilder)
        {
            EventType = MetricsConfig.EventTypes.SmartCardIdentitiesList;
        }

        protected override string ExecuteImplementation(JObject rawJsonCommandRequest)
        {
            return JsonConvert.SerializeObject(new ListIdentitiesResponse
            {
                identities = SmartCardAdapter.ListIdentities()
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
