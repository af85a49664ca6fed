/*
 * Runs the per-machine local web server as a Windows service. OnStart logs the version, starts the
 * metrics sender and hands the rest of startup to a separate thread. That thread waits on a
 * system-wide named mutex, checks system DLL signatures, starts the server and then releases the
 * mutex. OnStop sets the quitting flag, which ends that wait loop early, and stops the server if
 * it was created. Any startup exception is reported as a crash metric by BeforeTerminateLogic and
 * then rethrown.
 */
using Milaren.LocalComCore;
using Milaren.LocalComCore.Interop;
using Milaren.Metrics.Reporter;
using Milaren.Utilities.Util;
using Solnoto;
using static Solnoto.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Milaren;
using Milaren.Desktop.DeviceId;
using Milaren.LocalComServer.Abstractions;
using Milaren.LocalComServer.Environment.PerMachine;
using Milaren.LocalComServiceIntegration;

namespace MilarenLocalComWindowsService
{
    public class LocalComService : ServiceBase
    {
        public const string MilarenToolsRegistryLocation = @"Software\Milaren\Milaren Tools";
        /// <summary>
        /// Together with WindowsProductNameRegistryKey, names the value that
        /// IsAssembliesCheckAvailable reads to decide whether the DLL signature check runs.
        /// </summary>
        public const string OsInfoRegistryLocation = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        public const string WindowsProductNameRegistryKey = "ProductName";

        /// <summary>
        /// These DLL will be checked for integrity before we allow them to be loaded.
        /// It is defensive expect in-depth that makes sure system DLL have not been
        /// tampered with by malware.
        /// </summary>
        private static readonly string[] WindowsAssembliesToCheck = { "VERSION.dll",
            "CRYPTSP.dll", "RpcRtRemote.dll", "DNSAPI.dll", "ntmarta.dll"
        };

        /// <summary>
        /// Only these OSes will be checked for DLL hijack.
        /// </summary>
        private static readonly string[] OperatingSystemsForAssembliesCheck = { "WINDOWS 10" };

        /// <summary>
        /// Reads only from HKEY_LOCAL_MACHINE, since the constructor builds it for that hive.
        /// </summary>
        private readonly RegistryUtilities registryUtilities;
        /// <summary>
        /// Started in OnStart and fed by the server's OnRecordMetric event.
        /// </summary>
        private readonly MetricsSender metricSender;

        /// <summary>
        /// Null until the startup thread has acquired the mutex, so OnStop may run while it is
        /// still null.
        /// </summary>
        private WebServer server;

        // Mutex synchronization.
        private bool quitting;

        private System.Net.Http.HttpClient httpClient;

        private System.ComponentModel.IContainer components;

        public event EventHandler StopEvent;
        public event EventHandler ServerStarted;

        // =============== Public methods.

        public LocalComService()
        {
            Logging.Folder = new LocalComServerEnvironmentPerMachine().GetFolderPath(LocalComServerFolder.Logs);
            httpClient = new System.Net.Http.HttpClient();
            registryUtilities = new RegistryUtilities(RegistryHive.LocalMachine);
            // Device id, assembly version and a metrics folder under the common application data
            // folder are fixed here, once per service instance.
            metricSender = new MetricsSender("Milaren Tools Win msi", "MilarenTools",
                DeviceIdHelper.GetDeviceId(true),
                Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                "GarmeNix",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Milaren", "Milaren Tools", "Metrics"),
                "Prod",
                MetricsConfig.GetMetricsEndpoint(),
                WellKnownSidType.BuiltinUsersSid);

            InitializeComponent();
        }

        /// <summary>
        /// Tries up to SystemWideMutexAcquireRetries times and waits SystemWideMutexAcquireWaitMs
        /// on each try, so with 13 and 10000 the worst case is 130 s. Quitting is checked only
        /// between waits, so a stop ends the loop after at most one more 10 s wait. Returns true
        /// only when this thread now owns the mutex.
        /// </summary>
        protected bool AcquireSingleInstanceMutex(Mutex mutex)
        {
            var result = false;
            try
            {
                for (var i = 0;
                    i < LCSConstants.SystemWideMutexAcquireRetries && !quitting;
                    ++i)
                {
                    Logging.Log(string.Format("Trying to acquire mutex... attempt {0}/{1}",
                        (i + 1), LCSConstants.SystemWideMutexAcquireRetries));
                    if (mutex.WaitOne(LCSConstants.SystemWideMutexAcquireWaitMs))
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch (AbandonedMutexException)
            {
                // WaitOne throws this when the previous owner exited without releasing; ownership
                // still passes to this thread, so it counts as acquired.
                Logging.Log("AbandonedMutexException");
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Runs on its own thread so OnStart can return while this waits up to the full mutex
        /// timeout. The mutex is held only from acquisition until StartServer returns, and it is
        /// released on this same thread, because a mutex can only be released by the thread that
        /// owns it.
        /// </summary>
        protected void StartingLCSThreadFunction()
        {
            try
            {
                // Grants every account full rights so that processes running under any user can
                // open this same Global mutex.
                var rule = new MutexAccessRule(
                        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        MutexRights.FullControl, AccessControlType.Allow);

                var mutexSecurity = new MutexSecurity();
                mutexSecurity.AddAccessRule(rule);

                bool createdNew;
                // Opened without initial ownership whether or not it already exists; ownership
                // comes only from the wait below.
                using (var mutex = new Mutex(false, LCSConstants.LCSOneInstanceSystemWideMutexName, out createdNew, mutexSecurity))
                {
                    Logging.Log("Waiting until any user instances of Local Com Server quit..");

                    if (!AcquireSingleInstanceMutex(mutex))
                    {
                        Logging.Log("Unable to start Local Com Service. Unable to acquire global mutex.", LogLevel.Error);
                        // Returning here disposes the mutex without releasing it, which matches
                        // the fact that it was never owned.
                        Stop();
                        return;
                    }
                    Logging.Log("Mutex acquired. Continue launching the service.");

                    // Enable TLS 1.0, 1.1 and 1.2
                    ServicePointManager.SecurityProtocol =
                        SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    server = new WebServer(new LocalComServerEnvironmentPerMachine(), new ApplicationSettingsManager(true), new MilarenRequestHandlerFactoryPerMachine());
                    // Attached before StartServer so that metrics raised during startup are
                    // forwarded; the send call is not awaited, so the handler does not wait for
                    // it.
                    server.OnRecordMetric += (s, e) =>
                    {
                        metricSender.RecordSingleMetricAsync(e.MetricName, e.MetricData);
                    };

                    // Runs before StartServer: if any DLL fails, the InvalidOperationException
                    // reaches the catch below, a crash metric is sent and the server is never
                    // started.
                    CheckWindowsAssemblies();
                    server.StartServer();

                    if (ServerStarted != null)
                    {
                        ServerStarted(null, EventArgs.Empty);
                    }

                    Logging.Log("Local Com Server service started. Releasing mutex.");
                    // Released only after a successful start, so another process waiting on this
                    // mutex gets it only once this server is up.
                    mutex.ReleaseMutex();
                }

            }
            catch (Exception ex)
            {
                BeforeTerminateLogic(ex);
                // Rethrown after reporting; an unhandled exception on this background thread ends
                // the process.
                throw;
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                Interop.SetImportDllDirectory(string.Empty); //mitigation to push down risk of dll hijacking

                Logging.Log(string.Format("========== Milaren Local Com Server v{0} ==========",
                    Assembly.GetExecutingAssembly().GetName().Version));

                Logging.Log(string.Format("Running as a per-machine installation"));

                // Started before the startup thread exists, so the server's metric handler always
                // has a running sender.
                metricSender.Start();

                var threadStart = new ThreadStart(StartingLCSThreadFunction);
                var thread = new Thread(threadStart);
                thread.Start();
            }
            catch (Exception ex)
            {
                BeforeTerminateLogic(ex);
                throw;
            }

        }

        protected override void OnStop()
        {
            Logging.Log("Stopping Local Com Server service");

            // Read by the retry loop in AcquireSingleInstanceMutex on the startup thread, so
            // stopping during the mutex wait ends that loop.
            quitting = true;

            server?.StopServer();

            if (StopEvent != null)
            {
                StopEvent(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reports a startup failure without throwing. It logs the stack trace, sends a crash
        /// metric and swallows any error from that, so the caller's rethrow still carries the
        /// original exception.
        /// </summary>
        private void BeforeTerminateLogic(Exception ex)
        {
            try
            {
                Logging.Log("Application is about to terminate unexpectedly.", LogLevel.Error);
                // JsonConvert.ToString turns the multi-line stack trace into one quoted JSON
                // string with escaped line breaks, so it logs as a single entry.
                Logging.Log(JsonConvert.ToString(ex.StackTrace), LogLevel.Error);

                Logging.Log("Sending crash metric to ingestion metric endpoint.", LogLevel.Error);
                var crashMetric = new UnhandledExceptionMetric("Local Com Server", ex);
                crashMetric.SendMetricToJsonGen204("Crash metric");

                Logging.Log("Crash metric processed.", LogLevel.Error);
            }
            catch (Exception e)
            {
                Logging.Log($"Error while processing crash metric. Error: {e.Message}. Stack Trace: {e.StackTrace}", LogLevel.Error);
            }
        }

        private void CheckWindowsAssemblies()
        {
            if (IsAssembliesCheckAvailable())
            {
                Stopwatch watch = Stopwatch.StartNew();
                Logging.Log("Checking Windows Assemblies");
                VerifyAssembliesSignature();
                watch.Stop();
                Logging.Log($"Finished Checking Windows Assemblies. Elapsed time: {watch.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>
        /// Example: a ProductName of "Windows 10 Pro" upper-cases to "WINDOWS 10 PRO", which
        /// contains "WINDOWS 10", so the check runs; a missing or blank name returns false.
        /// </summary>
        private bool IsAssembliesCheckAvailable()
        {
            string productName;
            registryUtilities.GetValue(OsInfoRegistryLocation, WindowsProductNameRegistryKey, out productName);

            Logging.Log($"Detected {productName}");

            if (!string.IsNullOrWhiteSpace(productName) && OperatingSystemsForAssembliesCheck.Any(os => productName.ToUpper().Contains(os)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks every listed DLL in parallel. All stops at the first DLL that is missing or whose
        /// embedded signature fails, and a single failure throws.
        /// </summary>
        private void VerifyAssembliesSignature()
        {
            if (!WindowsAssembliesToCheck
                .AsParallel()
                .All(dll =>
                {
                    // SystemX86 is the 32-bit system folder: SysWOW64 on 64-bit Windows, System32
                    // on 32-bit Windows.
                    string fullPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), dll);
                    return File.Exists(fullPath) && Interop.VerifyEmbeddedSignature(fullPath);
                }))
            {
                throw new InvalidOperationException("Windows assemblies signatures verification failed.");
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            CanHandleSessionChangeEvent = true;
            ServiceName = "Milaren Local Com Service";
        }
    }
}
