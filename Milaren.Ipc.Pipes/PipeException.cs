/*
 * Wraps a pipe failure together with the numeric error code that caused it, which callers read
 * from NativeErrorCode.
 */
using System;

namespace Milaren.Ipc.Pipes
{
	/// <summary>Exception that is thrown when a pipe error has occurred.</summary>
    public class PipeException : Exception
    {
        public PipeException(int error, string message, Exception innerException)
            : base(message, innerException)
        {
            // For failures raised by MessagePipeStreamHelper, this is the HResult taken from the
            // IOException.
            NativeErrorCode = error;
        }

		/// <summary>Gets the native error code.</summary>
        public int NativeErrorCode { get; private set; }
    }
}
