/*
 * Starts a PipeServer and a PipeClient in one process on a unique pipe name. It checks that both
 * directions deliver messages longer than one buffer intact and in order. The server answers every
 * received message with the same 3000-byte reply, so two client sends yield two identical replies.
 * Blocking collections hand the received bytes from the pipe threads to the test thread.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Milaren.Ipc.Pipes;
using Xunit;

namespace Base.Tests
{
    public class PipeTests
    {
        [Fact]
        public void ServerAndClientExchangeMessagesLongerThanOneBuffer()
        {
            var pipeName = "base_tests_" + Guid.NewGuid().ToString("N");
            // 5000 bytes cycling through 0 to 255. toClient holds i*7 truncated to a byte; for
            // example, i = 40 gives 280, stored as 24.
            var toServer = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            var toClient = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            var serverReceived = new BlockingCollection<byte[]>();
            var clientReceived = new BlockingCollection<byte[]>();

            // Access rules as the NorvaVia pipe server starter sets them.
            var pipeSecurity = new PipeSecurity();
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            var server = new PipeServer(pipeName, pipeSecurity);
            server.DataReceived += (s, e) => { serverReceived.Add(e.Data); server.Send(toClient); };
            server.Start();

            var client = new PipeClient(pipeName);
            client.DataReceived += (s, e) => clientReceived.Add(e.Data);
            // The session check reads the server's process id from the connected pipe.
            client.Connect(5000, Process.GetCurrentProcess().SessionId);
            client.Send(toServer);
            client.Send(new byte[] { 1, 2, 3 });

            // TryTake gives up after ten seconds and returns false, so a lost message fails the
            // test instead of hanging it.
            Assert.True(serverReceived.TryTake(out var first, 10000));
            Assert.Equal(toServer, first);
            Assert.True(serverReceived.TryTake(out var second, 10000));
            Assert.Equal(new byte[] { 1, 2, 3 }, second);
            Assert.True(clientReceived.TryTake(out var reply, 10000));
            Assert.Equal(toClient, reply);
            Assert.True(clientReceived.TryTake(out reply, 10000));
            Assert.Equal(toClient, reply);

            client.Disconnect();
            server.Stop();
        }
    }
}
