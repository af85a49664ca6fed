/*
 * Abstract logging sink the checker writes to at four levels plus exception logging. Each method
 * also receives the caller's file path, line number and member name, filled in at each call site
 * by the caller-info attributes, so an implementation can tag entries with their origin.
 */
using System;
using System.Runtime.CompilerServices;

namespace Milaren.Desktop.DeviceId
{
    public abstract class DeviceIdCheckerLogger
    {
        /// <summary>
        /// Single-value marker placed before the caller-info parameters: any positional argument
        /// after the message must be an ArgStop, so a stray string or int cannot land in filePath
        /// or lineNumber; callers leave it at its default.
        /// </summary>
        public enum ArgStop {
            Stop,
        }
        public abstract void Debug(string message,
                                   ArgStop stop = ArgStop.Stop,
                                   [CallerFilePath] string filePath = null,
                                   [CallerLineNumber] int lineNumber = 0,
                                   [CallerMemberName] string callerName = null);
        
        public abstract void Info(string message,
                                  ArgStop stop = ArgStop.Stop,
                                  [CallerFilePath] string filePath = null,
                                  [CallerLineNumber] int lineNumber = 0,
                                  [CallerMemberName] string callerName = null);

        public abstract void Warning(string message,
                                     ArgStop stop = ArgStop.Stop,
                                     [CallerFilePath] string filePath = null,
                                     [CallerLineNumber] int lineNumber = 0,
                                     [CallerMemberName] string callerName = null);

        public abstract void Error(string message,
                                   ArgStop stop = ArgStop.Stop,
                                   [CallerFilePath] string filePath = null,
                                   [CallerLineNumber] int lineNumber = 0,
                                   [CallerMemberName] string callerName = null);

        /// <summary>
        /// The message is optional here, unlike in the level methods; CheckDeviceId passes only the
        /// exception.
        /// </summary>
        public abstract void LogException(Exception ex,
                                          string message = null,
                                          ArgStop stop = ArgStop.Stop,
                                          [CallerFilePath] string filePath = null,
                                          [CallerLineNumber] int lineNumber = 0,
                                          [CallerMemberName] string callerName = null);
    }
}
