/*
 * Wraps log4net for the suite's programs. When the repository is not configured yet, the static
 * constructor builds a size-rolling file appender for the entry assembly's log, but the appender
 * is attached only with the first message. Until then, the Folder setter can still redirect the
 * file. Log does that first-use step under a lock on the appender and then maps LogLevel onto
 * log4net's levels. The root level, Debug or Info, is set through DebugLoggingEnabled and filters
 * Debug and Diagnostic messages alike.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Solnoto
{
    /// <summary>
    /// The log of every program of the suite: one rolling file per program in
    /// %LOCALAPPDATA%\Milaren\{program}\Logs, or in the folder its environment names for it (Folder),
    /// debug messages only while debug logging is enabled.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// WARNING and Warn alias Warning, and ERROR and Err alias Error, so the switch in Log
        /// needs one case for each.
        /// </summary>
        public enum LogLevel
        {
            Debug,
            Diagnostic,
            Info,
            Warning,
            Error,
            WARNING = Warning,
            Warn = Warning,
            ERROR = Error,
            Err = Error
        }

        private static readonly ILog Log4Net;
        private static readonly Hierarchy Repository;
        private static readonly RollingFileAppender Appender;
        /// <summary>
        /// Whether the appender has been activated and attached. It is read and written only under
        /// the appender's lock.
        /// </summary>
        private static bool opened;

        static Logging()
        {
            // Falls back to this library's assembly when GetEntryAssembly returns null.
            var program = (Assembly.GetEntryAssembly() ?? typeof(Logging).Assembly).GetName().Name;
            Repository = (Hierarchy)LogManager.GetRepository(typeof(Logging).Assembly);
            if (!Repository.Configured)
            {
                // %localappdata is a custom token that SpecialFolderPatternConverter replaces with
                // the local application data folder. For a program named PostureCheck, the file
                // becomes ...\Milaren\PostureCheck\Logs\PostureCheck.log.
                var fileName = new PatternString(@"%localappdata\Milaren\" + program + @"\Logs\" + program + ".log");
                fileName.AddConverter("localappdata", typeof(SpecialFolderPatternConverter));
                fileName.ActivateOptions();
                var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                layout.ActivateOptions();
                // Rolls by size, keeping up to five 10MB backups beside the current file.
                // Backslashes become the platform separator so the path also works where it is
                // '/'.
                Appender = new RollingFileAppender
                {
                    File = fileName.Format().Replace('\\', System.IO.Path.DirectorySeparatorChar),
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxSizeRollBackups = 5,
                    MaximumFileSize = "10MB",
                    StaticLogFileName = true,
                    Layout = layout,
                    LockingModel = new FileAppender.MinimalLock()
                };
                Repository.Configured = true;
            }
            Log4Net = LogManager.GetLogger(typeof(Logging).Assembly, program);
            DebugLoggingEnabled = false;
        }

        /// <summary>
        /// Moves this program's log file into the folder its environment names for the program's logs.
        /// </summary>
        public static string Folder
        {
            set
            {
                lock (Appender)
                {
                    // Only the file name is kept. For example, setting D:\logs turns
                    // ...\PostureCheck.log into D:\logs\PostureCheck.log. An already open appender
                    // is reactivated at the new path; otherwise the first Log call opens the file
                    // there.
                    Appender.File = System.IO.Path.Combine(value, System.IO.Path.GetFileName(Appender.File));
                    if (opened) Appender.ActivateOptions();
                }
            }
        }

        public static bool DebugLoggingEnabled
        {
            // True only while the root level is exactly Debug.
            get => Repository.Root.Level == Level.Debug;
            set
            {
                Repository.Root.Level = value ? Level.Debug : Level.Info;
                Repository.RaiseConfigurationChanged(EventArgs.Empty);
            }
        }

        public static void Log(string message, LogLevel level = LogLevel.Info)
        {
            lock (Appender)
            {
                // The file is opened with the first message, in the folder the program has named by then.
                if (!opened)
                {
                    Appender.ActivateOptions();
                    Repository.Root.AddAppender(Appender);
                    opened = true;
                }
            }
            switch (level)
            {
                // Diagnostic is written at log4net Debug level, so it is filtered out like Debug
                // while debug logging is off.
                case LogLevel.Debug:
                case LogLevel.Diagnostic:
                    Log4Net.Debug(message);
                    break;
                case LogLevel.Info:
                    Log4Net.Info(message);
                    break;
                case LogLevel.Warning:
                    Log4Net.Warn(message);
                    break;
                // Error, and any numeric level outside the named ones, is written as Error.
                default:
                    Log4Net.Error(message);
                    break;
            }
        }

        public static void Debug(string format, params object[] args) => Log(Format(format, args), LogLevel.Debug);

        public static void Info(string format, params object[] args) => Log(Format(format, args), LogLevel.Info);

        public static void Warning(string format, params object[] args) => Log(Format(format, args), LogLevel.Warning);

        public static void Warning(string message, bool withCaller)
        {
            // Two frames are skipped, the private helper and this method, so the prefix names the
            // method that called Warning.
            Log(withCaller ? $"[{GetModuleAndMethodName(2)}] {message}" : message, LogLevel.Warning);
        }

        public static void Error(string format, params object[] args) => Log(Format(format, args), LogLevel.Error);

        /// <param name="debugCheck">When false, a debug-level exception is written even while debug logging is disabled.</param>
        public static void LogException(Exception exception, string context = "", LogLevel level = LogLevel.Error, bool debugCheck = true)
        {
            // With debugCheck false, a Debug or Diagnostic exception is raised to Info, so the
            // root level cannot drop it.
            if (!debugCheck && (level == LogLevel.Debug || level == LogLevel.Diagnostic)) level = LogLevel.Info;
            // With a context, the line reads like "retry: System.InvalidOperationException: ...",
            // followed by the full exception text.
            Log(string.IsNullOrEmpty(context) ? exception.ToString() : context + ": " + exception, level);
        }

        /// <summary>
        /// NoInlining keeps this frame on the stack, so skipping two frames lands on the caller of
        /// this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetModuleAndMethodName() => GetModuleAndMethodName(2);

        private static string GetModuleAndMethodName(int skipFrames)
        {
            var method = new StackFrame(skipFrames).GetMethod();
            // Returns an empty string when the frame has no method, such as when the stack is
            // shallower than skipFrames.
            return method == null ? string.Empty : $"{method.DeclaringType?.Name}.{method.Name}";
        }

        /// <summary>
        /// Without arguments the text is used as is, so braces in a plain message cannot cause a
        /// FormatException.
        /// </summary>
        private static string Format(string format, object[] args) =>
            args == null || args.Length == 0 ? format : string.Format(format, args);
    }
}
