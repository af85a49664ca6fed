/*
 * Opens a downloaded cloud file in the application the system associates with it.
 */
using System;
using System.Diagnostics;

namespace Solnoto.App
{
    class LaunchEditor : ILaunchEditor
    {
        public void Editor(string fileName, string fileID)
        {
            Logging.Info("[{0}] Opening {1} in its default application", fileID, fileName);
            // Mono's shell execute gives up on a document before it runs xdg-open, so off Windows the
            // desktop's opener is run directly.
            Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new ProcessStartInfo(fileName) { UseShellExecute = true }
                : new ProcessStartInfo("xdg-open", "\"" + fileName + "\"") { UseShellExecute = false });
        }
    }
}
