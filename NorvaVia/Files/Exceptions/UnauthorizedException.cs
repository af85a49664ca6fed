/*
 * A file exception whose message is a resource format string filled in with the file name; the id
 * goes to FileId.
 */
using Solnoto.Properties;

namespace Solnoto.Files.Exceptions
{
    class UnauthorizedException : MilarenFileExceptionBase
    {
        public UnauthorizedException(string fileId, string fileName)
            : base(fileId, fileName, string.Format(Resources.DownloadUnauthorizedMessageText, fileName))
        {
        }
    }
}
