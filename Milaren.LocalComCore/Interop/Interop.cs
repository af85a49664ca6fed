/*
 * Wraps two Win32 calls behind static methods. SetImportDllDirectory hands a path straight to
 * SetDllDirectoryW. VerifyEmbeddedSignature copies a file-info structure into CoTaskMem memory and
 * points a WinTrustData at it. It then asks WinVerifyTrust to run the generic verify action on
 * that file. The two private classes mirror the native structures field by field in sequential
 * layout, so their field order and types must match the native definitions.
 */
using System;
using System.Runtime.InteropServices;

namespace Milaren.LocalComCore.Interop
{
    /// <summary>
    /// The Windows calls the service makes at start: the DLL search path and the embedded
    /// (Authenticode) signature of a file.
    /// </summary>
    public static class Interop
    {
        /// <summary>
        /// Action id passed to every WinVerifyTrust call made here.
        /// </summary>
        private static readonly Guid WinTrustActionGenericVerifyV2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        /// <summary>
        /// Returns the API's success flag. SetLastError is set on the import, so after a false
        /// result the Win32 error can be read with Marshal.GetLastWin32Error.
        /// </summary>
        public static bool SetImportDllDirectory(string path)
        {
            return SetDllDirectory(path);
        }

        /// <summary>
        /// Returns true only for the Success result; every other result yields false. The unmanaged
        /// buffer is freed in finally even if marshalling or the call throws.
        /// </summary>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            var fileInfo = new WinTrustFileInfo { FilePath = fileName };
            var fileInfoPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                // fDeleteOld is false because the buffer is freshly allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
                var data = new WinTrustData { FileInfoPointer = fileInfoPointer };
                // A window handle of -1 is passed rather than a real window, so no window is given
                // for user interaction.
                var result = WinVerifyTrust(new IntPtr(-1), WinTrustActionGenericVerifyV2, data);
                return result == WinVerifyTrustResult.Success;
            }
            finally
            {
                Marshal.FreeCoTaskMem(fileInfoPointer);
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectoryW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string path);

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern WinVerifyTrustResult WinVerifyTrust(
            [In] IntPtr hwnd,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid actionId,
            [In] WinTrustData data);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            /// <summary>
            /// The size is taken from the managed layout so the native side receives the
            /// structure's real length.
            /// </summary>
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            [MarshalAs(UnmanagedType.LPWStr)]
            public string FilePath;
            public IntPtr FileHandle = IntPtr.Zero;
            public IntPtr KnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustData
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr PolicyCallbackData = IntPtr.Zero;
            public IntPtr SIPClientData = IntPtr.Zero;
            public WinTrustDataUIChoice UIChoice = WinTrustDataUIChoice.None;
            public WinTrustDataRevocationChecks RevocationChecks = WinTrustDataRevocationChecks.None;
            public WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;
            public IntPtr FileInfoPointer;
            public WinTrustDataStateAction StateAction = WinTrustDataStateAction.Ignore;
            public IntPtr StateData = IntPtr.Zero;
            public IntPtr URLReference = IntPtr.Zero;
            public WinTrustDataProvFlags ProvFlags = WinTrustDataProvFlags.RevocationCheckChainExcludeRoot;
            public WinTrustDataUIContext UIContext = WinTrustDataUIContext.Execute;
        }
    }
}
