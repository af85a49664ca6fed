using System.Linq;
using System.Net;
using HttpServer;

namespace Milaren.LocalComCore.RequestValidators {
  public class SecureOriginHeaderValidator : IRequestValidator {
    public void Validate(IHttpRequest request) {
      string originHeader = request.Headers.AllKeys.FirstOrDefault(header => string.Equals(header, "Origin", System.StringComparison.OrdinalIgnoreCase));
      if (originHeader != null) {
        var origins = request.Headers.GetValues(originHeader);
        // Only the first value counts; any later Origin values are ignored.
        string originLink = origins.FirstOrDefault();
        if (originLink == null || !originLink.StartsWith("https://")) {
          throw new HttpErrorException(new HttpError("error", HttpStatusCode.Forbidden, "Unsecure Origin Header"), "Unsecure Origin Header, not responding");
        }
      } else {
        throw new HttpErrorException(new HttpError("error", HttpStatusCode.Forbidden, "Missing Origin Header"), "Missing Origin Header, not responding");
      }
    }
  }
}
