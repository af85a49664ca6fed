/*
 * Turns device-ID checker events into metrics and passes them to an injected metrics sender. Each
 * Record override picks an event type and a result value. The shared RecordMetric helper tags the
 * metric per-machine or per-user from the flag set at construction. It then sends the metric and
 * logs an Info line. The caller's source file path, captured by the compiler, is sent as the
 * result details.
 */
using Milaren.Desktop.DeviceId;
using Milaren.Metrics.Reporter.Metrics;
using System.Runtime.CompilerServices;

namespace Milaren.Utilities.Util
{
    public class DeviceIdCheckerMetricsImpl : DeviceIdCheckerMetrics
    {
        private readonly Milaren.Metrics.Reporter.IMetricsSender metricsSender;
        /// <summary>
        /// Fixed at construction, this flag chooses both the installation type tag on every metric
        /// and the scope used to read the installation ID.
        /// </summary>
        private readonly bool isPerMachine;

        public DeviceIdCheckerMetricsImpl(Milaren.Metrics.Reporter.IMetricsSender sender, bool isPerMachine)
        {
            this.metricsSender = sender;
            this.isPerMachine = isPerMachine;
        }

        public override void RecordDeviceIdChanged(string oldDeviceId, [CallerFilePath] string filePath = null)
        {
            this.RecordMetric(Milaren.Metrics.Reporter.MetricsConfig.EventTypes.DeviceIdChanged, oldDeviceId, filePath);
        }

        public override void RecordDeviceIdGeneratorError(string errorInfo, [CallerFilePath] string filePath = null)
        {
            this.RecordMetric(Milaren.Metrics.Reporter.MetricsConfig.EventTypes.DeviceIdGeneratorError, errorInfo, filePath);
        }

        public override void RecordNewDeviceIdCreated([CallerFilePath] string filePath = null)
        {
            // The result is the installation ID read for this instance's scope, not a value
            // supplied by the caller.
            var deviceId = Milaren.Desktop.DeviceId.DeviceIdHelper.GetInstallationId(this.isPerMachine);
            this.RecordMetric(Milaren.Metrics.Reporter.MetricsConfig.EventTypes.NewDeviceIdCreated, deviceId, filePath);
        }

        public override void RecordCheckSkippedNewerVersionFound([CallerFilePath] string filePath = null)
        {
            // This event carries no payload, so its result is an empty string.
            this.RecordMetric(Milaren.Metrics.Reporter.MetricsConfig.EventTypes.CheckSkippedNewerVersionFound, "", filePath);
        }

        private void RecordMetric(Milaren.Metrics.Reporter.MetricsConfig.EventTypes type, string result = "", string result_details = "")
        {
            DeviceIdMetric metric;
            if (this.isPerMachine)
            {
                metric = new DeviceIdMetric(Metric.InstalationTypes.PerMachine, type);
            }
            else
            {
                metric = new DeviceIdMetric(Metric.InstalationTypes.PerUser, type);
            }
            metric.Result = result;
            metric.ResultDetails = result_details;
            // The asynchronous send is not awaited, so the Info log below is written without
            // waiting for the send to finish.
            this.metricsSender.RecordSingleMetricAsync(metric.Name, metric.Data());
            Solnoto.Logging.Info($"Recorded {type.ToString()} metric.");
        }
    }
}
