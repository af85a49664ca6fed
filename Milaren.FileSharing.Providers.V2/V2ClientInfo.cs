/*
 * Where and as whom the V2 client talks to the cloud: the application's credentials, the three
 * base addresses (authentication, content, upload), the proxy and the user agent.
 */
using System.Net;

namespace Milaren.FileSharing.Providers.V2
{
    public class V2ClientInfo : IV2ClientInfo
    {
        public V2ClientInfo(string clientId, string clientSecret, string authenticationNetworkDomain, string contentNetworkDomain, string uploadNetworkDomain)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            AuthenticationBaseUrl = authenticationNetworkDomain;
            ContentBaseUrl = contentNetworkDomain;
            UploadBaseUrl = uploadNetworkDomain;
        }

        public string ClientId { get; private set; }

        public string ClientSecret { get; private set; }

        public string AuthenticationBaseUrl { get; private set; }

        public string ContentBaseUrl { get; private set; }

        public string UploadBaseUrl { get; private set; }

        public IWebProxy Proxy { get; set; }

        public string UserAgent { get; set; }
    }
}
