/*
 * A plain exception that carries only the message the caller passes in, with no file id or name.
 */
using System;

namespace Solnoto.Files.Exceptions
{
    class UnsupportedExtensionException : Exception
    {
        public UnsupportedExtensionException(string message) : base(message)
        {
        }
    }
}
