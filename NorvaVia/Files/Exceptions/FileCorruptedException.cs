/*
 * A file exception with a fixed English message that names the file id, not the file name.
 */
namespace Solnoto.Files.Exceptions
{
    class FileCorruptedException : MilarenFileExceptionBase
    {
        public FileCorruptedException(string fileId, string fileName)
            : base(fileId, fileName, "The file " + fileId + " was downloaded but is corrupted")
        {
        }
    }
}
