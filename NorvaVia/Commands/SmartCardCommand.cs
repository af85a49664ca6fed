/*
 * The shared frame for smart-card commands. Execute starts a stopwatch, calls the subclass's
 * Validate and then ExecuteImplementation, and turns each kind of exception into a result message.
 * A failure is wrapped in ErrorResponse JSON. A SmartCardCommandMetric tagged with the subclass's
 * EventType is recorded whether the command succeeds or fails. Subclasses only supply validation,
 * the work itself and the event type.
 */
using System;
using System.Diagnostics;
using Solnoto.Commands;
using Solnoto.SmartCard;
using Milaren.Metrics.Reporter;
using Milaren.Metrics.Reporter.Events;
using Milaren.Metrics.Reporter.Metrics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solnoto.Commands
{
    abstract class SmartCardCommand : IMilarenCommand
    {
        private ISmartCardAdapter smartCardAdapter;
        protected abstract string ExecuteImplementation(JObject rawJsonCommandRequest);
        protected abstract void Validate(JObject rawJsonCommandRequest);
        private IMetricsSender metricsSender;
        private Stopwatch stopwatch;
        
        public SmartCardCommand(IMetricsSenderBuilder metricsSenderBuilder)
        {
            metricsSender = metricsSenderBuilder.Build();
        }

        /// <summary>
        /// Created on first read. That first read also routes native logging and metrics to
        /// RecordMetric. An adapter assigned through the setter before any read skips that setup.
        /// </summary>
        public ISmartCardAdapter SmartCardAdapter
        {
            get
            {
                if (smartCardAdapter == null)
                {
                    SmartCardCore.EnableNativeLoggingAndMetrics(RecordMetric);
                    smartCardAdapter = new SmartCardAdapter();
                }
                return smartCardAdapter;
            }
            set { smartCardAdapter = value; }
        }

        /// <summary>
        /// Each subclass sets this in its constructor. If it is left unset, the metric carries the
        /// enum's default value.
        /// </summary>
        protected MetricsConfig.EventTypes EventType { get; set; }

        public string Execute(JObject rawJsonCommandRequest)
        {
            string result;
            bool success = false;
            try
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();
                Validate(rawJsonCommandRequest);
                result = ExecuteImplementation(rawJsonCommandRequest);
                success = true;
            }
            catch (NativeResultException e)
            {
                Logging.LogException(e, "Handling the command ended with error");
                result = e.ResultMessage;
            }
            catch (JsonException e)
            {
                Logging.LogException(e, "Could not parse command");
                result = NativeResultMethods.Message(NativeResult.ParsingError);
            }
            catch (InvalidParameterException e)
            {
                Logging.LogException(e, "Invalid parameter");
                result = NativeResultMethods.Message(NativeResult.InvalidParameter);
            }
            catch (Exception e)
            {
                Logging.LogException(e, "Could not execute command");
                result = NativeResultMethods.Message(NativeResult.UnknownError);
            }

            stopwatch.Stop();

            SmartCardCommandMetric metric = new SmartCardCommandMetric(EventType);

            metric.Success = success;
            // The time covers both validation and execution, in whole milliseconds, stored as a
            // string.
            metric.TotalTime = stopwatch.ElapsedMilliseconds.ToString();

            // On failure the raw message goes into ResultDetails before it is wrapped. On success
            // the implementation's JSON is returned untouched.
            if (!success)
            {
                metric.ResultDetails = result;
                result = Error(result);
            }

            RecordMetric(metric);

            return result;
        }

        private string Error(string message)
        {
            return JsonConvert.SerializeObject(new ErrorResponse
            {
                errorMessage = message
            });
        }

        private void RecordMetric(Metric metric)
        {
            metricsSender.RecordSingleMetricAsync(metric.Name, metric.Data());
        }
    }
}
