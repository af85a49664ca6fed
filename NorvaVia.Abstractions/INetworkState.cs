/*
 * Abstracts a single yes-or-no check for whether an internet connection is available.
 */
namespace NorvaVia.Abstractions
{
    public interface INetworkState
    {
        bool GetIsInternetConnectionAvailable();
    }
}
