/*
 * Stand-in for FiddlerCore's Fiddler.Winsock (not the real library): finds the process that owns a
 * local TCP port from /proc/net/tcp(6) and the processes' socket descriptors under /proc/PID/fd.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Fiddler
{
    public static class Winsock
    {
        /// <summary>Returns the id of the process whose TCP socket has local port <paramref name="port"/>, or -1.</summary>
        public static int MapLocalPortToProcessId(int port)
        {
            // Lines: "sl local_address rem_address st tx:rx tr:when retrnsmt uid timeout inode ..."
            var inode = new[] { "/proc/net/tcp", "/proc/net/tcp6" }
                .Where(File.Exists)
                .SelectMany(File.ReadLines)
                .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length > 9 && fields[1].Contains(':'))
                .Where(fields => int.Parse(fields[1].Substring(fields[1].LastIndexOf(':') + 1), NumberStyles.HexNumber) == port)
                .Select(fields => fields[9])
                .FirstOrDefault(value => value != "0");
            if (inode == null)
            {
                return -1;
            }

            var socket = $"socket:[{inode}]";
            foreach (var process in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(process), out pid))
                {
                    continue;
                }
                try
                {
                    if (Directory.GetFiles(Path.Combine(process, "fd")).Any(fd => ReadLink(fd) == socket))
                    {
                        return pid;
                    }
                }
                catch (Exception)
                {
                    // the process ended or its descriptors are not ours to read
                }
            }
            return -1;
        }

        private static string ReadLink(string path)
        {
            var buffer = new byte[256];
            var length = readlink(path, buffer, buffer.Length);
            return length < 0 ? null : System.Text.Encoding.ASCII.GetString(buffer, 0, length);
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);
    }
}
