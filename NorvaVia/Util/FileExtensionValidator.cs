using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace Solnoto.Util
{
    internal class FileExtensionValidator : IFileExtensionValidator
    {
        // Extensions of programs and scripts, which are never opened for editing.
        private static readonly string[] ExecutableExtensions =
        {
            "exe", "com", "bat", "cmd", "msi", "msp", "scr", "pif", "lnk", "dll", "cpl", "vbs", "vbe", "js", "jse", "wsf", "wsh", "ps1", "reg", "hta"
        };

        public bool IsInvalidExtension(string extension)
        {
            string name = (extension ?? string.Empty).Trim().TrimStart('.');
            return name.Length == 0
                || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || ExecutableExtensions.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        public bool IsFileArchived(IFileSystem fileSystem, string filepath)
        {
            // Off Windows there is no archive attribute: every file counts as changed since its last backup.
            return Environment.OSVersion.Platform != PlatformID.Win32NT
                || (fileSystem.File.GetAttributes(filepath) & FileAttributes.Archive) == FileAttributes.Archive;
        }
    }
}
