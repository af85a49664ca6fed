/*
 * Chooses the named pipe for a request on a machine-wide server. Applications allowed to launch as
 * system use the configured pipe name as is, with no session check. Otherwise the client's TCP
 * source port is mapped to its owning process, and that process's Windows session ID is appended.
 */
using System.Diagnostics;
using Milaren.LocalComServiceIntegration;
using Fiddler;
using HttpServer;

namespace Milaren.LocalComCore
{
    public class PipeNameResolverPerMachine : IPipeNameResolver
    {
        public PipeNameResolutionResult Resolve(IHttpRequest request, ApplicationSettings applicationSettings)
        {
            if(applicationSettings.AllowLaunchAsSystem)
            {
                return new PipeNameResolutionResult
                {
                    PipeName = applicationSettings.NamedPipe,
                    ExpectedSessionId = null
                };
            }
            var processId = Winsock.MapLocalPortToProcessId(request.RemoteEndPoint.Port);
            // A result of -1 means no process owns the port; the fallback pipe name "." comes with
            // no expected session.
            if (processId != -1)
            {
                // Process.GetProcessById throws ArgumentException if the process has exited since
                // the port was mapped.
                var process = Process.GetProcessById(processId);
                return new PipeNameResolutionResult
                {
                    PipeName = applicationSettings.NamedPipe + process.SessionId,
                    ExpectedSessionId = process.SessionId
                };
            }

            return new PipeNameResolutionResult
            {
                PipeName = ".",
                ExpectedSessionId = null
            };
        }
    }
}
