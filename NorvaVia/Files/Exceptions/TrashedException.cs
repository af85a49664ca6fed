/*
 * A file exception whose message is a resource format string filled in with the file name.
 */
using Solnoto.Properties;

namespace Solnoto.Files.Exceptions
{
    class TrashedException : MilarenFileExceptionBase
    {
        public TrashedException(string fileId, string fileName)
            : base(fileId, fileName, string.Format(Resources.DownloadTrashedMessageText, fileName))
        {
        }
    }
}
