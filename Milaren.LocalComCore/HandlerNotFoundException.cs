/*
 * Exception carrying a 400 Bad Request HttpError, thrown when no handler or preflight rule
 * matches.
 */
using System.Net;

namespace Milaren.LocalComCore
{
    public class HandlerNotFoundException : HttpErrorException
    {
        public HandlerNotFoundException() : base(new HttpError("error", HttpStatusCode.BadRequest, "Bad request"), "Unrecognized request, not responding")
        {
        }
    }
}
