/*
 * Handles requests meant for a local application. The handler looks up the application's settings
 * by name, resolves its pipe and reads the body as UTF-8. A subclass then chooses a
 * ResponseBehavior and calls the shared SendDataToApplication overload. That overload connects,
 * launching the application once if the pipe does not answer, and sends the body. It then answers
 * the HTTP request either straight away or with the application's reply bytes. Errors leave as
 * HttpErrorException or ApplicationLaunchFailureException for WebServer to turn into a response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using HttpServer;
using Milaren.Ipc.Pipes;
using Milaren.LocalComCore.RequestValidators;
using Milaren.LocalComServiceIntegration;
using Milaren.Utilities;
using Solnoto;

namespace Milaren.LocalComCore.RequestHandlers {
  public enum ResponseBehavior {
    RespondUponConnect,
    RespondUponApplicationResponse
  }

  /// <summary>
  /// Forwards the request body to the application's pipe; an application whose pipe does not
  /// answer is started through the launcher first.
  /// </summary>
  public abstract class ApplicationHandler : RequestHandler {
    /// <summary>
    /// Timeouts in milliseconds: 1 s before launching, 10 s after a launch, and 60 s waiting for
    /// the application's reply.
    /// </summary>
    private const int ConnectTimeoutMs = 1000;
    private const int LaunchedConnectTimeoutMs = 10000;
    private const int ApplicationResponseTimeoutMs = 60000;

    private readonly IApplicationSettingsManager applicationSettingsManager;
    private readonly IPipeNameResolver pipeNameResolver;
    private readonly IApplicationLauncher applicationLauncher;
    private readonly IEnumerable<IRequestValidator> validators;

    protected ApplicationHandler(IApplicationSettingsManager applicationSettingsManager, IPipeNameResolver pipeNameResolver, IApplicationLauncher applicationLauncher)
      : this(applicationSettingsManager, pipeNameResolver, applicationLauncher, Enumerable.Empty<IRequestValidator>()) {}

    protected ApplicationHandler(IApplicationSettingsManager applicationSettingsManager, IPipeNameResolver pipeNameResolver, IApplicationLauncher applicationLauncher, IEnumerable<IRequestValidator> additionalValidators)
      : base(false) {
      this.applicationSettingsManager = applicationSettingsManager;
      this.pipeNameResolver = pipeNameResolver;
      this.applicationLauncher = applicationLauncher;
      // SecureOriginHeaderValidator is always first; additional validators follow in the order
      // given. The list is built once per handler.
      validators = new IRequestValidator[] { new SecureOriginHeaderValidator() }.Concat(additionalValidators).ToList();
    }

    protected override IEnumerable<IRequestValidator> Validators => validators;

    protected override void ExecuteCore(IHttpRequest request, IHttpResponse response, bool requestFromMilaren) {
      // Throws a 400 HttpErrorException for an unknown application before any pipe work or body
      // reading.
      var applicationSettings = GetApplicationSettings(applicationSettingsManager, request);
      var pipeNameAndSessionId = pipeNameResolver.Resolve(request, applicationSettings);
      string data;
      // Disposing the reader also closes request.Body, so the body is consumed here and cannot be
      // read again.
      using (var reader = new StreamReader(request.Body, Encoding.UTF8)) {
        data = reader.ReadToEnd();
      }
      SendDataToApplication(request, response, applicationSettings, pipeNameAndSessionId, data, requestFromMilaren);
    }

    protected abstract void SendDataToApplication(IHttpRequest request, IHttpResponse response, ApplicationSettings applicationSettings, PipeNameResolutionResult pipeNameAndSessionId, string data, bool requestFromMilaren);

    /// <summary>
    /// Only the first of DataReceived and ServerDisconnected settles the reply. A disconnect
    /// settles it with null, which counts as no answer.
    /// </summary>
    protected void SendDataToApplication(IHttpRequest request, IHttpResponse response, ApplicationSettings applicationSettings, PipeNameResolutionResult pipeNameAndSessionId, string data, ResponseBehavior responseBehavior) {
      var reply = new TaskCompletionSource<byte[]>();
      var client = new PipeClient(pipeNameAndSessionId.PipeName);
      // The handlers are attached before connecting, and TrySetResult ignores any data or
      // disconnect after the first event.
      client.DataReceived += (sender, e) => reply.TrySetResult(e.Data);
      client.ServerDisconnected += (sender, e) => reply.TrySetResult(null);

      try {
        // Only a TimeoutException leads to a launch; any other connect failure propagates to the
        // caller unchanged.
        client.Connect(ConnectTimeoutMs, pipeNameAndSessionId.ExpectedSessionId);
      } catch (TimeoutException) {
        Logging.Log($"Application \"{applicationSettings.ApplicationName}\" is not listening on its pipe");
        applicationLauncher.LaunchIfNotRunning(request, applicationSettings);
        try {
          // The second attempt uses the longer 10 s timeout to give the launched process time to
          // open its pipe.
          client.Connect(LaunchedConnectTimeoutMs, pipeNameAndSessionId.ExpectedSessionId);
        } catch (TimeoutException) {
          throw new ApplicationLaunchFailureException(applicationSettings);
        }
      }

      try {
        // In RespondUponConnect mode the success JSON goes out before the data is sent, so any
        // later failure cannot change the HTTP reply.
        if (responseBehavior == ResponseBehavior.RespondUponConnect) {
          response.SendJson(new { Status = "success" });
        }
        client.Send(Encoding.UTF8.GetBytes(MilarenComponent.AddComponentNameToRequest(data, applicationSettings.ApplicationName)));
        // The wait runs in both modes, so a RespondUponConnect request still holds the pipe for up
        // to 60 s. Answered is false on timeout and on a null (disconnect) result.
        var answered = reply.Task.Wait(ApplicationResponseTimeoutMs) && reply.Task.Result != null;
        if (responseBehavior == ResponseBehavior.RespondUponApplicationResponse) {
          if (!answered) {
            // Becomes a 504 Gateway Timeout once WebServer catches it.
            throw new HttpErrorException(new HttpError("error", HttpStatusCode.GatewayTimeout, "No response from application"), $"Application \"{applicationSettings.ApplicationName}\" did not respond");
          }
          response.ContentType = "application/json";
          // The application's bytes are written unchanged and labelled as JSON; nothing here
          // parses or checks them.
          response.Body.Write(reply.Task.Result, 0, reply.Task.Result.Length);
          response.Send();
        }
      } finally {
        // Runs after a successful connect whatever happens next, including the 504 throw.
        client.Disconnect();
      }
    }

    /// <summary>
    /// Shared with ApplicationStatusHandler. Both a null or empty name and an unknown name end in
    /// the same 400 error.
    /// </summary>
    internal static ApplicationSettings GetApplicationSettings(IApplicationSettingsManager applicationSettingsManager, IHttpRequest request) {
      var applicationName = GetApplicationName(request);
      var applicationSettings = string.IsNullOrEmpty(applicationName) ? null : applicationSettingsManager.GetSettings(applicationName);
      if (applicationSettings == null) {
        throw new HttpErrorException(new HttpError("error", HttpStatusCode.BadRequest, "Unknown application"), $"Unknown application \"{applicationName}\", not responding");
      }
      return applicationSettings;
    }
  }
}
