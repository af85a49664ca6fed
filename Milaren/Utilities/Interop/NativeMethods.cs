/*
 * Declares Win32 calls for fetching shell stock icons, reading and changing a window's style bits,
 * freeing icons and finding the process that serves a named pipe.
 */
using System;
using System.Runtime.InteropServices;

namespace Milaren.Utilities.Interop
{
    public static class NativeMethods
    {
        public const uint SIID_WARNING = 78;
        public const uint SIID_INFO = 79;
        public const uint SIID_ERROR = 80;

        /// <summary>
        /// Index for GetWindowLong/SetWindowLong that selects the window style; clearing WS_SYSMENU
        /// from that value drops the title bar's system menu.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_SYSMENU = 0x80000;

        public enum SHSTOCKICONID : uint
        {
        }

        [Flags]
        public enum SHGSI : uint
        {
            SHGSI_ICON = 0x000000100,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            /// <summary>
            /// Must be set to the struct's marshalled size before SHGetStockIconInfo is called.
            /// </summary>
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        /// <summary>
        /// Returns an HRESULT, 0 on success; with SHGSI_ICON the icon in hIcon belongs to the
        /// caller, who frees it with DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetNamedPipeServerProcessId(IntPtr Pipe, out uint ServerProcessId);
    }
}
