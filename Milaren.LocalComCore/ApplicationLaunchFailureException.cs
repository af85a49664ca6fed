/*
 * Exception raised when a launcher cannot verify or start an application; it carries a 404 "error"
 * HttpError and names the application in its message.
 */
using System.Net;
using Milaren.LocalComServiceIntegration;

namespace Milaren.LocalComCore
{
    public class ApplicationLaunchFailureException : HttpErrorException
    {
        public ApplicationLaunchFailureException(ApplicationSettings applicationSettings) : base(new HttpError("error", HttpStatusCode.NotFound, "Could not start application"), $"Application \"{applicationSettings.ApplicationName}\" could not be opened")
        {
        }
    }
}
