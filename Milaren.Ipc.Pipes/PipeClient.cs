/*
 * Connects to a named pipe on the local machine and can first check that the server process runs
 * in an expected session. After that, a long-running task reads messages and raises DataReceived
 * for each one. When the task ends, the client raises Disconnected if Disconnect cancelled the
 * token, and ServerDisconnected otherwise. Connect must run before Send or Disconnect, because it
 * creates the stream, the helper and the token source.
 */
using System;
using System.ComponentModel;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Diagnostics;
using Milaren.Utilities.Interop;

namespace Milaren.Ipc.Pipes
{
	/// <summary>Named pipe client does not support PIPE_ACCEPT_REMOTE_CLIENTS option.</summary>
	/// <remarks>See https://msdn.microsoft.com/en-us/library/windows/desktop/aa365788.aspx.</remarks>
	public class PipeClient
	{
		/// <summary>
		/// RaiseDisconnectedEvent reads this cancellation flag to tell a local Disconnect from a
		/// server-side end. The token passed to StartNew does not stop a read that is already
		/// running.
		/// </summary>
		System.Threading.CancellationTokenSource cancellationTokenSource;
		NamedPipeClientStream pipeClient;
		MessagePipeStreamHelper pipeClientHelper;
		string pipeName;

		public PipeClient(string pipeName)
		{
			this.pipeName = pipeName;
		}


		/// <summary>Raised when the client is connected to the server.</summary>
		public event EventHandler Connected;

		/// <summary>Raised when a message is received.</summary>
		public event EventHandler<DataReceivedEventArgs> DataReceived;

		/// <summary>Raised when the client has been disconnected from the server.</summary>
		public event EventHandler<AsyncCompletedEventArgs> Disconnected;

		/// <summary>Raised when the server has disconnected this client.</summary>
		public event EventHandler<AsyncCompletedEventArgs> ServerDisconnected;


		public void Connect(int timeout, int? serverSessionId = null)
		{
			pipeClient = CreatePipeClient();
			pipeClient.Connect(timeout);

			if (serverSessionId.HasValue)
			{
				uint serverId;
				// The server's process id is read from the connected pipe handle so that its
				// session can be looked up.
				if (!NativeMethods.GetNamedPipeServerProcessId(pipeClient.SafePipeHandle.DangerousGetHandle(), out serverId))
				{
					pipeClient.Close();
					throw new InvalidOperationException($"GetNamedPipeServerProcessId failed");
				}

				var processSessionId = Process.GetProcessById((int)serverId).SessionId;
				Solnoto.Logging.Log($"Connecting to process PID {serverId} running on session id {processSessionId}. Expected session id of the process: {serverSessionId}", Solnoto.Logging.LogLevel.Info);

				if (processSessionId != serverSessionId)
				{
					pipeClient.Close();
					throw new InvalidOperationException($"Server session invalid: expected {serverSessionId.Value}, got {processSessionId}");
				}
			}

			// Message read mode lets MessagePipeStreamHelper.Read rely on IsMessageComplete. The
			// mode can only be set once the pipe is connected.
			pipeClient.ReadMode = MessagePipeStreamHelper.TransmissionMode;
			pipeClientHelper = new MessagePipeStreamHelper(pipeClient);

			// Connected is raised on the caller's thread before the read task starts, so its
			// handlers run before any DataReceived.
			if (Connected != null)
				Connected(this, EventArgs.Empty);

			cancellationTokenSource = new System.Threading.CancellationTokenSource();

			// LongRunning gives the blocking read loop its own thread. ContinueWith runs whatever
			// the outcome, so a disconnect event follows every ended loop, including one ended by
			// an exception.
			Task.Factory.StartNew(Read, cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default)
				.ContinueWith(RaiseDisconnectedEvent);
		}

		public void Disconnect()
		{
			// Cancelling before closing means that when the broken read ends the task,
			// RaiseDisconnectedEvent sees the request and raises Disconnected rather than
			// ServerDisconnected.
			cancellationTokenSource.Cancel();
			pipeClient.Close();
		}

		public void Send(byte[] data)
		{
			pipeClientHelper.Write(data);
		}


		NamedPipeClientStream CreatePipeClient()
		{			
			return new NamedPipeClientStream
				(
					".", 
					pipeName, 
					PipeDirection.InOut, 
					PipeOptions.WriteThrough | PipeOptions.Asynchronous
				);
		}

		void Read()
		{
			while (pipeClient.IsConnected)
			{
				var data = pipeClientHelper.Read();
				// An empty message ends the loop the same way a disconnect does, including a
				// zero-length message sent on purpose.
				if (data.Length == 0)
				{
					break;
				}

				if (DataReceived != null)
					DataReceived(this, new DataReceivedEventArgs(data));
			}
			pipeClient.Close();
		}

		void RaiseDisconnectedEvent(Task completedTask)
		{
			AsyncCompletedEventArgs eventArgs;

			// A fault, such as a PipeDisconnectedException from the read, becomes the Error of the
			// event args; otherwise Error is null.
			if (completedTask.Status == TaskStatus.Faulted)
				eventArgs = new AsyncCompletedEventArgs(completedTask.Exception.InnerException, false, null);
			else
				eventArgs = new AsyncCompletedEventArgs(null, false, null);

			if (cancellationTokenSource.IsCancellationRequested)
			{
				if (Disconnected != null)
					Disconnected(this, eventArgs);
			}
			else
			{
				if (ServerDisconnected != null)
					ServerDisconnected(this, eventArgs);
			}
		}
	}
}
