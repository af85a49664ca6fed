/*
 * Opens a downloaded cloud file in the application the system associates with it.
 */
using Solnoto.Util;

namespace Solnoto.App
{
    class LaunchEditor : ILaunchEditor
    {
        public void Editor(string fileName, string fileID)
        {
            Logging.Info("[{0}] Opening {1} in its default application", fileID, fileName);
            Shell.Open(fileName);
        }
    }
}
