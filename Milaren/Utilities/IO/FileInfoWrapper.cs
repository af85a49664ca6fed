namespace Milaren.Utilities.IO
{
    using System.IO;

    public class FileInfoWrapper : IFileInfoWrapper
    {
        public FileInfoWrapper(string filePath)
        {
            this.FileInfo = new FileInfo(filePath);
        }
        /// <summary>
        /// Gets the FileInfo object that the wrapper is wrapping around.
        /// </summary>
        public FileInfo FileInfo { get; }

        /// <inheritdoc />
        public long Length
        {
            get
            {
                return this.FileInfo.Length;
            }
        }
    }
}
