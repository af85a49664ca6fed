/*
 * Exposes one read-only flag telling whether the platform is supported.
 */
namespace Solnoto.Util
{
    internal interface ITaskDialog
    {
        bool IsPlatformSupported { get; }
    }
}
