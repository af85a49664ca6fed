/*
 * Creates and starts a MetricsSender when the service starts. Device id, environment name and
 * endpoint come from the injected environment, and the version comes from the executing assembly.
 * Files are kept in a Metrics folder under the machine-wide application data directory. Any
 * exception while creating or starting the sender is logged and swallowed, so startup carries on
 * without metrics. Stop stops the sender and logs any failure at error level.
 */
using NorvaVia.Abstractions;
using Milaren.Metrics.Reporter;
using Solnoto;
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace NorvaVia.Services.PerMachine
{
    public class MetricsService : IService
    {
        private readonly INorvaViaEnvironment environment;
        /// <summary>
        /// Assigned only in Start, and Stop calls it.
        /// </summary>
        private MetricsSender metricSender;

        public MetricsService(INorvaViaEnvironment environment)
        {
            this.environment = environment;
        }

        public void Start()
        {
            try
            {
                metricSender = new MetricsSender(
                "Milaren Tools Win msi",
                "MilarenTools",
                environment.GetDeviceId(),
                Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                "GarmeNix",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Milaren\\Milaren Tools\\Metrics"),
                environment.GetEnvironment(),
                environment.GetMetricsEndpoint(),
                WellKnownSidType.BuiltinUsersSid);
                metricSender.Start();
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName());
            }
        }
        public void Stop()
        {
            try
            {
                metricSender.Stop();
            }
            catch (Exception e)
            {
                // Logs a short message first, then the full exception on the next line.
                Logging.Error("Error stopping metrics service", true);
                Logging.LogException(e, Logging.GetModuleAndMethodName(), Logging.LogLevel.Error);
            }
        }
    }
}
