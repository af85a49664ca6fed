/*
 * Entry point that builds the single LocalComService, logs how long it took from process start
 * until the web server started, and runs the service under the service control manager while a
 * second Global named mutex is held open.
 */
using static Solnoto.Logging;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Milaren;

namespace MilarenLocalComWindowsService
{
    public static class Program
    {
        public static void Main()
        {
            var serviceStartupWatch = new Stopwatch();
            serviceStartupWatch.Start();

            ServiceBase[] ServicesToRun;

            var service = new LocalComService();

            service.StopEvent += (sender, e) =>
            {
            };

            service.ServerStarted += (sender, e) =>
            {
                // Raised from the startup thread, so the elapsed time includes the mutex wait and
                // the DLL check, not just OnStart.
                serviceStartupWatch.Stop();
                Info(string.Format("Elapsed time for starting Windows Service: {0} ms", serviceStartupWatch.Elapsed.TotalMilliseconds), false);
            };

            ServicesToRun = new ServiceBase[]
            {
                service
            };

            var rule = new MutexAccessRule(
                        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        MutexRights.FullControl, AccessControlType.Allow);
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(rule);

            bool createdNew;
            // Kept open for as long as ServiceBase.Run blocks, which is until the service stops;
            // its access rule matches the startup mutex, so any account can open it.
            using (new Mutex(true, LCSConstants.LCSServiceMutexName, out createdNew, mutexSecurity))
            {
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
