using HttpServer;
using Milaren.LocalComServiceIntegration;

namespace Milaren.LocalComCore {
  public interface IRequestHandlerFactory {
    RequestHandler Create(IHttpRequest request);
    void PrivateNetworkAccessPreflightHandle(IHttpRequest request, IHttpResponse response);
  }

  public struct PipeNameResolutionResult {
    public string PipeName;
    public int? ExpectedSessionId;
  }

  public interface IPipeNameResolver {
    PipeNameResolutionResult Resolve(IHttpRequest request, ApplicationSettings applicationSettings);
  }

  public interface IApplicationLauncher {
    void LaunchIfNotRunning(IHttpRequest request, ApplicationSettings applicationSettings);
  }
}
