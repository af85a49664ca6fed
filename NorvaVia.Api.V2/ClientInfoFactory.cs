/*
 * Chooses which client settings to build. When the environment reports FedRamp enabled, it builds
 * the government-cloud client with fixed addresses; otherwise it builds the standard client with
 * config and registry overrides.
 */
using NorvaVia.Abstractions;
using Milaren.FileSharing.Providers.V2;
using Milaren.Utilities.Configuration;

namespace NorvaVia.Api.V2
{
    public interface IClientInfoFactory
    {
        V2ClientInfo Create(INorvaViaEnvironment environment, IConfigurationManagerWrapper configurationManagerWrapper);
    }

    public class ClientInfoFactory : IClientInfoFactory
    {
        public V2ClientInfo Create(INorvaViaEnvironment environment, IConfigurationManagerWrapper configurationManagerWrapper)
        {
            if (environment.IsFedRampEnabled())
            {
                return NorvaViaFedRampClientInfo.Create(environment, configurationManagerWrapper);
            }

            return NorvaViaClientInfo.Create(environment, configurationManagerWrapper);
        }
    }
}
