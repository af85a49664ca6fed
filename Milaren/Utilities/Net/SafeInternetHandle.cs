using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace Milaren.Utilities.Net
{
    /// <summary>
    /// Owns a WinHTTP handle. base(true) marks it as owned, zero and minus one count as invalid,
    /// and any valid handle is closed on dispose or finalization.
    /// </summary>
    internal sealed class SafeInternetHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeInternetHandle() : base(true)
        {
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        protected override bool ReleaseHandle()
        {
            return UnsafeNclNativeMethods.WinHttp.WinHttpCloseHandle(handle);
        }
    }
}
