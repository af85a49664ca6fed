/*
 * A file exception with a fixed English message that shows the file id in brackets; FileName is
 * still stored.
 */
using Solnoto.Properties;

namespace Solnoto.Files.Exceptions
{
    class FileObsoleteException : MilarenFileExceptionBase
    {
        public FileObsoleteException(string fileId, string fileName)
            : base(fileId, fileName, string.Format("The file [{0}] is obsolete. This may be because the file's name changed on Milaren.", fileId, fileName))
        {
        }
    }
}
