/*
 * On Windows only, reads the status of the service named "Milaren Local Com Service" at start and
 * logs a warning when it isn't running. A service that can't be found counts as not running. Stop
 * is empty.
 */
using NorvaVia.Abstractions;
using Solnoto;
using System.ServiceProcess;

namespace NorvaVia.Services.PerMachine
{ 
    public class LocalComServerServiceStatusLogger : IService
    {
        public void Start()
        {
            // Mono's ServiceController is not implemented off Windows, where the service status can't be read.
            if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
            CheckForLocalComServer();
        }

        public void Stop()
        {
            
        }

        /// <summary>
        /// Returns true only when the status is exactly Running, so stopped, paused or pending
        /// states all log the warning; Start discards the result.
        /// </summary>
        private static bool CheckForLocalComServer()
        {
            bool isRunning;
            using (var controller = new ServiceController("Milaren Local Com Service"))
            {
                try
                {
                    // Reading Status throws InvalidOperationException when no service of that name
                    // exists.
                    isRunning = controller.Status == ServiceControllerStatus.Running;
                }
                catch (System.InvalidOperationException)
                {
                    isRunning = false; // the service is not installed
                }
            }

            if (!isRunning)
            {
                Logging.Log("Milaren Local Com Windows Service is stopped on Admin install", Logging.LogLevel.Warning);
            }

            return isRunning;
        }
    }
}
