/*
 * Reads and writes whole messages on a message-mode pipe stream. Read gathers chunks until the
 * message is complete, and both Read and Write send IOException and ObjectDisposedException to
 * HandleException, which always throws a pipe exception.
 * Where message mode is not supported (Mono off Windows), both ends use byte mode and each message
 * is framed with a 4-byte little-endian length prefix.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace Milaren.Ipc.Pipes
{
	internal class MessagePipeStreamHelper
	{
		const int BUFFER_SIZE = 1024;

		/// <summary>Message mode where the platform supports it (Windows), byte mode with length-prefix framing elsewhere.</summary>
		internal static readonly PipeTransmissionMode TransmissionMode =
			Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte;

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
					if (TransmissionMode == PipeTransmissionMode.Byte)
						return ReadFramed(memoryStream, buffer);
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
				if (TransmissionMode == PipeTransmissionMode.Byte)
				{
					var framed = new byte[4 + buffer.Length];
					BitConverter.GetBytes(buffer.Length).CopyTo(framed, 0);
					buffer.CopyTo(framed, 4);
					buffer = framed;
				}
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

		/// <summary>Reads one length-prefixed message; an end of stream before it returns an empty array.</summary>
		byte[] ReadFramed(MemoryStream memoryStream, byte[] buffer)
		{
			if (!ReadExactly(buffer, 4))
				return new byte[0];
			var remaining = BitConverter.ToInt32(buffer, 0);
			while (remaining > 0)
			{
				var chunk = Math.Min(remaining, BUFFER_SIZE);
				if (!ReadExactly(buffer, chunk))
					return new byte[0];
				memoryStream.Write(buffer, 0, chunk);
				remaining -= chunk;
			}
			return memoryStream.ToArray();
		}

		bool ReadExactly(byte[] buffer, int count)
		{
			for (var offset = 0; offset < count; )
			{
				var bytesRead = pipeStream.Read(buffer, offset, count - offset);
				if (bytesRead == 0)
					return false;
				offset += bytesRead;
			}
			return true;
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
