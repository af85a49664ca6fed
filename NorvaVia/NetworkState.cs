/*
 * Passes the internet availability check to the static connectivity utility so it can be injected.
 */
using NorvaVia.Abstractions;

namespace Solnoto
{
    internal class NetworkState : INetworkState
    {

        public bool GetIsInternetConnectionAvailable()
        {
            return global::Milaren.Utilities.Connectivity.NetworkState.GetIsInternetConnectionAvailable();
        }
    }
}
