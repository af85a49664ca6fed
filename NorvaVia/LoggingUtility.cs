/*
 * Exports selected Application event log entries to an .evtx file and formats environment facts as
 * text lines. GenerateMilarenEventViewerLogs wraps the export so that any failure is logged as a
 * warning rather than thrown. GetSystemInformationContent has no such guard.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Text;

namespace Solnoto
{
    /// <summary>
    /// Collects the Windows event log entries of Milaren programs and a description of the system for
    /// the logs zip file.
    /// </summary>
    public static class LoggingUtility
    {
        /// <summary>
        /// Each member name is passed through ToString as the log name, so it must match a Windows
        /// event log name exactly.
        /// </summary>
        public enum EventLogStore
        {
            Application
        }

        public static void GenerateMilarenEventViewerLogs(string evtxFilePath, EventLogStore store)
        {
            try
            {
                ExportEventLog(evtxFilePath, store);
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName(), Logging.LogLevel.Warning);
            }
        }

        private static void ExportEventLog(string evtxFilePath, EventLogStore store)
        {
            using (var session = new EventLogSession())
            {
                // The XPath filter keeps only events from three provider names.
                // ExportLogAndMessages also saves the event message texts along with the exported
                // log.
                session.ExportLogAndMessages(store.ToString(), PathType.LogName, "*[System[Provider[@Name='NorvaVia' or @Name='GarmeNix' or @Name='Milaren Local Com Service']]]", evtxFilePath);
            }
        }

        /// <summary>
        /// The time uses the round-trip "o" format, which includes the UTC offset.
        /// </summary>
        public static string GetSystemInformationContent()
        {
            return new StringBuilder()
                .AppendLine("Machine name: " + Environment.MachineName)
                .AppendLine("User name: " + Environment.UserName)
                .AppendLine("OS version: " + Environment.OSVersion)
                .AppendLine("64-bit OS: " + Environment.Is64BitOperatingSystem)
                .AppendLine("64-bit process: " + Environment.Is64BitProcess)
                .AppendLine("Processor count: " + Environment.ProcessorCount)
                .AppendLine("CLR version: " + Environment.Version)
                .AppendLine("System directory: " + Environment.SystemDirectory)
                .AppendLine("Working set: " + Environment.WorkingSet)
                .AppendLine("Time: " + DateTimeOffset.Now.ToString("o"))
                .ToString();
        }
    }
}
