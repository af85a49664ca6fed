/*
 * Declares the source of one handler per non-OPTIONS request, plus the answer WebServer gives to
 * OPTIONS preflights.
 */
using HttpServer;

namespace Milaren.LocalComCore {
  public interface IRequestHandlerFactory {
    RequestHandler Create(IHttpRequest request);
    void PrivateNetworkAccessPreflightHandle(IHttpRequest request, IHttpResponse response);
  }
}
