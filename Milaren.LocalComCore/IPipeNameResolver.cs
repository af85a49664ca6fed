/*
 * Declares the lookup that both application handlers use to get the pipe name and expected session
 * id.
 */
using HttpServer;
using Milaren.LocalComServiceIntegration;

namespace Milaren.LocalComCore {
  public interface IPipeNameResolver {
    PipeNameResolutionResult Resolve(IHttpRequest request, ApplicationSettings applicationSettings);
  }
}
