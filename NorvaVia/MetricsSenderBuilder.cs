/*
 * Builds one metrics sender from environment values and the executing assembly's version on the
 * first Build call, then returns that cached instance on every later call.
 */
using System.Reflection;
using System.Security.Principal;
using NorvaVia.Abstractions;
using Milaren.Metrics.Reporter;

namespace Solnoto
{
    public class MetricsSenderBuilder : IMetricsSenderBuilder
    {
        public MetricsSenderBuilder(INorvaViaEnvironment environment)
        {
            this.environment = environment;
        }

        private readonly INorvaViaEnvironment environment;
        private IMetricsSender metricsSender = null;

        public IMetricsSender Build()
        {
            if (this.metricsSender == null)
            {
                // The first argument picks one of two labels depending on IsPerMachine. The
                // container registers this builder as a singleton, so all callers share the cached
                // sender.
                this.metricsSender = new MetricsSender(
                    this.environment.IsPerMachine() ? "Milaren Tools Win msi" : "Milaren Tools Win exe",
                    "MilarenTools",
                    this.environment.GetDeviceId(),
                    Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    "GarmeNix",
                    environment.GetMetricDataBasePath(),
                    environment.GetEnvironment(),
                    environment.GetMetricsEndpoint(),
                    WellKnownSidType.AuthenticatedUserSid,
                    null) ;
            }

            return this.metricsSender;
        }
    }
}
