/*
 * Forwards an application request to a local application with its body unchanged and logs how long
 * the forwarding took. The override passes the body to the base class's six-argument overload with
 * RespondUponApplicationResponse. This differs from the command handler, which first rewrites the
 * body and then passes RespondUponConnect.
 */
using System.Collections.Generic;
using HttpServer;
using System.Diagnostics;
using Solnoto;
using Milaren.LocalComCore.RequestValidators;
using Milaren.LocalComServiceIntegration;

namespace Milaren.LocalComCore.RequestHandlers {
  public class ApplicationRequestHandler : ApplicationHandler {
    public ApplicationRequestHandler(ApplicationSettingsManager applicationSettingsManager, IPipeNameResolver pipeNameResolver, IApplicationLauncher applicationLauncher) 
      : base(applicationSettingsManager, pipeNameResolver, applicationLauncher) {}

    public ApplicationRequestHandler(ApplicationSettingsManager applicationSettingsManager, IPipeNameResolver pipeNameResolver, IApplicationLauncher applicationLauncher, IEnumerable<IRequestValidator> additionalValidators)
      : base(applicationSettingsManager, pipeNameResolver, applicationLauncher, additionalValidators) {}

    protected override void SendDataToApplication(IHttpRequest request, IHttpResponse response, ApplicationSettings applicationSettings, PipeNameResolutionResult pipeNameAndSessionId, string data, bool requestFromMilaren) {
      Stopwatch sw = new Stopwatch();
      sw.Start();

      Logging.Log("Handling application_request");

      // The elapsed time is logged only if this call returns, so an exception thrown during
      // forwarding skips the timing log.
      SendDataToApplication(request, response, applicationSettings, pipeNameAndSessionId, data, ResponseBehavior.RespondUponApplicationResponse);

      sw.Stop();
      Logging.Log(string.Format("Elapsed time to handle application_request: {0}", sw.Elapsed));
    }
  }
}
