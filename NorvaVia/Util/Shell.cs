using System;
using System.Diagnostics;

namespace Solnoto.Util
{
    /// <summary>
    /// Opens a file or folder with the shell, as Process.Start(path) does on Windows. Mono 6.8 off Windows
    /// finds xdg-open for such a path but never runs it, so there xdg-open is started directly.
    /// </summary>
    internal static class Shell
    {
        public static void Open(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start(path);
            else
                Process.Start("xdg-open", "\"" + path + "\"");
        }
    }
}
