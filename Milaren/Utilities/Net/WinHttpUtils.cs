/*
 * Wraps the WinHTTP calls used for proxy discovery. One reads the current user's IE proxy settings
 * into an IEProxyConfig. Another asks WinHTTP which proxy to use for a destination URL, through
 * auto-detection, a PAC URL, or both. Each call copies the native strings into managed ones and
 * then frees the native buffers in a finally block, so that memory is released whether or not the
 * call succeeded. GetProxies needs a session handle that the caller has already opened.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Milaren.Utilities.Net
{
    internal static class WinHttpUtils
    {
        /// <summary>
        /// Returns null when the native call fails. On success the initializer copies the strings
        /// before the finally block frees them.
        /// </summary>
        internal static IEProxyConfig GetCurrentUserIEProxyConfig()
        {
            UnsafeNclNativeMethods.WinHttp.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG proxyConfig = new UnsafeNclNativeMethods.WinHttp.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                if (UnsafeNclNativeMethods.WinHttp.WinHttpGetIEProxyConfigForCurrentUser(ref proxyConfig))
                {
                    return new IEProxyConfig()
                    {
                        Proxy = Marshal.PtrToStringUni(proxyConfig.Proxy),
                        ProxyBypass = Marshal.PtrToStringUni(proxyConfig.ProxyBypass),
                        AutoConfigUrl = Marshal.PtrToStringUni(proxyConfig.AutoConfigUrl),
                        AutoDetect = proxyConfig.AutoDetect
                    };
                }
            }
            finally
            {
                // The struct starts zeroed, so after a failure these pointers are zero, and
                // FreeHGlobal does nothing with zero.
                Marshal.FreeHGlobal(proxyConfig.Proxy);
                Marshal.FreeHGlobal(proxyConfig.ProxyBypass);
                Marshal.FreeHGlobal(proxyConfig.AutoConfigUrl);
            }
            return null;
        }

        /// <summary>
        /// A failed lookup reaches the caller only as a null proxyListString, because the bool
        /// result of the private helper is dropped.
        /// </summary>
        internal static void GetProxies(SafeInternetHandle session, string destination, bool autoDetect, string autoConfigUrl, out string proxyListString)
        {
            proxyListString = null;

            UnsafeNclNativeMethods.WinHttp.WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions =
                new UnsafeNclNativeMethods.WinHttp.WINHTTP_AUTOPROXY_OPTIONS();

            // This lets WinHTTP send the user's credentials if the server hosting the PAC file
            // asks for authentication.
            autoProxyOptions.AutoLogonIfChallenged = true;
            if (autoDetect)
            {
                autoProxyOptions.Flags |= UnsafeNclNativeMethods.WinHttp.AutoProxyFlags.AutoDetect;
                // Auto-detection looks for the PAC location through both DHCP and DNS A-record
                // lookups.
                autoProxyOptions.AutoDetectFlags = UnsafeNclNativeMethods.WinHttp.AutoDetectType.Dhcp |
                                                   UnsafeNclNativeMethods.WinHttp.AutoDetectType.DnsA;
            }

            // An empty or null URL adds no flag, so with autoDetect false as well, Flags stays
            // zero.
            if (!string.IsNullOrEmpty(autoConfigUrl))
            {
                autoProxyOptions.AutoConfigUrl = autoConfigUrl;
                autoProxyOptions.Flags |= UnsafeNclNativeMethods.WinHttp.AutoProxyFlags.AutoProxyConfigUrl;
            }

            WinHttpGetProxyForUrl(session, destination, ref autoProxyOptions, out proxyListString);
        }

        private static bool WinHttpGetProxyForUrl(SafeInternetHandle session, string destination, ref UnsafeNclNativeMethods.WinHttp.WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions, out string proxyListString)
        {
            proxyListString = null;
            bool r = false;

            UnsafeNclNativeMethods.WinHttp.WINHTTP_PROXY_INFO proxyInfo = new UnsafeNclNativeMethods.WinHttp.WINHTTP_PROXY_INFO();

            // This is Reliability code which prevents a ThreadAbortException from occurring during the pinvoke. 
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                r = UnsafeNclNativeMethods.WinHttp.WinHttpGetProxyForUrl(
                session,
                destination,
                 ref autoProxyOptions,
                out proxyInfo);
                if (r)
                {
                    // The proxy string is copied only on success; proxyBypass is freed but never
                    // read.
                    proxyListString = Marshal.PtrToStringUni(proxyInfo.Proxy);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(proxyInfo.Proxy);
                Marshal.FreeHGlobal(proxyInfo.ProxyBypass);
            }

            return r;
        }
    }
}
