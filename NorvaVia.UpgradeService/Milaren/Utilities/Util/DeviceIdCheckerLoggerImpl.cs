/*
 * Routes device-ID checker log calls to the Solnoto logging method of the same level. Each message
 * is prefixed with "DeviceId::", the caller's member name and the caller's line number. Exceptions
 * are logged at Error level.
 */
using System.Runtime.CompilerServices;

namespace Milaren.Utilities.Util
{
    public class DeviceIdCheckerLoggerImpl : Milaren.Desktop.DeviceId.DeviceIdCheckerLogger
    {
        public override void Debug(string message, ArgStop stop = ArgStop.Stop, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string callerName = null)
        {
            Solnoto.Logging.Debug($"DeviceId::{callerName}({lineNumber}): {message}");
        }

        public override void Error(string message, ArgStop stop = ArgStop.Stop, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string callerName = null)
        {
            Solnoto.Logging.Error($"DeviceId::{callerName}({lineNumber}): {message}");
        }

        public override void Info(string message, ArgStop stop = ArgStop.Stop, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string callerName = null)
        {
            Solnoto.Logging.Info($"DeviceId::{callerName}({lineNumber}): {message}");
        }

        public override void LogException(System.Exception ex, string message = null, ArgStop stop = ArgStop.Stop, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string callerName = null)
        {
            // A null message interpolates as an empty string, so the logged text then ends right
            // after the colon.
            Solnoto.Logging.LogException(ex, $"DeviceId::{callerName}({lineNumber}): {message}", Solnoto.Logging.LogLevel.Error);
        }

        public override void Warning(string message, ArgStop stop = ArgStop.Stop, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string callerName = null)
        {
            Solnoto.Logging.Warning($"DeviceId::{callerName}({lineNumber}): {message}");
        }
    }
}
