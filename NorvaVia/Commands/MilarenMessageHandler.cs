/*
 * The entry point for each raw message. It parses the JSON, works out which component sent it,
 * then dispatches to a command and executes it. Every failure is logged and recorded as an
 * exception metric against that component. Unknown commands and JSON parse errors return an
 * ErrorResponse, while any other failure returns an empty string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Milaren.Metrics.Reporter.Metrics;
using Milaren.Metrics.Reporter.Events;
using Milaren.Utilities.Serialization;
using Milaren.Utilities;
using Milaren.Metrics.Reporter;

namespace Solnoto.Commands
{
    class MilarenMessageHandler : IMilarenMessageHandler
    {
        IMilarenCommandFactory milarenCommandFactory;
        IMetricsSender metricsSender;

        public MilarenMessageHandler(IMilarenCommandFactory commandFactory, IMetricsSenderBuilder metricsSenderBuilder)
        {
            milarenCommandFactory = commandFactory;
            metricsSender = metricsSenderBuilder.Build();
        }
        public string Handle(string message)
        {
            string result = string.Empty;
            // The default matters when parsing fails before the component is known: the exception
            // metric is then attributed to NorvaVia.
            MilarenComponent.Components component = MilarenComponent.Components.NorvaVia;

            try
            {
                JObject request = FastJsonConverter.Deserialize(message);
                component = MilarenComponent.GetComponentFromRequest(request);
                result = milarenCommandFactory.GetFor(request).Execute(request);
            }
            catch (UnknownCommandException ex)
            {
                Logging.LogException(ex);
                result = JsonConvert.SerializeObject(new SmartCard.ErrorResponse {errorMessage = "UnknownCommand"});
                RecordExceptionMetric(ex, component);
            }
            catch (JsonReaderException ex)
            {
                Logging.LogException(ex);
                result = JsonConvert.SerializeObject(new SmartCard.ErrorResponse { errorMessage = "ParsingError" });
                RecordExceptionMetric(ex, component);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                RecordExceptionMetric(ex, component);
            }

            return result;
        }

        private void RecordExceptionMetric(Exception ex, MilarenComponent.Components component)
        {
            ExceptionMetric exceptionMetric = new ExceptionMetric(component, ex);
            // The metric is sent asynchronously and not awaited, so Handle returns without waiting
            // for it.
            metricsSender.RecordSingleMetricAsync(exceptionMetric.Name, exceptionMetric.Data());
        }
    }
}
