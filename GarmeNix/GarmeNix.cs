/*
 * Hosts the upgrade worker as a Windows service and reports how that start-up went. OnStart builds
 * the per-machine environment and the upgrade worker, runs the worker's Start on a new thread,
 * raises ServiceStarted, and then sends a start-time metric with elapsed time, memory and CPU
 * figures. If start-up throws, BeforeTerminateLogic logs the stack trace and sends a crash metric
 * tagged with the installation id read from the registry, and the exception is rethrown. The
 * environment field is shared by both paths for the metrics endpoint, and OnStop only raises
 * StopEvent.
 */
using NorvaVia.Abstractions;
using NorvaVia.Environment.PerMachine;
using Milaren.Metrics.Reporter;
using Milaren.Utilities.Util;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
namespace NorvaVia.UpgradeService.PerMachine
{
    public class GarmeNix : ServiceBase
    {
        public const string MilarenToolsRegistryLocation = "Software\\Milaren\\Milaren Tools";
        public const string InstallationIdRegistryKey = "InstallationId";

        /// <summary>
        /// Created in the constructor but not used by any of the methods here.
        /// </summary>
        HttpClient httpClient;
        NorvaViaEnvironmentPerMachine environment;
        private IContainer components;

        public GarmeNix()
        {
            httpClient = new HttpClient();
            InitializeComponent();
            // https://github.com/Azure/azure-sdk-for-net/issues/4656
            // Ensure we use TLS 1.2
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                | System.Net.SecurityProtocolType.Tls11
                | System.Net.SecurityProtocolType.Tls12;
        }
        public event EventHandler StopEvent;
        public event EventHandler ServiceStarted;
        /// <summary>
        /// A failure in the start-time metric is logged and swallowed, but any earlier failure goes
        /// to BeforeTerminateLogic and is rethrown so the service fails to start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                environment = new NorvaViaEnvironmentPerMachine();
                Solnoto.Logging.Folder = environment.GetFolderPath(NorvaViaFolder.TemporaryUpgradePath);
                UpgradeService upgradeService = new UpgradeService(environment, new Upgrade().GetType(), new FileOperations());
                // A new Thread is a foreground thread by default, so OnStart returns while the
                // worker keeps running and keeps the process alive.
                Thread thread = new Thread(new ThreadStart(upgradeService.Start));
                thread.Start();
                // Handlers are called with a null sender.
                if (ServiceStarted != null)
                {
                    ServiceStarted(null, EventArgs.Empty);
                }
                try
                {
                    // Runs after the thread is launched and the event is raised, so the measured
                    // time covers setup and thread launch, not the worker's own run.
                    RecordServiceStartTime(watch, upgradeService);
                }
                catch (Exception e)
                {
                    Solnoto.Logging.LogException(e);
                }
            }
            catch (Exception e)
            {
                BeforeTerminateLogic(e);
                throw;
            }
        }
        private void RecordServiceStartTime(Stopwatch watch, UpgradeService upgradeService)
        {
            // The metric reports virtual memory size in bytes and total processor time in
            // milliseconds for the whole process, taken at this moment.
            watch.Stop();
            // SendStartTimeMetric always returns true, so this metric is sent on every successful
            // start.
            if (SendStartTimeMetric())
            {
                Solnoto.Logging.Log("Sending Upgrade Service Start Time metric to ingestion metric endpoint.");
                Dictionary<string, string> data = GetServiceStartMetricData(watch.ElapsedMilliseconds.ToString(), string.Format("Elapsed time to start service: {0}", watch.Elapsed), true, string.Empty, Process.GetCurrentProcess().VirtualMemorySize64.ToString(), Process.GetCurrentProcess().TotalProcessorTime.TotalMilliseconds.ToString());
                data.Add("environment", environment.GetEnvironment());
                data.Add("installation_id", Milaren.Desktop.DeviceId.DeviceIdHelper.GetInstallationId(true));
                MetricsSender.SendMetricToJsonGen204Async("UpgradeServiceStartTime", data, environment.GetMetricsEndpoint());
            }
        }
        protected override void OnStop()
        {
            if (StopEvent != null)
            {
                StopEvent(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Builds the shared metric fields, and the caller then adds environment and
        /// installation_id. event_time and created hold the same whole-second Unix time, and the
        /// int cast drops the fraction, so 90.7 seconds past the epoch becomes 90.
        /// </summary>
        private Dictionary<string, string> GetServiceStartMetricData(string execution_time, string details, bool started, string userId, string memory_usage, string cpu_usage)
        {

            int unixTimestamp = ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds);

            return new Dictionary<string, string>
            {
                {"category", "plugins_metrics_engineering"},
                {"component", "Milaren Tools Upgrade Service"},
                {"application_version", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion},
                {"execution_time", execution_time},
                {"os_version", System.Environment.OSVersion.Version.ToString()},
                {"detail", details},
                {"event_time", unixTimestamp.ToString()},
                {"user_id", userId},
                {"component_started", started.ToString()},
                {"memory_usage", memory_usage},
                {"cpu_usage", cpu_usage},
                {"event_type", "Upgrade Service Start"},
                {"event_guid", Guid.NewGuid().ToString() },
                {"created", unixTimestamp.ToString() },
            };
        }
        private bool SendStartTimeMetric()
        {
            return true;
        }
        /// <summary>
        /// Everything is inside its own try, so a failure while building or sending the crash
        /// metric is only logged and never hides the original exception, which OnStart rethrows.
        /// </summary>
        private void BeforeTerminateLogic(Exception ex)
        {
            try
            {
                Solnoto.Logging.Log("Application is about to terminate unexpectedly.", Solnoto.Logging.LogLevel.Error);
                // JsonConvert.ToString turns the stack trace into a quoted, escaped JSON string
                // literal, so its line breaks become escape sequences.
                Solnoto.Logging.Log(JsonConvert.ToString(ex.StackTrace), Solnoto.Logging.LogLevel.Error);
                int unixTimestamp = ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds);

                Dictionary<string, string> crashData = new Dictionary<string, string>
                {
                    {"application_version", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion},
                    {"os_version", System.Environment.OSVersion.Version.ToString()},
                    {"environment", "Prod"},
                    {"category", "plugins_crashes"},
                    {"event_type", "Unknown"},
                    {"application_source", GetInstallationId()},
                    {"event_guid", Guid.NewGuid().ToString()},
                    {"component", "Upgrade Service Windows"},
                    {"created", unixTimestamp.ToString() },
                    {"crash_time", unixTimestamp.ToString() },
                    {"detail", JsonConvert.ToString(ex.Message + " - " + ex.StackTrace)},
                };

                Solnoto.Logging.Log("Sending crash metric to ingestion metric endpoint.", Solnoto.Logging.LogLevel.Error);
                MetricsSender.SendMetricToJsonGen204Async("Crash Metric", crashData, environment.GetMetricsEndpoint());
            }
            catch (Exception e)
            {
                Solnoto.Logging.Log("Error while processing crash metric. Error: " + e.Message + ". Stack Trace: " + e.StackTrace, Solnoto.Logging.LogLevel.Error);
            }
        }
        /// <summary>
        /// Reads the value from the 32-bit registry view of HKEY_CURRENT_USER. For a service this
        /// is the hive of the account it runs as. If the read fails, it logs a warning and returns
        /// an empty string, so the crash metric is still sent.
        /// </summary>
        private string GetInstallationId()
        {
            string installationIdData;
            if (new RegistryUtilities().GetValue(Tuple.Create(RegistryHive.CurrentUser, RegistryView.Registry32, MilarenToolsRegistryLocation, InstallationIdRegistryKey), out installationIdData))
            {
                return installationIdData;
            };
            Solnoto.Logging.Warning("Could not get installation id");
            return string.Empty;
        }
        /// <summary>
        /// Disposes the designer container only on an explicit Dispose call, then always lets
        /// ServiceBase release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Service1";
        }
    }
}
