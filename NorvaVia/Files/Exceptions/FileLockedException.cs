/*
 * A file exception whose message is a resource format string filled in with the file name; the id
 * stays in FileId.
 */
using NorvaVia.Abstractions;

using Solnoto.Properties;

namespace Solnoto.Files.Exceptions
{
    class FileLockedException : MilarenFileExceptionBase
    {
        public FileLockedException(string fileId, string fileName)
            : base(fileId, fileName, string.Format(Resources.DownloadFileLockedMessageText, fileName))
        {
        }
    }
}
