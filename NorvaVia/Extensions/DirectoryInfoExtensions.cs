/*
 * Empties a directory in place: deletes its top-level files, then removes each subdirectory along
 * with everything inside it.
 */
using System.IO;

namespace Solnoto.Extensions
{
    public static class DirectoryInfoExtensions
    {
        public static void Empty(this DirectoryInfo directory)
        {
            foreach (FileInfo file in directory.GetFiles())
            {
                file.Delete(); 
            }

            foreach (DirectoryInfo subDirectory in directory.GetDirectories()) 
            {
                // Passing true makes the delete recursive.
                subDirectory.Delete(true); 
            }
        }
    }
}
