/*
 * Native library names shared by the DllImport declarations in NativeMethods.
 */
namespace Solnoto.Interop
{
    public static class ExternDll
    {
        public const string Shlwapi = "shlwapi.dll";
        public const string User32 = "user32.dll";
    }
}
