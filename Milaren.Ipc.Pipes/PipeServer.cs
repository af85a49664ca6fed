/*
 * Serves one client at a time on a named message-mode pipe. A long-running task loops: it creates
 * a single-instance server stream, waits for a client, reads that client's messages, then disposes
 * the stream and starts over. Messages raise DataReceived, and connects and disconnects raise
 * ClientConnected and ClientDisconnected. The loop runs while waitForConnection is true, and
 * Stopped is raised once the task ends, carrying any exception that ended it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace Milaren.Ipc.Pipes
{
	/// <summary>Named pipe server only supports 1 simultaneous client. However, it accepts remote clients as well. See different named pipe server implementation if this is not desired.</summary>
	/// <remarks>See https://msdn.microsoft.com/en-us/library/windows/desktop/aa365788.aspx.</remarks>
	public class PipeServer
	{
		NamedPipeServerStream pipeServer;
		MessagePipeStreamHelper pipeServerHelper;
		/// <summary>
		/// Start sets this flag and Stop clears it from another thread; StartCore checks it before
		/// each new stream is created.
		/// </summary>
		bool waitForConnection;


		public PipeServer(string pipeName, PipeSecurity pipeSecurity = null)
		{
			PipeName = pipeName;
			PipeSecurity = pipeSecurity;
		}


		/// <summary>Raised when a client connects to the server.</summary>
		public event EventHandler ClientConnected;

		/// <summary>Raised when a client disconnects from the server.</summary>
		public event EventHandler ClientDisconnected;

		/// <summary>Raised when a message is received from the client.</summary>
		public event EventHandler<DataReceivedEventArgs> DataReceived;

		/// <summary>Raised when communication with the client stopped.</summary>
		public event EventHandler<AsyncCompletedEventArgs> Stopped;


		/// <summary>Gets the pipe name that was used when the server was created. Use this to get the proper pipe name that must be used on the clients.</summary>
		public string PipeName { get; private set; }

		/// <summary>Gets the security settings used on the pipe.</summary>
		public PipeSecurity PipeSecurity { get; private set; }


		/// <summary>Disconnects from the currently connected client. Raises the ClientDisconnected event when finished.</summary>
		public void Disconnect()
		{
			// ClientDisconnected is raised here directly on the caller's thread, not by the read
			// loop.
			pipeServer.Disconnect();
			RaiseClientDisconnectedEvent();
		}

		/// <summary>Sends a message to the client.</summary>
		public void Send(byte[] data)
		{
			pipeServerHelper.Write(data);
		}

		/// <summary>Start the Windows named pipe server.</summary>
		public void Start()
		{
			waitForConnection = true;

			Task.Factory.StartNew(StartCore, TaskCreationOptions.LongRunning)
				.ContinueWith(RaiseStoppedEvent);
		}

		public void Stop()
		{
			waitForConnection = false;
			// The flag is cleared first so that, once the blocked wait or read on the closed
			// stream returns, StartCore does not begin another pass.
			pipeServer.Close();
		}


		NamedPipeServerStream CreatePipeServer()
		{
			return new NamedPipeServerStream
			(
				PipeName,                                           // pipeName
				PipeDirection.InOut,                                // direction
				1,                                                  // maxNumberOfServerInstances
				MessagePipeStreamHelper.TransmissionMode,           // transmissionMode
				PipeOptions.WriteThrough | PipeOptions.Asynchronous,// options. Specify WriteThrough for Message transmission mode.
				0,                                                  // inBufferSize
				0,                                                  // outBufferSize
				Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeSecurity : null // security settings (Mono off Windows has no pipe ACLs)
			);
		}

		void StartCore()
		{
			while (waitForConnection)
			{
				// The field and the local refer to the same stream. The using block disposes it at
				// the end of each pass, so every pass gets a fresh instance.
				using (var server = pipeServer = CreatePipeServer())
				{
					// Stop may have closed the previous stream just before this one was created.
					if (!waitForConnection)
						break;
					// A false result means a broken pipe during the wait: reading is skipped, the
					// stream is disposed, and the loop tries again while waitForConnection holds.
					if (WaitForConnection())
					{
						pipeServerHelper = new MessagePipeStreamHelper(pipeServer);
						Read();
					}
					else
					{
						continue;
					}
				}
			}
		}

		bool WaitForConnection()
		{
			try
			{
				pipeServer.WaitForConnection();
			}
			catch (IOException ex)
			{
				const int ERROR_BROKEN_PIPE = -2147024787;

				var errorCode = ex.GetHResult();
				// Only a broken pipe during the wait counts as a miss to retry. Any other
				// IOException is rethrown, ends StartCore and reaches Stopped as the task's fault.
				if (errorCode == ERROR_BROKEN_PIPE)
				{
					return false;
				}

				throw;
			}

			if (ClientConnected != null)
				ClientConnected(this, EventArgs.Empty);

			return true;
		}

		void RaiseClientDisconnectedEvent()
		{
			if (ClientDisconnected != null)
				ClientDisconnected(this, EventArgs.Empty);
		}

		void RaiseStoppedEvent(Task completedTask)
		{
			if (Stopped != null)
			{
				// The first inner exception of the task's AggregateException becomes the Error of
				// the event args.
				if (completedTask.Status == TaskStatus.Faulted)
					Stopped(this, new AsyncCompletedEventArgs(completedTask.Exception.InnerException, false, null));
				else
					Stopped(this, new AsyncCompletedEventArgs(null, false, null));
			}
		}

		void Read()
		{
			while (pipeServer.IsConnected)
			{
				var data = pipeServerHelper.Read();
				// A zero-length read means the client closed, so ClientDisconnected is raised and
				// StartCore moves on to wait for the next client. If the read fails instead, the
				// helper's exception ends StartCore entirely, and Stopped is raised rather than
				// ClientDisconnected.
				if (data.Length == 0)
				{
					RaiseClientDisconnectedEvent();
					break;
				}

				if (DataReceived != null)
					DataReceived(this, new DataReceivedEventArgs(data));
			}
		}
	}
}
