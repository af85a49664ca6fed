/*
 * Signals that a pipe read or write failed because the other end is gone or the stream was
 * disposed.
 */
using System;
using Milaren.Ipc.Pipes.Interop;

namespace Milaren.Ipc.Pipes
{
	/// <summary>Exception that is thrown to indicate that the pipe is being closed.</summary>
    public class PipeDisconnectedException : PipeException
    {
		/// <summary>
		/// NativeErrorCode is always ERROR_NO_DATA here, whatever error the inner exception
		/// carried.
		/// </summary>
		public PipeDisconnectedException(Exception innerException)
			: base(SystemErrorCodes.ERROR_NO_DATA, "The pipe is being closed.", innerException)
        { }
    }
}
