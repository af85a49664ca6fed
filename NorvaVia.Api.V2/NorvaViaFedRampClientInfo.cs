/*
 * Builds client settings for the government cloud. Credentials use the same config override as the
 * standard client, but the three base addresses are always the fixed values from Constants, and
 * neither config nor registry can change them. The constructor sets the same automatic proxy and
 * user agent as the standard client, so requests to both clouds are labelled the same way.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using NorvaVia.Abstractions;
using Milaren.FileSharing.Providers.V2;
using Milaren.Utilities.Configuration;
using Milaren.Utilities.Net;
using Milaren.Utilities.Util;

namespace NorvaVia.Api.V2
{
    public class NorvaViaFedRampClientInfo : V2ClientInfo
    {
        public NorvaViaFedRampClientInfo(string clientId, string clientSecret, string authenticationNetworkDomain, string contentNetworkDomain, string uploadNetworkDomain, bool isPerMachine)
            : base(clientId, clientSecret, authenticationNetworkDomain, contentNetworkDomain, uploadNetworkDomain)
        {
            Proxy = new AutoProxy();
            UserAgent = string.Format("NorvaVia/{0}/{3};Windows/{1};{2}", Application.ProductVersion, Environment.OSVersion.Version.ToString(), Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE"), (isPerMachine) ? Constants.PerMachineInstallation : Constants.PerUserInstallation);
        }

        public static NorvaViaFedRampClientInfo Create(INorvaViaEnvironment environment, IConfigurationManagerWrapper configurationManagerWrapper)
        {
            string clientId = Constants.ClientId;
            string clientSecret = Constants.ClientSecret;
            Hashtable apiV2Config = configurationManagerWrapper.GetSection("api/v2");

            if (!string.IsNullOrEmpty((string)apiV2Config["clientId"]))
            {
                clientId = (string)apiV2Config["clientId"];
            }

            if (!string.IsNullOrEmpty((string)apiV2Config["clientSecret"]))
            {
                clientSecret = (string)apiV2Config["clientSecret"];
            }

            // No registry lookup happens here, so addresses stored in the registry have no effect
            // once this client is chosen.
            return new NorvaViaFedRampClientInfo(
                clientId,
                clientSecret,
                Constants.FedRampAuthenticationBaseUrl,
                Constants.FedRampContentBaseUrl,
                Constants.FedRampUploadBaseUrl,
                environment.IsPerMachine());
        }
    }
}
