/*
 * Chooses the named pipe for a per-user server. For applications allowed to launch as system it
 * keeps the configured name. Otherwise it appends this server's own session ID, e.g. "AppPipe" in
 * session 3 gives "AppPipe3", because the server runs in the user's session.
 */
using System.Diagnostics;
using Milaren.LocalComServiceIntegration;
using HttpServer;

namespace Milaren.LocalComCore
{
    public class PipeNameResolverPerUser : IPipeNameResolver
    {
        public PipeNameResolutionResult Resolve(IHttpRequest request, ApplicationSettings applicationSettings)
        {
            if (applicationSettings.AllowLaunchAsSystem)
            {
                return new PipeNameResolutionResult
                {
                    PipeName = applicationSettings.NamedPipe,
                    ExpectedSessionId = null
                };
            }
            var sessionId = Process.GetCurrentProcess().SessionId;
            return new PipeNameResolutionResult
            {
                PipeName = applicationSettings.NamedPipe + sessionId,
                ExpectedSessionId = sessionId
            };
        }
    }
}
