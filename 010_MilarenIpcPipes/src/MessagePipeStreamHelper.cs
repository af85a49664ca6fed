/*
 * Reads and writes whole messages on a message-mode pipe stream. Read gathers chunks until the
 * message is complete, and both Read and Write send IOException and ObjectDisposedException to
 * HandleException, which always throws a pipe exception.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace Milaren.Ipc.Pipes
{
	internal class MessagePipeStreamHelper
	{
		const int BUFFER_SIZE = 1024;

		PipeStream pipeStream;

		public MessagePipeStreamHelper(PipeStream pipeStream)
		{
			this.pipeStream = pipeStream;
		}

		public byte[] Read()
		{
			using (MemoryStream memoryStream = new MemoryStream(BUFFER_SIZE))
			{
				var buffer = new byte[BUFFER_SIZE];

				try
				{
					do
					{
						// A message longer than BUFFER_SIZE arrives over several reads. For
						// example, a 2500-byte message takes reads of 1024, 1024 and 452 bytes,
						// after which IsMessageComplete is true.
						var bytesRead = pipeStream.Read(buffer, 0, BUFFER_SIZE);
						// A zero-byte read stops the loop and returns an empty array, which both
						// callers treat as a disconnect.
						if (bytesRead == 0)
							break;
						memoryStream.Write(buffer, 0, bytesRead);
					}
					while (!pipeStream.IsMessageComplete);
				}
				catch (IOException ex)
				{
					HandleException(ex);
				}
				catch (ObjectDisposedException ex)
				{
					HandleException(ex);
				}

				return memoryStream.ToArray();
			}
		}

		public void Write(byte[] buffer)
		{
			try
			{
				pipeStream.Write(buffer, 0, buffer.Length);
			}
			catch (IOException ex)
			{
				HandleException(ex);
			}
			catch (ObjectDisposedException ex)
			{
				HandleException(ex);
			}
		}

		static void HandleException(IOException ex)
		{
			var errorCode = ex.GetHResult();

			const int ERROR_BROKEN_PIPE = -2147024787;
			const int ERROR_NO_DATA = -2147024664;
			const int ERROR_PIPE_NOT_CONNECTED = -2147024663;

			// Broken pipe, no data and not connected all mean the peer is gone, so they become
			// PipeDisconnectedException; any other code is kept in a PipeException.
			switch (errorCode)
			{
				case ERROR_BROKEN_PIPE:
				case ERROR_NO_DATA:
				case ERROR_PIPE_NOT_CONNECTED:
					throw new PipeDisconnectedException(ex);

				default:
					throw new PipeException(errorCode, ex.Message, ex);
			}
		}

		static void HandleException(ObjectDisposedException ex)
		{
			throw new PipeDisconnectedException(ex);
		}
	}
}
