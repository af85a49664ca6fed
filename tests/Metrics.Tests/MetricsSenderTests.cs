/*
 * Checks MetricsSender against an in-process HTTP endpoint. A recorded metric is first written as
 * a JSON file into the sender's folder, sent once the sender starts, and its file removed only
 * when the endpoint accepts it. The constructor's listener thread parses each posted body into
 * received and answers with whatever status holds at that moment. The last two tests cover the
 * JSON an OpenWithMetric yields and the endpoint setting read from the current user's registry.
 */
using Microsoft.Win32;
using Milaren.Metrics.Reporter;
using Milaren.Metrics.Reporter.Metrics;
using Milaren.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using Xunit;

namespace Metrics.Tests
{
    public class MetricsSenderTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "metrics-tests-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener listener = new HttpListener();
        private readonly BlockingCollection<JObject> received = new BlockingCollection<JObject>();
        private readonly string endpoint;
        /// <summary>
        /// Defaults to 204. A test that needs another value sets it before the sender starts
        /// posting.
        /// </summary>
        private int status = 204;

        public MetricsSenderTests()
        {
            // A local metrics endpoint that answers every post with the status the test sets.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            endpoint = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/index.php";
            port.Stop();
            // HttpListener takes the URL without index.php, ending in a slash, so it hears posts
            // to the endpoint path.
            listener.Prefixes.Add(endpoint.Replace("index.php", ""));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            received.Add(JObject.Parse(reader.ReadToEnd()));
                        context.Response.StatusCode = status;
                        context.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private MetricsSender NewSender() => new MetricsSender("Milaren Tools Win exe", "MilarenTools", "device-1", "1.2.3", "GarmeNix",
            folder, "Prod", endpoint, WellKnownSidType.AuthenticatedUserSid);

        private string[] Stored() => Directory.GetFiles(folder, "*.json");

        [Fact]
        public void RecordedMetricIsStoredThenSentAndRemoved()
        {
            var sender = NewSender();
            sender.RecordSingleMetric("DotNetVersion", new Dictionary<string, string> { { "detail", "528040" } });
            // Recording alone writes one file before any sending.
            Assert.Single(Stored());

            sender.Start();
            Assert.True(received.TryTake(out var posted, 10000));
            // Removal can lag the post, so the folder is polled up to 100 times, 50 ms apart.
            for (int i = 0; i < 100 && Stored().Length > 0; i++) Thread.Sleep(50);
            sender.Stop();

            Assert.Empty(Stored());
            Assert.Equal("DotNetVersion", (string)posted["name"]);
            Assert.Equal("528040", (string)posted["data"]["detail"]);
            // installation_id carries the device id given to the sender's constructor.
            Assert.Equal("device-1", (string)posted["data"]["installation_id"]);
        }

        [Fact]
        public void RefusedMetricStaysStored()
        {
            status = 500;
            var sender = NewSender();
            sender.RecordSingleMetric("DotNetVersion", new Dictionary<string, string>());

            sender.Start();
            Assert.True(received.TryTake(out _, 10000));
            sender.Stop();

            // With the endpoint answering 500, the metric was posted but its file is kept.
            Assert.Single(Stored());
        }

        [Fact]
        public void OpenWithMetricJsonCarriesTheFieldsSet()
        {
            var metric = new OpenWithMetric(Metric.InstalationTypes.PerUser)
            {
                AllowedDomains = "example.test",
                BrowserType = "firefox",
                FileId = "42",
                Origin = "https://app.example.test",
                UserId = "7",
                EventTypes = OpenWithMetric.OpenWithEvent.ConsentGranted | OpenWithMetric.OpenWithEvent.AllowedDomainsCookie
            };
            NewSender().RecordSingleMetric(metric.Name, metric.Data());

            var stored = JObject.Parse(File.ReadAllText(Stored().Single()));
            var data = stored["data"];
            Assert.Equal("OpenWith", (string)stored["name"]);
            Assert.Equal("example.test", (string)data["allowed_domains"]);
            Assert.Equal("firefox", (string)data["browser_type"]);
            Assert.Equal("42", (string)data["file_id"]);
            Assert.Equal("https://app.example.test", (string)data["origin"]);
            Assert.Equal("7", (string)data["user_id"]);
            // The two combined flags print as their names joined by ", ", the standard .NET format
            // for a flags enum.
            Assert.Equal("ConsentGranted, AllowedDomainsCookie", (string)data["event_type"]);
            Assert.Equal("PerUser", (string)data["installation_type"]);
            // enterprise_id was never set and is expected to be absent.
            Assert.Null(data["enterprise_id"]);
        }

        [Fact]
        public void EndpointSettingPointsTheDefaultEndpointElsewhere()
        {
            // The endpoint value under the current user's key is replaced for the test. In finally
            // it is restored, or deleted if there was none before.
            using (var key = Registry.CurrentUser.CreateSubKey(Constants.MilarenToolsRegistryLocation))
            {
                var previous = key.GetValue(Constants.MetricsEndpointRegistryKey);
                key.SetValue(Constants.MetricsEndpointRegistryKey, endpoint);
                try
                {
                    // The static send takes no endpoint argument, so its post reaching the local
                    // listener shows the registry value was used.
                    Assert.True(MetricsSender.SendMetricToJsonGen204Async("Crash Metric", new Dictionary<string, string> { { "detail", "x" } }, null).Result);
                    Assert.Equal("Crash Metric", (string)received.Take()["name"]);
                }
                finally
                {
                    if (previous == null) key.DeleteValue(Constants.MetricsEndpointRegistryKey);
                    else key.SetValue(Constants.MetricsEndpointRegistryKey, previous);
                }
            }
        }
    }
}
