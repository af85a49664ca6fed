/*
 * Declares an exception type that adds no state of its own; every constructor passes its arguments
 * unchanged to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Milaren.FileSharing.Providers.V2
{
    /// <summary>
    /// Exception thrown when a file session is in an invalid state.
    /// </summary>
    public class FileSessionInvalidStateException : Exception
    {
        public FileSessionInvalidStateException()
        {
        }

        public FileSessionInvalidStateException(string message) : base(message)
        {
        }

        public FileSessionInvalidStateException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by serialization to rebuild an instance, restoring only the base Exception data,
        /// since this type adds no fields.
        /// </summary>
        public FileSessionInvalidStateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
