using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solnoto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Milaren.Metrics.Reporter
{
    /// <summary>
    /// Stores each recorded metric as a JSON file in the metrics folder, so that it survives a restart.
    /// Once started, it posts the stored metrics to the metrics endpoint and deletes those the endpoint accepted;
    /// the others stay stored for the next round.
    /// </summary>
    public class MetricsSender : IMetricsSender
    {
        private const string MetricFileExtension = ".json";
        private static readonly TimeSpan SendInterval = TimeSpan.FromMinutes(1);
        private static readonly HttpClient DefaultHttpClient = new HttpClient();

        private readonly Dictionary<string, string> senderData;
        private readonly string metricsFolder;
        private readonly string endpoint;
        private readonly WellKnownSidType sidType;
        private readonly HttpClient httpClient;
        private readonly AutoResetEvent wakeUp = new AutoResetEvent(false);
        private Thread sendThread;
        private volatile bool stopping;

        public MetricsSender(string application, string product, string deviceId, string version, string component,
            string metricsFolder, string environment, WellKnownSidType sidType)
            : this(application, product, deviceId, version, component, metricsFolder, environment, null, sidType)
        {
        }

        public MetricsSender(string application, string product, string deviceId, string version, string component,
            string metricsFolder, string environment, string endpoint, WellKnownSidType sidType, IWebProxy proxy = null)
        {
            // Added to each recorded metric whose data does not carry them already.
            this.senderData = new Dictionary<string, string>
            {
                { "application", application },
                { "product", product },
                { "installation_id", deviceId },
                { "application_version", version },
                { "component", component },
                { "environment", environment }
            };
            this.metricsFolder = metricsFolder;
            this.endpoint = endpoint ?? MetricsConfig.GetMetricsEndpoint();
            this.sidType = sidType;
            this.httpClient = proxy == null ? DefaultHttpClient : new HttpClient(new HttpClientHandler { Proxy = proxy });
        }

        /// <summary>
        /// Starts sending the stored metrics: at once, after each recorded metric and every minute, until Stop.
        /// </summary>
        public void Start()
        {
            if (this.sendThread != null)
            {
                return;
            }

            this.stopping = false;
            this.sendThread = new Thread(this.SendLoop) { IsBackground = true, Name = "MetricsSender" };
            this.sendThread.Start();
        }

        /// <summary>
        /// Stops sending; the metrics not sent yet stay stored.
        /// </summary>
        public void Stop()
        {
            if (this.sendThread == null)
            {
                return;
            }

            this.stopping = true;
            this.wakeUp.Set();
            this.sendThread.Join();
            this.sendThread = null;
        }

        /// <summary>
        /// Stores the metric as a JSON file in the metrics folder.
        /// </summary>
        public void RecordSingleMetric(string metricName, Dictionary<string, string> metricData)
        {
            var data = new Dictionary<string, string>(metricData);
            foreach (var item in this.senderData)
            {
                if (!data.ContainsKey(item.Key))
                {
                    data.Add(item.Key, item.Value);
                }
            }

            this.CreateMetricsFolder();
            var name = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}";
            var temporaryPath = Path.Combine(this.metricsFolder, name + ".tmp");
            // Written under another name first, so that a sender never reads a half-written metric.
            File.WriteAllText(temporaryPath, ToJson(metricName, data));
            File.Move(temporaryPath, Path.Combine(this.metricsFolder, name + MetricFileExtension));
            this.wakeUp.Set();
        }

        public Task RecordSingleMetricAsync(string metricName, Dictionary<string, string> metricData)
        {
            return Task.Run(() =>
            {
                try
                {
                    this.RecordSingleMetric(metricName, metricData);
                }
                catch (Exception e)
                {
                    Logging.LogException(e, $"Could not record metric {metricName}");
                }
            });
        }

        /// <summary>
        /// Posts one metric to the endpoint (the default endpoint when null) at once, without storing it.
        /// Returns true when the endpoint accepted it.
        /// </summary>
        public static async Task<bool> SendMetricToJsonGen204Async(string metricName, Dictionary<string, string> metricData, string endpoint)
        {
            try
            {
                return await Post(DefaultHttpClient, endpoint ?? MetricsConfig.GetMetricsEndpoint(), ToJson(metricName, metricData)).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logging.LogException(e, $"Could not send metric {metricName}");
                return false;
            }
        }

        private static string ToJson(string metricName, Dictionary<string, string> metricData)
        {
            return new JObject { { "name", metricName }, { "data", JObject.FromObject(metricData) } }.ToString(Formatting.None);
        }

        private static async Task<bool> Post(HttpClient client, string endpoint, string json)
        {
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (var response = await client.PostAsync(endpoint, content).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    Logging.Warning($"Metrics endpoint answered {(int)response.StatusCode} {response.ReasonPhrase}");
                }

                return response.IsSuccessStatusCode;
            }
        }

        private void SendLoop()
        {
            while (!this.stopping)
            {
                this.SendStoredMetrics();
                this.wakeUp.WaitOne(SendInterval);
            }
        }

        private void SendStoredMetrics()
        {
            string[] files;
            try
            {
                files = Directory.Exists(this.metricsFolder) ? Directory.GetFiles(this.metricsFolder, "*" + MetricFileExtension) : new string[0];
            }
            catch (Exception e)
            {
                Logging.LogException(e, "Could not list the stored metrics");
                return;
            }

            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
            {
                if (this.stopping)
                {
                    return;
                }

                try
                {
                    // Another sender on the same folder may have sent and deleted it meanwhile.
                    if (!File.Exists(file))
                    {
                        continue;
                    }

                    // A metric the endpoint refuses stays stored for the next round.
                    if (Post(this.httpClient, this.endpoint, File.ReadAllText(file, Encoding.UTF8)).GetAwaiter().GetResult())
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception e)
                {
                    // The endpoint cannot be reached: keep this and the rest for the next round.
                    Logging.LogException(e, $"Could not send the stored metric {Path.GetFileName(file)}", Logging.LogLevel.Warning);
                    return;
                }
            }
        }

        private void CreateMetricsFolder()
        {
            if (Directory.Exists(this.metricsFolder))
            {
                return;
            }

            var directory = Directory.CreateDirectory(this.metricsFolder);
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }

            // The group the SID names (users of the machine, or the signed-in users) may store and send metrics here.
            var security = directory.GetAccessControl();
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(this.sidType, null), FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            directory.SetAccessControl(security);
        }
    }
}
