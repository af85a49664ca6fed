/*
 * Platform-invoke declarations for Windows shell file-association queries and for
 * foreground-window handling in user32.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Solnoto.Interop
{
    public enum ASSOCSTR
    {
        /// <summary>
        /// The values start at 1 and the rest count up from there, so ASSOCSTR_EXECUTABLE is 2 and
        /// ASSOCSTR_FRIENDLYAPPNAME is 4. The order must match the Windows header, because
        /// inserting or reordering a member shifts every later value.
        /// </summary>
        ASSOCSTR_COMMAND = 1,
        ASSOCSTR_EXECUTABLE,
        ASSOCSTR_FRIENDLYDOCNAME,
        ASSOCSTR_FRIENDLYAPPNAME,
        ASSOCSTR_NOOPEN,
        ASSOCSTR_SHELLNEWVALUE,
        ASSOCSTR_DDECOMMAND,
        ASSOCSTR_DDEIFEXEC,
        ASSOCSTR_DDEAPPLICATION,
        ASSOCSTR_DDETOPIC,
        ASSOCSTR_INFOTIP,
        ASSOCSTR_QUICKTIP,
        ASSOCSTR_TILEINFO,
        ASSOCSTR_CONTENTTYPE,
        ASSOCSTR_DEFAULTICON,
        ASSOCSTR_SHELLEXTENSION,
        ASSOCSTR_DROPTARGET,
        ASSOCSTR_DELEGATEEXECUTE,
        ASSOCSTR_SUPPORTED_URI_PROTOCOLS,
        ASSOCSTR_MAX
    }

    /// <summary>
    /// A bit-flag set meant to be combined with |. ASSOCF_INIT_BYEXENAME and ASSOCF_OPEN_BYEXENAME
    /// share 0x2, so they are the same flag.
    /// </summary>
    [Flags]
    public enum ASSOCF
    {
        ASSOCF_NONE = 0,
        ASSOCF_INIT_NOREMAPCLSID = 0x1,
        ASSOCF_INIT_BYEXENAME = 0x2,
        ASSOCF_OPEN_BYEXENAME = 0x2,
        ASSOCF_INIT_DEFAULTTOSTAR = 0x4,
        ASSOCF_INIT_DEFAULTTOFOLDER = 0x8,
        ASSOCF_NOUSERSETTINGS = 0x10,
        ASSOCF_NOTRUNCATE = 0x20,
        ASSOCF_VERIFY = 0x40,
        ASSOCF_REMAPRUNDLL = 0x80,
        ASSOCF_NOFIXUPS = 0x100,
        ASSOCF_IGNOREBASECLASS = 0x200,
        ASSOCF_INIT_IGNOREUNKNOWN = 0x400,
        ASSOCF_INIT_FIXED_PROGID = 0x800,
        ASSOCF_IS_PROTOCOL = 0x1000,
        ASSOCF_INIT_FOR_FILE = 0x2000
    }

    public static class NativeMethods
    {
        /// <summary>
        /// The caller passes a StringBuilder with spare capacity and pcchOut set to that capacity
        /// in characters. On return, pcchOut holds the length written or needed. The int result is
        /// an HRESULT, where 0 means success.
        /// </summary>
        [DllImport(ExternDll.Shlwapi, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int AssocQueryString(ASSOCF flags, ASSOCSTR str, string pszAssoc, string pszExtra,
            [Out] StringBuilder pszOut, [In][Out] ref uint pcchOut);

        /// <summary>
        /// Joins (true) or detaches (false) the input processing of two threads, given their thread
        /// IDs, such as those GetWindowThreadProcessId returns.
        /// </summary>
        [DllImport(ExternDll.User32, CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = true)]
        public static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

        [DllImport(ExternDll.User32, CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// The process-ID pointer is an IntPtr, so IntPtr.Zero can be passed when only the returned
        /// thread ID is wanted.
        /// </summary>
        [DllImport(ExternDll.User32, CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = true)]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        /// <summary>
        /// Returns false when Windows does not allow the window to come to the foreground.
        /// </summary>
        [DllImport(ExternDll.User32, CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
