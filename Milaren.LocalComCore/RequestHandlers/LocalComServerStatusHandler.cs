/*
 * Reports the server's assembly version and the mixed-mode flag given at construction. It has no
 * pipe access.
 */
using System.Reflection;
using HttpServer;

namespace Milaren.LocalComCore.RequestHandlers {
  /// <summary>
  /// Answers that the server runs, with its version.
  /// </summary>
  public class LocalComServerStatusHandler : RequestHandler {
    public LocalComServerStatusHandler(bool isMixedModeEnableForInternetExplorer)
      : base(isMixedModeEnableForInternetExplorer) {}

    protected override void ExecuteCore(IHttpRequest request, IHttpResponse response, bool requestFromMilaren) {
      // The version comes from the executing assembly, so it is the version of the assembly that
      // holds this class.
      response.SendJson(new {
        Status = "running",
        Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
        InternetExplorerMixedMode = IsMixedModeEnableForInternetExplorer
      });
    }
  }
}
