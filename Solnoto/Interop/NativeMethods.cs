using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Solnoto.Interop
{
    // See http://www.pinvoke.net/default.aspx/Enums/ASSOCSTR.html
    public enum ASSOCSTR : uint
    {
        ASSOCSTR_NONE = 0,
        ASSOCSTR_COMMAND,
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
        ASSOCSTR_PROGID,
        ASSOCSTR_APPID,
        ASSOCSTR_APPPUBLISHER,
        ASSOCSTR_APPICONREFERENCE,
        ASSOCSTR_MAX
    }

    // See http://www.pinvoke.net/default.aspx/Enums/ASSOCF.html
    [Flags]
    public enum ASSOCF
    {
        ASSOCF_NONE = 0x00000000,
        ASSOCF_INIT_NOREMAPCLSID = 0x00000001,
        ASSOCF_INIT_BYEXENAME = 0x00000002,
        ASSOCF_OPEN_BYEXENAME = 0x00000002,
        ASSOCF_INIT_DEFAULTTOSTAR = 0x00000004,
        ASSOCF_INIT_DEFAULTTOFOLDER = 0x00000008,
        ASSOCF_NOUSERSETTINGS = 0x00000010,
        ASSOCF_NOTRUNCATE = 0x00000020,
        ASSOCF_VERIFY = 0x00000040,
        ASSOCF_REMAPRUNDLL = 0x00000080,
        ASSOCF_NOFIXUPS = 0x00000100,
        ASSOCF_IGNOREBASECLASS = 0x00000200,
        ASSOCF_INIT_IGNOREUNKNOWN = 0x00000400,
        ASSOCF_INIT_FIXED_PROGID = 0x00000800,
        ASSOCF_IS_PROTOCOL = 0x00001000,
        ASSOCF_INIT_FOR_FILE = 0x00002000
    }
    
    // https://stackoverflow.com/questions/40119648/call-extern-method-from-another-classs-another-static-method
    public static class ExternDll
    {
        public const string Shlwapi = "shlwapi.dll";
        public const string User32 = "user32.dll";
    }

    public static class NativeMethods
    {
        // See http://msdn.microsoft.com/en-us/library/bb773267(VS.85).aspx
        // See http://www.pinvoke.net/default.aspx/shlwapi/AssocQueryString.html
        [DllImport(ExternDll.Shlwapi, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int AssocQueryString(ASSOCF flags, ASSOCSTR str,
            string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, [In][Out] ref uint pcchOut);

        // See http://msdn.microsoft.com/en-us/library/ms633539(VS.85).aspx
        //
        // The AttachThreadInput function attaches the input processing mechanism of one thread to that of
        // another thread.
        [DllImport(ExternDll.User32, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, PreserveSig = true)]
        public static extern bool AttachThreadInput(
            int idAttach, // ID of thread to attach
            int idAttachTo, // ID of thread to attach to
            bool fAttach // attach or detach
        );

        // See http://msdn.microsoft.com/en-us/library/ms633505
        //
        // The GetForegroundWindow function returns a handle to the foreground window (the window with which
        // the user is currently working).
        [DllImport(ExternDll.User32, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = false, PreserveSig = true)]
        public static extern IntPtr GetForegroundWindow();

        // See http://msdn.microsoft.com/en-us/library/ms633522
        //
        // The GetWindowThreadProcessId function retrieves the identifier of the thread that created the
        // specified window and, optionally, the identifier of the process that created the window.
        [DllImport(ExternDll.User32, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowThreadProcessId(
             IntPtr hWnd, // handle to window
             IntPtr lpdwProcessId // process identifier
        );

        // See http://msdn.microsoft.com/en-us/library/ms633539(VS.85).aspx
        //
        // The SetForegroundWindow function puts the thread that created the specified window into the
        // foreground and activates the window.
        [DllImport(ExternDll.User32, ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = false, PreserveSig = true)]
        public static extern bool SetForegroundWindow(
            IntPtr hWnd // handle to window
        );
    }
}
