/*
 * Builds a metrics sender from install details and passes named metrics to it. Most sender
 * arguments depend on whether the install is per-machine: the label, the metrics folder under
 * shared or per-user application data, the SID type, and the registry hive read for the
 * installation id and environment. Start builds and starts a fresh sender that replaces the one
 * made in the constructor, and RecordSingleMetric and Stop act on whichever sender is current.
 */
using Milaren.Metrics.Reporter;
using Milaren.Utilities.Util;
using Solnoto;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace PostureCheck
{
    internal class MetricsService
    {
        private MetricsSender metricSender;
        private readonly RegistryUtilities registryUtilities = new RegistryUtilities();

        public MetricsService()
        {
            // The constructor fills metricSender with the same arguments Start uses, so
            // RecordSingleMetric and Stop still have a sender if Start fails before it assigns a
            // new one.
            metricSender = new MetricsSender(
                ExecutionContext.IsPerMachine ? "Milaren Tools Win msi" : "Milaren Tools Win exe",
                "MilarenTools",
                GetInstallationId(),
                Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                "Device Trust",
                Path.Combine(System.Environment.GetFolderPath(ExecutionContext.ExecutionFolderPath), "Milaren\\Milaren Tools\\Metrics"),
                GetEnvironment(),
                ExecutionContext.IsPerMachine ? WellKnownSidType.BuiltinUsersSid : WellKnownSidType.AuthenticatedUserSid);
        }

        public void Start()
        {
            try
            {
                // If this constructor throws, the earlier sender stays in place; if
                // metricSender.Start throws instead, the new unstarted sender has already replaced
                // it.
                metricSender = new MetricsSender(
                    ExecutionContext.IsPerMachine ? "Milaren Tools Win msi" : "Milaren Tools Win exe",
                    "MilarenTools",
                    GetInstallationId(),
                    Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    "Device Trust",
                    Path.Combine(
                        System.Environment.GetFolderPath(ExecutionContext.ExecutionFolderPath), "Milaren\\Milaren Tools\\Metrics"),
                    GetEnvironment(),
                    ExecutionContext.IsPerMachine ? WellKnownSidType.BuiltinUsersSid : WellKnownSidType.AuthenticatedUserSid);
                metricSender.Start();
            }
            catch (Exception e)
            {
                // Start failures are logged at Info level and swallowed, so the caller goes on
                // without an exception.
                Logging.LogException(e, Logging.GetModuleAndMethodName(), Logging.LogLevel.Info);
            }
        }

        public void RecordSingleMetric(string metricName, Dictionary<string, string> metricData)
        {
            // There is no try/catch here, so exceptions from the sender reach the caller, unlike
            // in Start and Stop.
            metricSender.RecordSingleMetric(metricName, metricData);
        }

        public void Stop()
        {
            try
            {
                metricSender.Stop();

            }
            catch (Exception ex)
            {
                Logging.Error("Error stopping metrics service");
                Logging.LogException(ex, Logging.GetModuleAndMethodName(), Logging.LogLevel.Error);
            }
        }

        private string GetInstallationId()
        {
            // Both registry reads use the 32-bit view and read HKLM for per-machine installs and
            // HKCU otherwise.
            if (registryUtilities.GetValue(Tuple.Create(
                    ExecutionContext.IsPerMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser,
                    RegistryView.Registry32,
                    "Software\\Milaren\\Milaren Tools",
                    "InstallationId"
                ), out string installId))
            {
                return installId;
            }
            Logging.Warning("Could not get installation id");
            // A missing id is passed to the sender as an empty string, so building the sender does
            // not fail on it.
            return String.Empty;
        }

        internal string GetEnvironment()
        {
            if (registryUtilities.GetValue(Tuple.Create(
                    ExecutionContext.IsPerMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser,
                    RegistryView.Registry32,
                    "Software\\Milaren\\Milaren Tools",
                    "Environment"
                ), out string environment))
            {
                Logging.Info("There was an Environment set up: " + environment);
                return environment;
            }

            // When the registry has no Environment value, the environment defaults to "Prod".
            return "Prod";
        }
    }
}
