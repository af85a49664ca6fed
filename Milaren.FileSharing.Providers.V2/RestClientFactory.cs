/*
 * Makes the HTTP requests of the V2 client, with the client's proxy and user agent.
 */
using System.Net;

namespace Milaren.FileSharing.Providers.V2
{
    public interface IRestClientFactory
    {
        HttpWebRequest Create(string method, string url, IV2ClientInfo clientInfo);
    }

    public class RestClientFactory : IRestClientFactory
    {
        public HttpWebRequest Create(string method, string url, IV2ClientInfo clientInfo)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.UserAgent = clientInfo.UserAgent;
            // Turns off the Expect: 100-continue handshake, so a request with a body sends it at
            // once instead of first waiting for the server's 100 Continue reply.
            request.ServicePoint.Expect100Continue = false;
            // Without a configured proxy, the request keeps its default proxy setting.
            if (clientInfo.Proxy != null)
            {
                request.Proxy = clientInfo.Proxy;
            }

            return request;
        }
    }
}
