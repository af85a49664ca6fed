/*
 * Plain exception with no extra state, offering the three usual Exception constructors for a bare,
 * messaged or wrapped error.
 */
using System;

namespace Milaren.LocalComCore
{
    public class CannotRunServerException : Exception
    {
        public CannotRunServerException()
        {
        }

        public CannotRunServerException(string message) : base(message)
        {
        }

        public CannotRunServerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
