/*
 * Builds the client settings for the standard cloud. Credentials come from the "api/v2" config
 * section when set there. Each of the three base addresses comes from a registry value when that
 * holds a non-empty string, and otherwise from the same config section. Create gathers these
 * values and passes them to the constructor, which also sets the proxy and the user agent. The
 * three address helpers share one static registry reader.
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
    public class NorvaViaClientInfo : V2ClientInfo
    {
        /// <summary>
        /// Static, so one reader serves every lookup; it is created when the class is first used.
        /// </summary>
        private static RegistryUtilities registryUtilities = new RegistryUtilities(Microsoft.Win32.RegistryHive.CurrentUser);

        public NorvaViaClientInfo(string clientId, string clientSecret, string authenticationNetworkDomain, string contentNetworkDomain, string uploadNetworkDomain, bool isPerMachine)
            : base(clientId, clientSecret, authenticationNetworkDomain, contentNetworkDomain, uploadNetworkDomain)
        {
            Proxy = new AutoProxy();
            // Fields in order are product version, install kind, OS version and processor
            // architecture. A per-machine install puts Msi after the product version and a
            // per-user one puts Exe. If the architecture variable is unset, the last field is
            // empty.
            UserAgent = string.Format("NorvaVia/{0}/{3};Windows/{1};{2}", Application.ProductVersion, Environment.OSVersion.Version.ToString(), Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE"), (isPerMachine) ? Constants.PerMachineInstallation : Constants.PerUserInstallation);
        }

        public static NorvaViaClientInfo Create(INorvaViaEnvironment environment, IConfigurationManagerWrapper configurationManagerWrapper)
        {
            string clientId = Constants.ClientId;
            string clientSecret = Constants.ClientSecret;
            Hashtable apiV2Config = configurationManagerWrapper.GetSection("api/v2");

            // A key missing from the section reads as null, so the built-in value is kept whether
            // the setting is missing or empty.
            if (!String.IsNullOrEmpty((string)apiV2Config["clientId"]))
            {
                clientId = (string)apiV2Config["clientId"];
            }
            
            if (!string.IsNullOrEmpty((string)apiV2Config["clientSecret"]))
            {
                clientSecret = (string)apiV2Config["clientSecret"];
            }
            
          return new NorvaViaClientInfo(
              clientId,
              clientSecret,
              GetAuthenticationBaseUrl(environment, (string)apiV2Config["authenticationBaseUrl"]),
              GetContentBaseUrl(environment, (string)apiV2Config["contentBaseUrl"]),
              GetUploadBaseUrl(environment, (string)apiV2Config["uploadBaseUrl"]),
              environment.IsPerMachine());
        }

        private static string GetAuthenticationBaseUrl(INorvaViaEnvironment environment, string defaultAuthenticationBaseUrl)
        {
            string authenticationBaseUrl;
            // The registry wins only when the read reports success and yields a non-empty string;
            // otherwise the config value is returned, which may itself be null.
            if (environment.GetRegistryValue(NorvaViaRegistryValueName.AltAuthenticationBaseUrl, out authenticationBaseUrl) && !String.IsNullOrEmpty(authenticationBaseUrl))
            {
                return authenticationBaseUrl;
            }

            return defaultAuthenticationBaseUrl;
        }

        private static string GetContentBaseUrl(INorvaViaEnvironment environment, string defaultContentBaseUrl)
        {
            string contentBaseUrl;
            if (environment.GetRegistryValue(NorvaViaRegistryValueName.AltContentBaseUrl, out contentBaseUrl) && !String.IsNullOrEmpty(contentBaseUrl))
            {
                return contentBaseUrl;
            }

            return defaultContentBaseUrl;
        }

        private static string GetUploadBaseUrl(INorvaViaEnvironment environment, string defaultUploadBaseUrl)
        {
            string uploadBaseUrl;
            if (environment.GetRegistryValue(NorvaViaRegistryValueName.AltUploadBaseUrl, out uploadBaseUrl) && !String.IsNullOrEmpty(uploadBaseUrl))
            {
                return uploadBaseUrl;
            }

            return defaultUploadBaseUrl;
        }
    }
}
