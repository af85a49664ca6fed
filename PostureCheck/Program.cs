/*
 * Runs a windowless message loop that answers posture-check requests arriving on the named pipe
 * posture_check_pipe. Each message is decoded as UTF-8 and passed as the policy to the native
 * Check function. The returned text is sent back as UTF-8, and the connection is then dropped.
 * Native log lines are routed into Logging through LogCallback. A metrics service runs for the
 * life of the loop, and an unhandled-exception handler records a crash metric with the stack
 * trace.
 */
using Milaren.Ipc.Pipes;
using Milaren.Metrics.Reporter;
using Milaren.Utilities.Util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Solnoto;

namespace PostureCheck
{
    static class Program
    {
        /// <summary>
        /// The marshaller copies the returned ANSI text into a managed string and releases the
        /// native buffer with CoTaskMemFree.
        /// </summary>
        [DllImport("PostureCheck.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string Check(string policy, LogCallback logCallback);

        [DllImport("kernel32.dll")]
        static extern ErrorModes SetErrorMode(ErrorModes uMode);

        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void LogCallback(int logLevel, string message);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Registered first, so exceptions thrown during the rest of start-up also reach the
            // crash metric.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(BeforeTerminateLogic);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Logging.Log("starting posture checker", Logging.LogLevel.Info);

            DisableWindowsErrorDialog();

            InitializePipe("posture_check_pipe");
            var metricsService = new MetricsService();
            metricsService.Start();
            // Application.Run without a form blocks this thread in a message loop, so the metrics
            // service is stopped only after that loop ends.
            Application.Run();
            metricsService.Stop();
        }

        private static void DisableWindowsErrorDialog()
        {
            // SetErrorMode returns the previous mode. The inner call therefore sets only the
            // no-fault-dialog flag, and the outer call restores the earlier flags with that flag
            // added. For example, a previous mode of 0x0001 ends as 0x0003.
            SetErrorMode(SetErrorMode(ErrorModes.SEM_NOGPFAULTERRORBOX) | ErrorModes.SEM_NOGPFAULTERRORBOX);
        }

        private static void InitializePipe(string pipeName)
        {
            var serverPipe = new PipeServer(pipeName);
            // Runs once per received message. The finally block disconnects the client whatever
            // happens, so each connection carries one request and at most one reply.
            serverPipe.DataReceived += (sender, e) =>
            {
                var server = (PipeServer) sender;
                var requestMessage = Encoding.UTF8.GetString(e.Data);

                try
                {
                    ProcessMessage(server, requestMessage);
                }
                catch (Exception exception)
                {
                    Logging.Log("Unhandled exception: " + exception.Message, Logging.LogLevel.Error);
                    Logging.LogException(exception, Logging.GetModuleAndMethodName(), Logging.LogLevel.Error);
                }
                finally
                {
                    server.Disconnect();
                }
            };
            serverPipe.Start();
        }

        private static void ProcessMessage(PipeServer pipeServer, string policyMessage)
        {
            Logging.Log("Running posture check: " + policyMessage, Logging.LogLevel.Info);
            // The policy text goes to the native check unchanged. Any log lines it emits through
            // the callback are forwarded by LogCallbackImplementation.
            var response = Check(policyMessage, LogCallbackImplementation);
            Logging.Log("Posture check result: " + response, Logging.LogLevel.Info);
            // If the native call returned null, GetBytes throws ArgumentNullException. The pipe
            // handler then logs it, and no reply is sent before the disconnect.
            pipeServer.Send(Encoding.UTF8.GetBytes(response));
        }

        private static void LogCallbackImplementation(int logLevel, string message)
        {
            // Native levels 0 to 4 map to Debug, Info, Warning, Error and Diagnostic. Any other
            // number is dropped without a trace.
            switch (logLevel)
            {
                case 0:
                    Logging.Debug(message);
                    break;
                case 1:
                    Logging.Info(message);
                    break;
                case 2:
                    Logging.Warning(message);
                    break;
                case 3:
                    Logging.Error(message);
                    break;
                case 4:
                    Logging.Log(message, Logging.LogLevel.Diagnostic);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the UnhandledException event before the runtime ends the process. Every failure
        /// while building or sending the metric is caught, so the handler itself never throws.
        /// </summary>
        private static void BeforeTerminateLogic(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                Logging.Log("Application is about to terminate unexpectedly.", Logging.LogLevel.Diagnostic);
                // An exception object that is not an Exception makes this cast throw, which lands
                // in the catch below.
                var exception = (Exception)args.ExceptionObject;
                Logging.Log(HttpUtility.JavaScriptStringEncode(exception.StackTrace), Logging.LogLevel.Diagnostic);
                var metricSender = new MetricsService();
                // Whole seconds since the Unix epoch, truncated to int. The same value serves as
                // both the created and crash_time fields.
                int unixTime = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                var payload = new Dictionary<string, string> {
                    { "application_version", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion },
                    { "os_version", Environment.OSVersion.Version.ToString() },
                    { "environment", metricSender.GetEnvironment() },
                    { "category", "plugins_crashes" },
                    { "event_type", MetricsConfig.EventTypes.EventSentFromClient.ToString() },
                    { "application_source", GetInstallationId() },
                    { "event_guid", Guid.NewGuid().ToString() },
                    { "component", "NorvaVia Windows" },
                    { "created", unixTime.ToString() },
                    { "crash_time", unixTime.ToString() },
                    { "detail", HttpUtility.JavaScriptStringEncode(exception.StackTrace) }
                };
                metricSender.RecordSingleMetric("NorvaVia_Windows_Crash", payload);
                Logging.Log("Crash metric processed.", Logging.LogLevel.Diagnostic);
            }
            catch (Exception ex)
            {
                Logging.Log("Error while processing crash metric." + ex.StackTrace, Logging.LogLevel.Diagnostic);
            }
        }

        /// <summary>
        /// Reads InstallationId from the 32-bit registry view: under the machine hive for
        /// per-machine installs, otherwise under the user hive. Returns an empty string with a
        /// warning when no value is found.
        /// </summary>
        private static string GetInstallationId()
        {
            var registryUtilities = new RegistryUtilities();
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
            return String.Empty;
        }
    }
}
