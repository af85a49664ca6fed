/*
 * Reports the installed .NET Framework release as a metric. CheckDotNetVersion asks the injected
 * checker for a release number, logs it with a readable name, then builds a field dictionary from
 * the injected environment and sends it under the DotNetVersion event name. Both dependencies are
 * set once in the constructor and only read afterwards, and each send gets its own GUID and
 * timestamp.
 */
using System;
using System.Collections.Generic;
using NorvaVia.Abstractions;
using Milaren.Metrics.Reporter;
using Milaren.Utilities.Util;

namespace Solnoto.Util
{
    public class DotNetVersionMetrics
    {
        /// <summary>
        /// Passed to the sender as the metric name and also stored as the event_type field, so the
        /// two always match.
        /// </summary>
        private const string MetricName = "DotNetVersion";
        private readonly IDotNetVersionChecker checker;
        private readonly INorvaViaEnvironment environment;

        public DotNetVersionMetrics(INorvaViaEnvironment environment, IDotNetVersionChecker checker)
        {
            this.environment = environment;
            this.checker = checker;
        }

        public void CheckDotNetVersion()
        {
            // Nothing is logged or sent unless this is positive; zero or negative results end the
            // call without output.
            var detail = checker.GetDotNetVersion();
            if (detail > 0)
            {
                // Release 528040, for example, logs ".NET Framework 4.8 (528040)" followed by
                // Environment.Version, the version of the runtime actually executing.
                Logging.Log(string.Format(".NET Version: {0} - {1}", DotNetVersionAsString(detail), Environment.Version), Logging.LogLevel.Info);
                // The detail field carries the raw release number as text, so 528040 becomes
                // "528040".
                var data = GetDotNetVersionMetricData(detail == 0 ? "unknown" : $"{detail}");
                MetricsSender.SendMetricToJsonGen204Async(MetricName, data, null);
            }
        }

        /// <summary>
        /// Maps a release number to a readable name through fixed matches, where several numbers
        /// can share one name; any unlisted value, such as 500000, returns "unknown (500000)".
        /// </summary>
        private static string DotNetVersionAsString(int release)
        {
            switch (release)
            {
                case 378389:
                    return $".NET Framework 4.5 ({release})";
                case 378675:
                case 378758:
                    return $".NET Framework 4.5.1 ({release})";
                case 379893:
                    return $".NET Framework 4.5.2 ({release})";
                case 393295:
                case 393297:
                    return $".NET Framework 4.6 ({release})";
                case 394254:
                case 394271:
                    return $".NET Framework 4.6.1 ({release})";
                case 394802:
                case 394806:
                    return $".NET Framework 4.6.2 ({release})";
                case 460798:
                case 460805:
                    return $".NET Framework 4.7 ({release})";
                case 461308:
                case 461310:
                    return $".NET Framework 4.7.1 ({release})";
                case 461808:
                case 461814:
                    return $".NET Framework 4.7.2 ({release})";
                case 528040:
                case 528049:
                case 528372:
                case 528449:
                    return $".NET Framework 4.8 ({release})";
                default:
                    return $"unknown ({release})";
            }
        }

        /// <summary>
        /// Builds a new dictionary on each call: environment and device id come from the injected
        /// environment, application_version from the executing assembly's file version, and the
        /// passed string goes into detail.
        /// </summary>
        private Dictionary<string, string> GetDotNetVersionMetricData(string version)
        {
            // Whole seconds since the Unix epoch in UTC, with the fraction dropped by the int
            // cast; the same value fills both event_time and created.
            var eventTime = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            return
                new Dictionary<string, string>
                {
                    {"category", "plugins_metrics_engineering"},
                    {"component", "NorvaViaWindows"},
                    {"environment", environment.GetEnvironment()},
                    {
                        "application_version",
                        System.Diagnostics.FileVersionInfo.GetVersionInfo(
                            System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion
                    },
                    {"execution_time", string.Empty},
                    {"os_version", Environment.OSVersion.Version.ToString()},
                    {"detail", version},
                    {"event_time", eventTime.ToString()},
                    {"installation_id", environment.GetDeviceId()},
                    {"user_id", string.Empty},
                    {"component_started", true.ToString()},
                    {"memory_usage", string.Empty},
                    {"cpu_usage", string.Empty},
                    {"event_type", MetricName},
                    {"event_guid", Guid.NewGuid().ToString()},
                    {"created", eventTime.ToString()}
                };
        }
    }
}
