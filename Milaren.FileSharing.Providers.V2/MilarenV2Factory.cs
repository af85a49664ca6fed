using NorvaVia.Abstractions;
using Newtonsoft.Json;

namespace Milaren.FileSharing.Providers.V2
{
    /// <summary>
    /// A factory for creating V2 providers
    /// </summary>
    public class MilarenV2Factory : IMilarenV2Factory
    {
        readonly IRestClientFactory restClientFactory;

        readonly INorvaViaEnvironment environment;

        /// <summary>
        /// A factory for creating V2 providers
        /// </summary>
        public MilarenV2Factory(IRestClientFactory restClientFactory, INorvaViaEnvironment environment) 
        {
            this.restClientFactory = restClientFactory;
            this.environment = environment;
        }

        /// <summary>
        /// Create a V2 provider
        /// </summary>
        public IMilarenV2 Create(V2ClientInfo clientInfo, bool tokenRefreshEnabled)
        {
            return new MilarenV2(clientInfo, new MilarenJsonDeserializer(NullValueHandling.Ignore), restClientFactory, environment, tokenRefreshEnabled);
        }
    }
}
