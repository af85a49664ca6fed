/*
 * Forwards an application command to a local application after tagging its JSON body with the
 * caller's Origin and with whether consent is required. The override rewrites the body and then
 * passes it to the base class's six-argument SendDataToApplication overload with
 * RespondUponConnect. The request handler differs here: it passes RespondUponApplicationResponse
 * and does not change the body. The logged time covers both the parsing and the forwarding.
 */
using System.Collections.Generic;
using HttpServer;
using System.Diagnostics;
using System.Linq;
using Solnoto;
using Milaren.LocalComCore.RequestValidators;
using Milaren.LocalComServiceIntegration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Milaren.LocalComCore.RequestHandlers {
  public class ApplicationCommandHandler : ApplicationHandler {
    public ApplicationCommandHandler(IApplicationSettingsManager applicationSettingsManager, IPipeNameResolver pipeNameResolver, IApplicationLauncher applicationLauncher) 
      : base(applicationSettingsManager, pipeNameResolver, applicationLauncher) {}

    public ApplicationCommandHandler(ApplicationSettingsManager applicationSettingsManager, IPipeNameResolver pipeNameResolver, IApplicationLauncher applicationLauncher, IEnumerable<IRequestValidator> additionalValidators) 
      : base(applicationSettingsManager, pipeNameResolver, applicationLauncher, additionalValidators) {}

    protected override void SendDataToApplication(IHttpRequest request, IHttpResponse response, ApplicationSettings applicationSettings, PipeNameResolutionResult pipeNameAndSessionId, string data, bool requestFromMilaren) {
      Stopwatch sw = new Stopwatch();
      sw.Start();

      // Header names are matched without regard to case, so a header sent as "origin" or "ORIGIN"
      // is still found, and its actual key is then used to read the value.
      string originHeader = request.Headers.AllKeys.FirstOrDefault(header => string.Equals(header, "Origin", System.StringComparison.OrdinalIgnoreCase));
      string originLink = request.Headers.Get(originHeader);

      try {
        JObject jObject = JObject.Parse(data);
        // Consent is required exactly when the request did not come from Milaren, so
        // requestFromMilaren false gives require_consent true. Any require_consent or origin keys
        // already in the body are overwritten.
        jObject["require_consent"] = !requestFromMilaren;
        jObject["origin"] = originLink;
        data = jObject.ToString();
      } catch (JsonReaderException jsonReaderException) {
        // If the JSON cannot be parsed, the original data is forwarded unchanged, without the
        // added fields.
        Logging.Warning("Message couldn't be parsed, forwarding message anyway");
        Logging.LogException(jsonReaderException, Logging.GetModuleAndMethodName(), Logging.LogLevel.Error);
      }

      Logging.Log("Handling application message");

      SendDataToApplication(request, response, applicationSettings, pipeNameAndSessionId, data, ResponseBehavior.RespondUponConnect);

      sw.Stop();
      Logging.Log(string.Format("Elapsed time to handle application_command: {0}", sw.Elapsed));
    }
  }
}
