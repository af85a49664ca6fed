/*
 * A file exception that uses its resource message as is, with no name or id inserted; both stay on
 * the properties.
 */
using Solnoto.Properties;

namespace Solnoto.Files.Exceptions
{
    class InsufficientPermissionsException : MilarenFileExceptionBase
    {
        public InsufficientPermissionsException(string fileId, string fileName)
            : base(fileId, fileName, Resources.DownloadInsufficientPermissionsMessageText)
        {
        }
    }
}
