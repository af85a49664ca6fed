/*
 * Starts a local Python server for the file tests and gives them its address, its data folder and
 * a way to run its companion script. The constructor finds the repository root, picks a free
 * loopback port, launches stubs/server/server.py on that port and waits for /ping to answer.
 * GetSection hands the client base URLs built from that port. Dispose stops the process and
 * removes the data folder.
 */
using Xunit;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Milaren.Utilities.Configuration;

namespace Files.Tests
{
    /// <summary>
    /// The stand-in server (stubs/server) on a free port with its own data folder, and the "api/v2"
    /// settings that point the V2 client at it.
    /// </summary>
    /// <summary>One cloud stand-in for all the tests: the client's settings are read once per process.</summary>
    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudStandIn>
    {
    }

    public sealed class CloudStandIn : IDisposable, IConfigurationManagerWrapper
    {
        private readonly Process server;

        public CloudStandIn()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder one parent at a time until it finds a folder
            // holding stubs/server/server.py. That folder becomes Root and the working directory
            // of both scripts.
            while (!File.Exists(Path.Combine(Root, "stubs", "server", "server.py")))
            {
                Root = Path.GetDirectoryName(Root);
            }

            // Port 0 lets the OS choose a free port. The listener is stopped right away so the
            // server process can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            DataPath = Path.Combine(Path.GetTempPath(), "files-tests-" + Guid.NewGuid().ToString("N"));
            server = Process.Start(new ProcessStartInfo("python3", $"stubs/server/server.py --port {Port} --data {DataPath}") { WorkingDirectory = Root, UseShellExecute = false });
            // Polls up to 100 times, 100 ms apart. The constructor therefore waits about 10
            // seconds at most and returns even if the server never answered.
            for (var i = 0; i < 100 && !Answers(); i++)
            {
                Thread.Sleep(100);
            }
        }

        public string Root { get; }

        public int Port { get; }

        public string DataPath { get; }

        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>Runs the stand-in's set-up command (code, put, trash) and returns what it prints.</summary>
        public string Cloud(params string[] args)
        {
            // Each argument is wrapped in double quotes. Cloud("put", path, id) runs cloud.py with
            // the cloud folder under DataPath followed by "put" "path" "id".
            var info = new ProcessStartInfo("python3", "stubs/server/cloud.py " + Path.Combine(DataPath, "cloud") + " \"" + string.Join("\" \"", args) + "\"")
            {
                WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps the script from blocking on a full
                // output pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public Hashtable GetSection(string sectionId)
        {
            return new Hashtable
            {
                { "authenticationBaseUrl", BaseUrl },
                { "contentBaseUrl", BaseUrl + "/2.0" },
                { "uploadBaseUrl", BaseUrl + "/api/2.0" },
            };
        }

        private bool Answers()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Only an exact "pong" body counts. A WebException, as when the connection is
                    // refused during start-up, means not answering yet.
                    return client.DownloadString(BaseUrl + "/ping") == "pong";
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(DataPath, true);
        }
    }
}
