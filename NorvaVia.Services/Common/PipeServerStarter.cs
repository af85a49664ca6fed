/*
 * Starts a named-pipe server whose name is the configured pipe name from the "norvavia" settings
 * with the current process's session id appended, so each session gets its own pipe. The pipe's
 * access list allows read/write to LocalSystem and, on Windows NT, to the user running this
 * process. The injected factory builds the server from that name and access list, and the server
 * is started at once. Stop is empty, so nothing here shuts the server down.
 */
using NorvaVia.Abstractions;
using Milaren.LocalComServiceIntegration;
using Solnoto;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace NorvaVia.Services.Common
{
    public class PipeServerStarter : IService
    {
        private readonly IPipeServerFactory pipeServerFactory;
        /// <summary>
        /// Passed straight to ApplicationSettingsManager to choose the settings it reads.
        /// </summary>
        private readonly bool perMachine;

        public PipeServerStarter(IPipeServerFactory pipeServerFactory,
            bool perMachine)
        {
            this.pipeServerFactory = pipeServerFactory;
            this.perMachine = perMachine;
        }

        public void Start()
        {
            var appSettings = new ApplicationSettingsManager(perMachine).GetSettings("norvavia");
            // The session id suffix keeps two sessions that share one configured name from opening
            // the same pipe.
            var pipeName = appSettings.NamedPipe + Process.GetCurrentProcess().SessionId;
            this.StartPipeServer(pipeName);
        }

        public void Stop()
        {
            
        }

        private void StartPipeServer(string pipeName)
        {
            Logging.Log(string.Format("Running pipe server using {0} as pipe name", pipeName));
            // A new PipeSecurity has no rules, so only the identities added below get access.
            var pipeSecurity = new PipeSecurity();

            pipeSecurity.AddAccessRule(new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                PipeAccessRights.ReadWrite, AccessControlType.Allow));
            
            // WindowsIdentity.GetCurrent().User is not implemented on Mono: this rule is skipped off Windows.
            if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                WindowsIdentity.GetCurrent().User,
                PipeAccessRights.ReadWrite, AccessControlType.Allow));
				
            // The server is created and started in one step, and no reference to it is kept.
            this.pipeServerFactory.Create(pipeName, pipeSecurity).Start();
        }
    }
}
