/*
 * Mutable holder for an error reply: a response type tag, an HTTP status code and a message, all
 * set at construction.
 */
using System.Net;

namespace Milaren.LocalComCore
{
    public class HttpError
    {
        public HttpError(string responseType, HttpStatusCode status, string message)
        {
            ResponseType = responseType;
            Status = status;
            Message = message;
        }

        public string ResponseType { get; set; }

        public HttpStatusCode Status { get; set; }

        public string Message { get; set; }
    }
}
