using Solnoto.Interop;
using System;

namespace Solnoto
{
    public class ForegroundFeature
    {
        public static void BringToForeground(IntPtr newForegroundWindowHandle)
        {
            // Get the foreground window
            IntPtr hFore = NativeMethods.GetForegroundWindow();

            // Get the thread proc ids
            int threadIdFore = NativeMethods.GetWindowThreadProcessId(hFore, IntPtr.Zero);
            int threadIdNew = NativeMethods.GetWindowThreadProcessId(newForegroundWindowHandle, IntPtr.Zero);

            // Skip the attach if the threads are the same
            if (threadIdFore != threadIdNew)
            {
                // Try to attach
                if (NativeMethods.AttachThreadInput(threadIdFore, threadIdNew, true))
                {
                    // Bring to foreground
                    NativeMethods.SetForegroundWindow(newForegroundWindowHandle);

                    // Detach
                    NativeMethods.AttachThreadInput(threadIdFore, threadIdNew, false);
                }
            }
            else
            {
                NativeMethods.SetForegroundWindow(newForegroundWindowHandle);
            }
        }
    }
}
