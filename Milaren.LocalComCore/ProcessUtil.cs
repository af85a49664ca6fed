/*
 * Process helpers used by the launchers: finding a named process in the caller's Windows session,
 * starting an executable, and polling until a process appears. All three catch and log failures.
 * StartProcess and WaitForProcess report them as false instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Solnoto;

namespace Milaren.LocalComCore
{
    internal static class ProcessUtil
    {
        internal static bool IsProcessOpen(string name)
        {
            // Only processes in this server's session count, so a copy run by another logged-on
            // user is ignored.
            var sessionId = Process.GetCurrentProcess().SessionId;

            // GetProcessesByName expects a name without extension, e.g. "Tool" rather than
            // "Tool.exe".
            var process = (from p in Process.GetProcessesByName(name)
                where p.SessionId == sessionId
                select p).FirstOrDefault();
            if (process != null)
            {
                Logging.Log($"Application \"{name}\" running for user \"{WindowsIdentity.GetCurrent().Name}\"");
                return true;
            }

            return false;
        }

        internal static bool StartProcess(string name, string uri)
        {
            try
            {
                Logging.Log($"Application \"{name}\" not started, trying to start");
                // Process.Start can return null when no new process is created, and the
                // null-conditional call skips Dispose in that case; the method still reports
                // success.
                Process.Start(uri)?.Dispose();
                Logging.Log($"Application \"{name}\" started");
                return true;
            }
            catch (FileNotFoundException)
            {
                Logging.Log($"Application \"{name}\" not found on URI {uri}");
                return false;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, ex.Message);
                return false;
            }
        }

        internal static bool WaitForProcess(string name, int timeoutMs = 5000)
        {
            try
            {
                var now = DateTime.Now;
                // Polls every 100 ms until the elapsed time reaches the timeout, about 50 checks
                // with the default 5000 ms.
                while ((DateTime.Now - now).TotalMilliseconds < timeoutMs)
                {
                    if (IsProcessOpen(name))
                    {
                        return true;
                    }

                    Thread.Sleep(100);
                }

                Logging.Log($"Timed out waiting for process \"{name}\" after {timeoutMs}ms", Logging.LogLevel.WARNING);
                return false;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, ex.Message);
                return false;
            }
        }
    }
}
