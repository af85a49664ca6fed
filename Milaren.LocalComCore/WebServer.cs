/*
 * Runs the HTTP listener on the loopback address. Each request passes through HandleRequest, which
 * echoes its Origin, then sends OPTIONS requests to the factory's preflight answer. Every other
 * request goes to a handler created per request. HttpErrorException becomes its own status with
 * JSON and a metric. Any other exception becomes a 500 carrying the exception message. Metrics
 * leave through the OnRecordMetric event, so they only reach a listener attached before
 * StartServer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HttpServer;
using Milaren.LocalComCore.MetricHandlers;
using Milaren.LocalComServer.Abstractions;
using Milaren.LocalComServiceIntegration;
using Milaren.Utilities.CustomEventArgs;
using Solnoto;

namespace Milaren.LocalComCore
{
    /// <summary>
    /// The Local Com Server's HTTP server on localhost: asks the factory for a handler per request,
    /// answers the factory's preflight and turns HttpErrorException into its status and JSON.
    /// </summary>
    public class WebServer
    {
        public const int DefaultPort = 17223;
        private const string ServiceRegistryLocation = @"Software\Milaren\Milaren Local Com Service";

        private readonly ILocalComServerEnvironment environment;
        private readonly IRequestHandlerFactory requestHandlerFactory;
        private HttpServer.HttpServer server;

        public WebServer(ILocalComServerEnvironment environment, IApplicationSettingsManager applicationSettingsManager, IRequestHandlerFactory requestHandlerFactory)
        {
            this.environment = environment;
            this.requestHandlerFactory = requestHandlerFactory;
        }

        public event EventHandler<MetricEventArgs> OnRecordMetric;

        /// <summary>
        /// Listens on 127.0.0.1 at the port in the registry value Port of the service key, or DefaultPort.
        /// </summary>
        public void StartServer()
        {
            int debugLogging;
            // Debug logging is on only when the value can be read and equals 1; a missing value
            // turns it off.
            Logging.DebugLoggingEnabled = environment.GetDebugLoggingEnabled(out debugLogging) && debugLogging == 1;

            int port;
            // A port that cannot be read from the registry falls back to DefaultPort (17223).
            if (!environment.RegistryUtilities.GetValue(ServiceRegistryLocation, "Port", out port))
            {
                port = DefaultPort;
            }

            try
            {
                server = new HttpServer.HttpServer();
                server.RequestReceived += (sender, e) => HandleRequest(e.Request, e.Response);
                // Binding to IPAddress.Loopback keeps the listener off every other network
                // interface.
                server.Start(IPAddress.Loopback, port);
            }
            catch (Exception ex)
            {
                // Any failure to create or start the listener is rethrown with the port in the
                // message and the original as inner exception.
                throw new CannotRunServerException($"Cannot listen on port {port}", ex);
            }
            Logging.Log($"Local Com Server listening on {IPAddress.Loopback}:{port}");
            RecordMetric(MetricType.ComServerStart, new Dictionary<string, string> { { "port", port.ToString() } });
        }

        public void StopServer()
        {
            // Safe to call before StartServer or after a failed start, when server may still be
            // null.
            server?.Stop();
        }

        private void HandleRequest(IHttpRequest request, IHttpResponse response)
        {
            Logging.Log($"{request.Method} {request.UriPath}");
            // The Origin value is echoed back whatever it is; checking it is left to each
            // handler's validators.
            var origin = request.Headers["Origin"];
            if (origin != null)
            {
                response.AddHeader("Access-Control-Allow-Origin", origin);
            }

            try
            {
                // Preflights are answered by the factory without a handler, so handler validators
                // do not run for them.
                if (request.Method == "OPTIONS")
                {
                    RecordMetric(MetricType.PrivateNetworkValidationRequest, new Dictionary<string, string> { { "path", request.UriPath } });
                    requestHandlerFactory.PrivateNetworkAccessPreflightHandle(request, response);
                    return;
                }

                // A new handler is created for every request.
                requestHandlerFactory.Create(request).Execute(request, response, IsRequestFromMilaren(origin));
            }
            catch (HttpErrorException ex)
            {
                Logging.Log(ex.Message, Logging.LogLevel.Warning);
                // A 403 is recorded as an invalid-origin open; every other HttpErrorException
                // status is recorded as BadRequest.
                RecordMetric(ex.Error.Status == HttpStatusCode.Forbidden ? MetricType.OpenWithInvalidOrigin : MetricType.BadRequest,
                    new Dictionary<string, string> { { "path", request.UriPath }, { "status", ((int)ex.Error.Status).ToString() } });
                SendError(response, ex.Error);
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, Logging.GetModuleAndMethodName());
                // The exception message goes to the client as the error text.
                SendError(response, new HttpError("error", HttpStatusCode.InternalServerError, ex.Message));
            }
        }

        /// <summary>
        /// A request comes from Milaren when its Origin is one of the allowed domains or a subdomain of one.
        /// </summary>
        private bool IsRequestFromMilaren(string origin)
        {
            Uri originUri;
            IEnumerable<string> domains;
            // A null Origin, an Origin that is not an absolute URI, or domains that cannot be read
            // all give false.
            if (origin == null || !Uri.TryCreate(origin, UriKind.Absolute, out originUri) || !environment.GetAllowedDomains(out domains))
            {
                return false;
            }
            // The dot prefix makes a.domain match domain while xdomain does not. The comparison
            // ignores case.
            return domains.Any(domain => string.Equals(originUri.Host, domain, StringComparison.OrdinalIgnoreCase)
                || originUri.Host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase));
        }

        private static void SendError(IHttpResponse response, HttpError error)
        {
            // When a handler has already sent a response, such as the early success in
            // RespondUponConnect mode, the error is only logged.
            if (!response.Sent)
            {
                response.Status = error.Status;
                response.SendJson(error);
            }
        }

        private void RecordMetric(MetricType metricType, Dictionary<string, string> metricData)
        {
            // The metric type reaches listeners as its enum name string.
            OnRecordMetric?.Invoke(this, new MetricEventArgs(metricType.ToString(), metricData));
        }
    }
}
