/*
 * Sends identity parameter requests through ApplicationHandler and waits for the application's
 * answer. The HTTP reply is either the application's own bytes or a 504 after 60 s.
 */
using HttpServer;
using Solnoto;
using Milaren.LocalComServiceIntegration;

namespace Milaren.LocalComCore.RequestHandlers {
  /// <summary>
  /// Forwards an identity parameters (posture policy) request to PostureCheck and answers with its result.
  /// </summary>
  public class IdentityParametersHandler : ApplicationHandler {
    /// <summary>
    /// Uses the base constructor without extra validators, so only SecureOriginHeaderValidator
    /// applies.
    /// </summary>
    public IdentityParametersHandler(ApplicationSettingsManager applicationSettingsManager, IPipeNameResolver pipeNameResolver, IApplicationLauncher applicationLauncher)
      : base(applicationSettingsManager, pipeNameResolver, applicationLauncher) {}

    protected override void SendDataToApplication(IHttpRequest request, IHttpResponse response, ApplicationSettings applicationSettings, PipeNameResolutionResult pipeNameAndSessionId, string data, bool requestFromMilaren) {
      Logging.Log("Handling identity_parameters");
      // The requestFromMilaren flag is not used by this handler.
      SendDataToApplication(request, response, applicationSettings, pipeNameAndSessionId, data, ResponseBehavior.RespondUponApplicationResponse);
    }
  }
}
