/*
 * Base class for the file exceptions: it keeps the file id and name next to the message, and both
 * are set only in the constructor.
 */
using System;

namespace Solnoto.Files.Exceptions
{
    class MilarenFileExceptionBase : Exception
    {
        public string FileId { get; private set; }
        public string FileName { get; private set; }

        public MilarenFileExceptionBase(string fileId, string fileName, string message)
            : base(message)
        {
            FileId = fileId;
            FileName = fileName;
        }
    }
}
