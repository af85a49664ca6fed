/*
 * Defines a check on an incoming HTTP request; the one implementation shown rejects a request by
 * throwing.
 */
using HttpServer;

namespace Milaren.LocalComCore {
  public interface IRequestValidator {
    void Validate(IHttpRequest request);
  }
}
