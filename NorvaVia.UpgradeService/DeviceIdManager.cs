namespace NorvaVia.UpgradeService
{
    using Milaren.Desktop.DeviceId;
    using NorvaVia.Abstractions;
    using Milaren.Metrics.Reporter;
    using Milaren.Utilities.Util;

    /// <summary>
    /// Handles the device id generation and saving in Edit Agent
    /// </summary>
    public class DeviceIdManager
    {
        /// <summary>
        /// The device id checker
        /// </summary>
        private DeviceIdChecker deviceIdChecker;

        /// <summary>
        /// The boxtools environment has path and other data
        /// </summary>
        private INorvaViaEnvironment environment;

        /// <summary>
        /// Is install per machine or per user
        /// </summary>
        private bool isPerMachine;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIdManager"/> class.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <param name="isPerMachine">if set to <c>true</c> [is per machine].</param>
        public DeviceIdManager(INorvaViaEnvironment environment, bool isPerMachine)
        {
            this.environment = environment;
            this.isPerMachine = isPerMachine;
        }

        /// <summary>
        /// Runs the device id checker.
        /// </summary>
        public virtual void RunDeviceIdChecker()
        {
            this.deviceIdChecker = new DeviceIdChecker(new DeviceIdCheckerLoggerImpl(), isPerMachine);
            this.deviceIdChecker.CheckDeviceId();
        }

        /// <summary>
        /// Stores the device id checker metrics and remove object.
        /// </summary>
        /// <param name="metricsSender">The metrics sender.</param>
        public virtual void StoreDeviceIdCheckerMetricsAndRemoveObject(IMetricsSender metricsSender)
        {
            if (this.deviceIdChecker == null)
            {
                return;
            }

            this.deviceIdChecker.RecordDelayedMetrics(new DeviceIdCheckerMetricsImpl(metricsSender, this.isPerMachine));

            this.deviceIdChecker = null;
        }
    }
}
