/*
 * Manages synced files: launches an editor from a request, reports the pending upload count and
 * signals when every pending change has been handled.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Solnoto.Files
{
    interface IMilarenFileManager
    {
        event EventHandler AllPendingChangesHandled;
        void Initialize();
        void LaunchEditorForFile(JObject request);
        int GetPendingUploadsQty();
    }
}
