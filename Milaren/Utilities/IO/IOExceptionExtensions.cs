/*
 * Classifies an IOException by comparing its HResult with fixed codes for a full disk, an aborted
 * connection and a file in use. The HResult is read through reflection.
 */
using System.IO;
using System.Reflection;

namespace Milaren.Utilities.IO
{
    public static class IOExceptionExtensions
    {

        public static int GetHResult(this IOException ex)
        {
            // Both Public and NonPublic flags are passed, so the HResult property is found
            // whatever its visibility; the boxed value is then cast to int.
            return (int)typeof(IOException).GetProperty("HResult", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(ex, null);
        }
        /**
         * IOException handling https://msdn.microsoft.com/en-us/library/system.io.ioexception(v=vs.110).aspx#IOhandling
         * System error codes https://msdn.microsoft.com/en-us/library/windows/desktop/ms681382.aspx
         * 
         * - HResult 0x80070027 = -2147024857
         * - HResult 0x80070070 = -2147024784
         */
        public static bool IsDiskFullError(this IOException ex)
        {
            // Two codes count as disk full, and reflection runs again for each comparison.
            return ex.GetHResult() == -2147024857 || ex.GetHResult() == -2147024784;
        }

        public static bool IsConnectionAborted(this IOException ex)
        {
            return ex.GetHResult() == -2146232800;
        }

        public static bool IsFileInUse(this IOException ex)
        {
            return ex.GetHResult() == -2147024864;
        }

    }
}
