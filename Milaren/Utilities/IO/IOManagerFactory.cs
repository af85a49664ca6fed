/*
 * A thin factory that wraps a path in a FileInfoWrapper, or returns the full paths of a folder's
 * top-level files.
 */
namespace Milaren.Utilities.IO
{
    using System.IO;

    public class IOManagerFactory : IIOManagerFactory
    {
        /// <inheritdoc />
        public IFileInfoWrapper CreateFileInfo(string filePath)
        {
            return new FileInfoWrapper(filePath);
        }

        /// <inheritdoc />
        public string[] GetDirectoryFiles(string folderPath)
        {
            return Directory.GetFiles(folderPath);
        }
    }
}
