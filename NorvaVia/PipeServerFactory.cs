/*
 * Creates named pipe servers that pass each UTF-8 message to the shared IMilarenMessageHandler and
 * send back its reply as UTF-8. Each message is handled to completion and the client is then
 * disconnected, so one connection carries one request and one response. A server that stops with
 * an error is restarted once from its Stopped handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using Solnoto.Commands;
using NorvaVia.Abstractions;
using Milaren.Ipc.Pipes;
using Milaren.Utilities.Util;

namespace Solnoto
{
    internal class PipeServerFactory : IPipeServerFactory
    {
        public PipeServerFactory(IMilarenMessageHandler milarenCommandHandler)
        {
            this.milarenCommandHandler = milarenCommandHandler;
        }

        public PipeServer Create(string pipeName, PipeSecurity pipeSecurity)
        {
            // The same three handlers serve every server this factory creates, and they get the
            // server back from the sender argument.
            var server = new PipeServer(pipeName, pipeSecurity);
            server.ClientConnected += this.Server_ClientConnected;
            server.DataReceived += this.Server_DataReceived;
            server.Stopped += this.Server_Stopped;

            return server;
        }

        private readonly IMilarenMessageHandler milarenCommandHandler;

        private void Server_ClientConnected(object sender, EventArgs e)
        {
            Logging.Log("Pipe connected", Logging.LogLevel.Info);
        }

        private void Server_DataReceived(object sender, global::Milaren.Ipc.Pipes.DataReceivedEventArgs e)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            string input = Encoding.UTF8.GetString(e.Data);
            // Only this transformed copy is logged; the handler still receives the raw input.
            var obfuscatedInput = SecurityUtils.Obfuscate(input);

            var senderPipeServer = (PipeServer) sender;
            Logging.Log(string.Format("PipeServer - Received message through {0}: {1}", senderPipeServer.PipeName,
                obfuscatedInput));

            try
            {
                Stopwatch handleStopWatch = new Stopwatch();
                handleStopWatch.Start();
                // If Handle throws, the finally block still disconnects the client, the exception
                // leaves the event handler, and the closing log lines below are skipped.
                var output = this.milarenCommandHandler.Handle(input);
                handleStopWatch.Stop();
                Logging.Log("Elapsed time for handle message: " + handleStopWatch.Elapsed.TotalMilliseconds);
                try
                {
                    Stopwatch sendStopWatch = new Stopwatch();
                    sendStopWatch.Start();
                    // Send failures are caught below and only logged, so the disconnect and the
                    // timing logs still run.
                    senderPipeServer.Send(Encoding.UTF8.GetBytes(output));
                    sendStopWatch.Stop();
                    Logging.Log("Elapsed time for send message: " + sendStopWatch.Elapsed.TotalMilliseconds);
                }
                catch (PipeDisconnectedException)
                {
                    Logging.Log("Pipe server - Client disconnected");
                }
                catch (PipeException ex)
                {
                    Logging.LogException(ex, Logging.GetModuleAndMethodName());
                }
            }
            finally
            {
                // Runs whether handling succeeded, threw, or the reply could not be sent.
                senderPipeServer.Disconnect();
            }

            Logging.Log("Closed Pipe", Logging.LogLevel.Info);
            stopwatch.Stop();
            Logging.Log("Elapsed time for data received method: " + stopwatch.Elapsed.TotalMilliseconds);
        }

        private void Server_Stopped(object sender, AsyncCompletedEventArgs e)
        {
            // A stop without an error is left alone; only a stop with an error triggers the single
            // restart attempt.
            if (e.Error != null)
            {
                Logging.LogException(e.Error, Logging.GetModuleAndMethodName());

                // Something went wrong, let's just try to recover. Usually there isn't enough contextual information
                // to know why and what went wrong, so, just try again.
                var senderPipeServer = (PipeServer) sender;
                try
                {
                    senderPipeServer.Start();
                    Logging.Log("Pipe server recovered after an error.", Logging.LogLevel.Info);
                }
                catch (Exception ex)
                {
                    Logging.Log("Pipe server could not be recovered.", Logging.LogLevel.Error);
                    Logging.LogException(ex, Logging.GetModuleAndMethodName());
                    // A failed restart is rethrown after logging, so the exception leaves this
                    // Stopped handler.
                    throw;
                }
            }
        }
    }
}
