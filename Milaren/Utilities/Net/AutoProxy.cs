/*
 * Chooses a proxy per destination from the current user's proxy settings, which are read once at
 * construction. When those settings name an auto-config script, a WinHTTP session evaluates it for
 * the destination, and the first proxy it returns is used. Otherwise, or when the script yields
 * nothing, the system web proxy is used, with EmptyWebProxy as a direct-connection fallback.
 * GetProxy and IsBypassed each repeat this choice on every call.
 */
using System;
using System.Net;

namespace Milaren.Utilities.Net
{
    public sealed class AutoProxy : IWebProxy
    {
        /// <summary>
        /// Defaults to the logged-on user's network credentials.
        /// </summary>
        [NonSerialized] private ICredentials? m_credentials = CredentialCache.DefaultNetworkCredentials;

        public ICredentials? Credentials
        {
            get => m_credentials;
            set => m_credentials = value;
        }

        /// <summary>
        /// Settings are captured here only, so later changes to them are not seen by this instance.
        /// </summary>
        public AutoProxy() => ProxyConfig = WinHttpUtils.GetCurrentUserIEProxyConfig();
        private IEProxyConfig ProxyConfig { get; }

        public Uri GetProxy(Uri destination) => GetWebProxy(destination).GetProxy(destination)!;
        public bool IsBypassed(Uri host) => GetWebProxy(host).IsBypassed(host);

        /// <summary>
        /// Splits on semicolons and spaces and keeps the first entry; for example,
        /// "p1:8080;p2:8080" gives "p1:8080".
        /// </summary>
        private static string GetFirstProxy(string proxyListString)
        {
            var firstProxy = proxyListString;
            var proxies = proxyListString.Split(';', ' ');
            if (proxies.Length > 0)
            {
                firstProxy = proxies[0];
            }
            return firstProxy;
        }

        private IWebProxy GetWebProxy(Uri destination)
        {
            if (ProxyConfig != null && !string.IsNullOrEmpty(ProxyConfig.AutoConfigUrl))
            {
                var autoProxy = GetWebProxyAuto(destination);
                if (autoProxy != null)
                {
                    return autoProxy;
                }
            }
            return WebRequest.GetSystemWebProxy()
                ?? new EmptyWebProxy();
        }

        private IWebProxy? GetWebProxyAuto(Uri destination)
        {
            WebProxy? proxy = null;
            string? proxyAddresses = null;
            SafeInternetHandle? httpSessionHandle = null;

            try
            {
                //
                // Open a HTTP session.
                //
                httpSessionHandle = UnsafeNclNativeMethods.WinHttp.WinHttpOpen(null, UnsafeNclNativeMethods.WinHttp.AccessType.DefaultProxy, null, null, 0);

                // Only a valid handle is used, and the finally block closes it even if GetProxies
                // throws.
                if (httpSessionHandle != null && !httpSessionHandle.IsInvalid)
                {
                    WinHttpUtils.GetProxies(httpSessionHandle, destination.ToString(), ProxyConfig.AutoDetect, ProxyConfig.AutoConfigUrl, out proxyAddresses);
                }
            }
            finally
            {
                if (httpSessionHandle != null && !httpSessionHandle.IsInvalid)
                {
                    httpSessionHandle.Close();
                }
            }

            // With no proxy text, null is returned and GetWebProxy falls back to the system proxy.
            if (!string.IsNullOrEmpty(proxyAddresses))
            {
                proxy = new WebProxy(GetFirstProxy(proxyAddresses!));
            }

            return proxy;
        }
    }
}
