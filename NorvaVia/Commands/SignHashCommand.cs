/*
 * A smart-card command that signs a supplied hash with a chosen identity through the adapter and
 * returns the signature as JSON.
 */
using Milaren.Metrics.Reporter;
using Solnoto.Commands;
using Solnoto.SmartCard;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solnoto.Commands
{
    class SignHashCommand : SmartCardCommand
    {
        public SignHashCommand(IMetricsSenderBuilder metricsSenderBuilder) : base(metricsSenderBuilder)
        {
            EventType = MetricsConfig.EventTypes.SmartCardIdentitySignature;
        }

        protected override string ExecuteImplementation(JObject rawJsonCommandRequest)
        {
            return JsonConvert.SerializeObject(new SignHashResponse
            {
                signatureValue = SmartCardAdapter.SignHash(
                    rawJsonCommandRequest["identityID"].ToString(),
                    rawJsonCommandRequest["hash"].ToString(),
                    rawJsonCommandRequest["hashAlgorithm"].ToString()
                )
            });
        }

        /// <summary>
        /// Runs before ExecuteImplementation. Fields are checked in order, so only the first
        /// missing one is named in the logged exception. The reply carries the generic
        /// InvalidParameter message. A field present with a JSON null value is not C# null, so it
        /// passes here and reaches the adapter as an empty string.
        /// </summary>
        protected override void Validate(JObject rawJsonCommandRequest)
        {
            if (rawJsonCommandRequest["identityID"] == null)
            {
                throw new InvalidParameterException("identityID missing");
            }

            if (rawJsonCommandRequest["hash"] == null)
            {
                throw new InvalidParameterException("hash missing");
            }

            if (rawJsonCommandRequest["hashAlgorithm"] == null)
            {
                throw new InvalidParameterException("hashAlgorithm missing");
            }
        }
    }
}
