/*
 * Event data carrying one synced file, raised once a resumed download has finished and its editor
 * was launched.
 */
using System;

namespace Solnoto.Files
{
    internal class FileDownloadEventArgs : EventArgs
    {
        internal FileDownloadEventArgs(ISyncedFile file)
        {
            File = file;
        }

        internal ISyncedFile File
        {
            get;
            private set;
        }
    }
}
