/*
 * Exception base that pairs an HttpError with the usual Exception message and cause, so a catcher
 * can build the reply from Error.
 */
using System;

namespace Milaren.LocalComCore
{
    public class HttpErrorException : Exception
    {
        public HttpErrorException(HttpError error)
        {
            Error = error;
        }

        public HttpErrorException(HttpError error, string message) : base(message)
        {
            Error = error;
        }

        public HttpErrorException(HttpError error, string message, Exception innerException) : base(message, innerException)
        {
            Error = error;
        }

        /// <summary>
        /// Only the constructors assign this; it stays null if one is given null.
        /// </summary>
        public HttpError Error { get; private set; }
    }
}
