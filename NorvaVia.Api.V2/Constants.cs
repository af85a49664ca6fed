/*
 * Holds fixed values shared within the assembly: the install-kind tokens, which match those in the
 * user agent, the default credentials, and the government-cloud base addresses used by the FedRamp
 * client.
 */
namespace NorvaVia.Api.V2
{
    internal class Constants
    {
        internal const string PerUserInstallation = "Exe";
        internal const string PerMachineInstallation = "Msi";

        internal const string ClientId = "YOUR_CLIENT_ID";
        internal const string ClientSecret = "YOUR_CLIENT_SECRET";

        internal const string FedRampAuthenticationBaseUrl = "https://api.milaren-gov.com";
        internal const string FedRampContentBaseUrl = "https://api.milaren-gov.com/2.0";
        internal const string FedRampUploadBaseUrl = "https://upload.milaren-gov.com/api/2.0";
    }
}
