using System;
using System.IO;
using System.Linq;

namespace Milaren.Utilities.Util
{
    public static class FileSystemUtils
    {
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();

        /// <summary>
        /// The 64-bit Program Files folder, also from a 32-bit process.
        /// </summary>
        public static string PerMachineInstallationDirectory =>
            Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        /// <summary>
        /// Replaces the characters that Windows does not allow in a file name with '_'.
        /// </summary>
        public static string ToFileSystemSafe(string name)
        {
            return new string(name.Select(c => InvalidFileNameChars.Contains(c) || c < 32 ? '_' : c).ToArray());
        }
    }
}
