/*
 * Holds the user's proxy settings: auto-detect flag, auto-config script address, and proxy and
 * bypass lists.
 */
namespace Milaren.Utilities.Net
{
    internal sealed class IEProxyConfig
    {
        public bool AutoDetect = false;
        public string? AutoConfigUrl = null;
        public string? Proxy = null;
        public string? ProxyBypass = null;
        public IEProxyConfig() { }
    }
}
