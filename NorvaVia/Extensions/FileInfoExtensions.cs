/*
 * Copies a file into a folder, by default the user's desktop, without overwriting anything already
 * there. If the target name is taken, a number in parentheses is added before the extension, and
 * the number goes up until the name is free. The public overloads fill in the folder and the name,
 * then hand off to the private worker. The worker returns the path it actually wrote, which can
 * differ from the requested name.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.IO.Abstractions;

using Solnoto.Properties;

namespace Solnoto.Extensions
{
    public static class FileInfoExtensions
    {
        public static string CopyToWithDuplicateNameCheck(this IFileInfo file, IFileSystem fileSystem, string toFolderPath)
        {
            return file.CopyToWithDuplicateNameCheck(fileSystem, toFolderPath, file.Name);
        }

        public static string CopyToDesktopWithDuplicateCheck(this IFileInfo file, IFileSystem fileSystem)
        {
            return file.CopyToWithDuplicateNameCheck(fileSystem, Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        public static string CopyToDesktopWithDuplicateCheck(this IFileInfo file, IFileSystem fileSystem, string fileName)
        {
            return file.CopyToWithDuplicateNameCheck(fileSystem, Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName);
        }

        private static string CopyToWithDuplicateNameCheck(this IFileInfo file, IFileSystem fileSystem, string toFolderPath, string fileName)
        {
            var destPath = fileSystem.Path.Combine(toFolderPath, fileName);
            var justName = fileSystem.Path.GetFileNameWithoutExtension(fileName);
            var extension = fileSystem.Path.GetExtension(fileName);
            int duplicateNameIncrementer = 0;
            // Example: if report.txt and report(1).txt both exist, the loop ends on report(2).txt.
            while (fileSystem.File.Exists(destPath))
            {
                duplicateNameIncrementer++;
                // Each pass rebuilds the name from the original base name and extension, so only
                // the counter changes between tries.
                destPath = toFolderPath + @"\" + justName + "(" + duplicateNameIncrementer.ToString() + ")" + extension;
            }

            file.CopyTo(destPath);
            return destPath;
        }
    }
}
