/*
 * Declares the WinHTTP calls and structures for finding which proxy a URL should use, either from
 * the current user's proxy settings or by automatic discovery. SetLastError lets failures be read
 * through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace Milaren.Utilities.Net
{
    internal static class UnsafeNclNativeMethods
    {
        internal static class WinHttp
        {
            internal enum AccessType
            {
                DefaultProxy = 0,
            }

            [Flags]
            internal enum AutoProxyFlags
            {
                AutoDetect = 0x00000001,
                AutoProxyConfigUrl = 0x00000002,
            }

            [Flags]
            internal enum AutoDetectType
            {
                Dhcp = 0x00000001,
                DnsA = 0x00000002,
            }

            /// <summary>
            /// Filled by WinHttpGetIEProxyConfigForCurrentUser; each IntPtr, when not zero, points
            /// to a Unicode string that the caller frees with GlobalFree.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG
            {
                public bool AutoDetect;
                public IntPtr AutoConfigUrl;
                public IntPtr Proxy;
                public IntPtr ProxyBypass;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct WINHTTP_AUTOPROXY_OPTIONS
            {
                /// <summary>
                /// AutoDetect uses AutoDetectFlags (DHCP, DNS or both); AutoProxyConfigUrl uses the
                /// script address in AutoConfigUrl; both may be combined.
                /// </summary>
                public AutoProxyFlags Flags;
                public AutoDetectType AutoDetectFlags;
                [MarshalAs(UnmanagedType.LPWStr)]
                public string AutoConfigUrl;
                /// <summary>
                /// Reserved; being private, they stay zero.
                /// </summary>
                private IntPtr lpvReserved;
                private int dwReserved;
                public bool AutoLogonIfChallenged;
            }

            /// <summary>
            /// Output of WinHttpGetProxyForUrl; Proxy and ProxyBypass are Unicode strings the
            /// caller frees with GlobalFree.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct WINHTTP_PROXY_INFO
            {
                public AccessType AccessType;
                public IntPtr Proxy;
                public IntPtr ProxyBypass;
            }

            [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern SafeInternetHandle WinHttpOpen(string userAgent, AccessType accessType, string proxyName, string proxyBypass, int dwFlags);

            /// <summary>
            /// Takes the raw handle value.
            /// </summary>
            [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool WinHttpCloseHandle(IntPtr httpSession);

            /// <summary>
            /// Returns false when no proxy could be worked out for the URL; the session must come
            /// from WinHttpOpen.
            /// </summary>
            [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool WinHttpGetProxyForUrl(SafeInternetHandle session, string url, [In] ref WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions, out WINHTTP_PROXY_INFO proxyInfo);

            [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG proxyConfig);
        }
    }
}
