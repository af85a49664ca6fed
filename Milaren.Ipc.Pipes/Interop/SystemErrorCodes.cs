/*
 * Names the error codes, in the form GetHResult returns, that mark a pipe whose other end is gone.
 */
namespace Milaren.Ipc.Pipes.Interop
{
    internal static class SystemErrorCodes
    {
        internal const int ERROR_BROKEN_PIPE = -2147024787;
        internal const int ERROR_NO_DATA = -2147024664;
        internal const int ERROR_PIPE_NOT_CONNECTED = -2147024663;
    }
}
