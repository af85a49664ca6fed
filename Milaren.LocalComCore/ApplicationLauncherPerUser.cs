/*
 * For an application request, this launcher checks that the executable's signature is valid, then
 * ensures a process with that name is running in this server's own session. A start that returns
 * successfully needs no further check. A failed signature check, or a failed start followed by a
 * failed wait, raises ApplicationLaunchFailureException.
 */
using System.IO;
using Solnoto;
using Milaren.LocalComServiceIntegration;
using Milaren.Utilities.Certificates;
using HttpServer;

namespace Milaren.LocalComCore
{
    public class ApplicationLauncherPerUser : IApplicationLauncher
    {
        private static readonly object LauncherLock = new object();

        public void LaunchIfNotRunning(IHttpRequest request, ApplicationSettings applicationSettings)
        {
            Logging.Log("Checking executable signing ceritifcate");
            if (!CertificateUtils.CheckSignature(Path.GetFullPath(applicationSettings.ExecutableURI)))
            {
                throw new ApplicationLaunchFailureException(applicationSettings);
            }
            
            var applicationName = Path.GetFileNameWithoutExtension(applicationSettings.ExecutableURI);
            // The static lock is shared by every instance, so two concurrent requests cannot both
            // see no process and both start one.
            lock (LauncherLock)
            {
                if (!ProcessUtil.IsProcessOpen(applicationName) && !ProcessUtil.StartProcess(applicationName, applicationSettings.ExecutableURI))
                {
                    if (!ProcessUtil.WaitForProcess(applicationName))
                    {
                        throw new ApplicationLaunchFailureException(applicationSettings);
                    }
                }
            }
        }
    }
}
