/*
 * Concrete factory that builds the shared collaborators from the per-user launcher and pipe
 * resolver and passes false to the settings manager. Each create call returns a new handler that
 * shares those three collaborators, so all launches go through the per-user launch rules.
 */
using Milaren.LocalComCore.RequestHandlers;
using Milaren.LocalComServiceIntegration;

namespace Milaren.LocalComCore
{
    public class MilarenRequestHandlerFactoryPerUser : MilarenRequestHandlerFactory
    {
        public MilarenRequestHandlerFactoryPerUser() 
        : base(new ApplicationSettingsManager(false), new PipeNameResolverPerUser(), new ApplicationLauncherPerUser())
        {
        }

        protected override RequestHandler CreateApplicationCommandHandler()
        {
            return new ApplicationCommandHandler(ApplicationSettingsManager, PipeNameResolver, ApplicationLauncher);
        }

        protected override RequestHandler CreateApplicationRequestHandler()
        {
            return new ApplicationRequestHandler(ApplicationSettingsManager, PipeNameResolver, ApplicationLauncher);
        }

        protected override RequestHandler CreateIdentityParametersHandler()
        {
            return new IdentityParametersHandler(ApplicationSettingsManager, PipeNameResolver, ApplicationLauncher);
        }
    }
}
