/*
 * A file exception with a resource message naming the file; it is not
 * System.IO.FileNotFoundException, even though the short names match.
 */
using Solnoto.Properties;

namespace Solnoto.Files.Exceptions
{
    class FileNotFoundException : MilarenFileExceptionBase
    {
        public FileNotFoundException(string fileId, string fileName)
            : base(fileId, fileName, string.Format(Resources.DownloadFileNotFoundMessageText, fileName))
        {
        }
    }
}
