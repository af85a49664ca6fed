/*
 * Routes each incoming request to a new handler by matching fixed fragments in its path, and
 * answers private-network CORS preflight requests. The launcher, pipe name resolver and settings
 * manager are set once in the constructor and shared by every handler it creates. Subclasses
 * supply these three collaborators and build the command, request and identity handlers; the two
 * status handlers have default implementations here. A request whose path matches no fragment
 * raises HandlerNotFoundException, which carries a 400 reply.
 */
using System.Linq;
using Milaren.LocalComCore.RequestHandlers;
using Milaren.LocalComServiceIntegration;
using HttpServer;

namespace Milaren.LocalComCore
{
    public abstract class MilarenRequestHandlerFactory : IRequestHandlerFactory
    {
        private readonly IApplicationLauncher applicationLauncher;
        
        private readonly ApplicationSettingsManager applicationSettingsManager;
        
        private readonly IPipeNameResolver pipeNameResolver;

        protected MilarenRequestHandlerFactory(ApplicationSettingsManager applicationSettingsManager, IPipeNameResolver pipeNameResolver, IApplicationLauncher applicationLauncher)
        {
            this.applicationSettingsManager = applicationSettingsManager;
            this.pipeNameResolver = pipeNameResolver;
            this.applicationLauncher = applicationLauncher;

            // for caching windows hot fixes
            applicationSettingsManager.GetWindowsHotFixesAsync();
        }

        protected IApplicationLauncher ApplicationLauncher => applicationLauncher;

        protected ApplicationSettingsManager ApplicationSettingsManager => applicationSettingsManager;

        protected IPipeNameResolver PipeNameResolver => pipeNameResolver;

        public RequestHandler Create(IHttpRequest request)
        {
            // Lowercasing makes the match case-insensitive, and Contains matches anywhere in the
            // path, so "/Api/Status" counts as a status request.
            var requestedResource = request.UriPath.ToLower();

            // Status is checked first, so a path holding both "/status" and another fragment is
            // always treated as a status request.
            if (requestedResource.Contains("/status"))
            {
                // A missing or empty application parameter selects the server's own status, e.g.
                // "/status" alone; "/status?application=X" asks about application X instead.
                if (string.IsNullOrEmpty(request.QueryString["application"].Value))
                {
                    return CreateLocalComServerStatusHandler();
                }

                return CreateApplicationStatusHandler();
            }
            else
            {
                if (requestedResource.Contains("/application_command"))
                {
                    return CreateApplicationCommandHandler();
                }

                if (requestedResource.Contains("/application_request"))
                {
                    return CreateApplicationRequestHandler();
                }

                if (requestedResource.Contains("/identity_parameters"))
                {
                    return CreateIdentityParametersHandler();
                }
            }

            throw new HandlerNotFoundException();
        }

        public void PrivateNetworkAccessPreflightHandle(IHttpRequest request, IHttpResponse response)
        {
            // Only the first name, the requested method, decides whether the preflight is
            // accepted; all three may be echoed.
            var preflightHeaders = new[] {"Access-Control-Request-Method", "Access-Control-Request-Credentials", "Access-Control-Request-Private-Network"}; 
            var validMethods = new[] { "POST", "GET" };
            // The method value must be exactly "POST" or "GET", compared case-sensitively.
            if (validMethods.Contains(request.Headers[preflightHeaders[0]]))
            {
                // A request header key is kept when it is contained in one of the three preflight
                // names, compared case-sensitively.
                var headers = request.Headers.AllKeys.Where(header => preflightHeaders.Any(ph => ph.Contains(header))).ToList();
                if (headers.Any())
                {
                    headers.ForEach(header =>
                    {
                        // Each kept header is echoed back with "Request" replaced by "Allow", e.g.
                        // "Access-Control-Request-Private-Network: true" becomes
                        // "Access-Control-Allow-Private-Network: true".
                        response.AddHeader(header.Replace("Request","Allow"), request.Headers[header]);
                    });
                    response.Send();
                    return;
                }
            }
            // Reached when the method is not accepted or no preflight header key matched, so the
            // preflight is rejected with 400.
            throw new HandlerNotFoundException();
        }

        protected abstract RequestHandler CreateApplicationCommandHandler();

        protected abstract RequestHandler CreateApplicationRequestHandler();

        protected abstract RequestHandler CreateIdentityParametersHandler();

        /// <summary>
        /// Default status handlers use only the settings manager and resolver, so a subclass
        /// overrides these only when it needs different ones.
        /// </summary>
        protected virtual RequestHandler CreateApplicationStatusHandler()
        {
            return new ApplicationStatusHandler(ApplicationSettingsManager, PipeNameResolver);
        }

        protected virtual RequestHandler CreateLocalComServerStatusHandler()
        {
            // The mixed-mode setting is read when each handler is created, not once per factory.
            return new LocalComServerStatusHandler(ApplicationSettingsManager.IsInternetExplorerMixedModeEnable());
        }
    }
}
