/*
 * Concrete factory that builds the shared collaborators from the per-machine launcher and pipe
 * resolver and passes true to the settings manager, where the per-user factory passes false. Each
 * create call returns a new handler that shares those three collaborators.
 */
using Milaren.LocalComCore.RequestHandlers;
using Milaren.LocalComServiceIntegration;

namespace Milaren.LocalComCore
{
    public class MilarenRequestHandlerFactoryPerMachine : MilarenRequestHandlerFactory
    {
        public MilarenRequestHandlerFactoryPerMachine() 
        : base(new ApplicationSettingsManager(true), new PipeNameResolverPerMachine(), new ApplicationLauncherPerMachine())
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
