/*
 * An exception with no message or data, so callers can tell it apart only by its type.
 */
using System;

namespace Solnoto.Files.Exceptions
{
    public class ConsentNotGrantedException : Exception
    {
        public ConsentNotGrantedException()
        {
        }
    }
}
