/*
 * Reports whether an application's pipe accepts a connection within 500 ms. It never launches the
 * application and never sends it data. The lookup and the resulting 400 for unknown applications
 * are shared with ApplicationHandler.
 */
using System;
using System.IO;
using HttpServer;
using Milaren.Ipc.Pipes;
using Milaren.LocalComServiceIntegration;

namespace Milaren.LocalComCore.RequestHandlers {
  /// <summary>
  /// Answers whether the application's pipe takes connections.
  /// </summary>
  public class ApplicationStatusHandler : RequestHandler {
    private const int ConnectTimeoutMs = 500;

    private readonly IApplicationSettingsManager applicationSettingsManager;
    private readonly IPipeNameResolver pipeNameResolver;

    public ApplicationStatusHandler(IApplicationSettingsManager applicationSettingsManager, IPipeNameResolver pipeNameResolver)
      : base(false) {
      this.applicationSettingsManager = applicationSettingsManager;
      this.pipeNameResolver = pipeNameResolver;
    }

    protected override void ExecuteCore(IHttpRequest request, IHttpResponse response, bool requestFromMilaren) {
      var applicationSettings = ApplicationHandler.GetApplicationSettings(applicationSettingsManager, request);
      var pipeNameAndSessionId = pipeNameResolver.Resolve(request, applicationSettings);
      var running = true;
      var client = new PipeClient(pipeNameAndSessionId.PipeName);
      try {
        client.Connect(ConnectTimeoutMs, pipeNameAndSessionId.ExpectedSessionId);
        client.Disconnect();
      } catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is InvalidOperationException) {
        running = false;
      }
      response.SendJson(new { Application = applicationSettings.ApplicationName, Running = running });
    }
  }
}
