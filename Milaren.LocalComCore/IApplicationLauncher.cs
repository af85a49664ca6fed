/*
 * Declares the launcher that ApplicationHandler calls when a first pipe connect times out.
 */
using HttpServer;
using Milaren.LocalComServiceIntegration;

namespace Milaren.LocalComCore {
  public interface IApplicationLauncher {
    void LaunchIfNotRunning(IHttpRequest request, ApplicationSettings applicationSettings);
  }
}
