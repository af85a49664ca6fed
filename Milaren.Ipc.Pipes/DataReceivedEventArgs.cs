/*
 * Carries one complete received message to the DataReceived handlers of both PipeClient and
 * PipeServer.
 */
using System;

namespace Milaren.Ipc.Pipes
{
	/// <summary>Event arguments that are used by the DataReceived event.</summary>
    public class DataReceivedEventArgs : EventArgs
    {
		public DataReceivedEventArgs(byte[] data)
		{
			// Every message read arrives here as a fresh array from MemoryStream.ToArray.
			Data = data;
		}

        /// <summary>Gets the data that was received.</summary>
        public byte[] Data { get; private set; }
    }
}
