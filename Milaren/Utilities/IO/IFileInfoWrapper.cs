using System.IO;

namespace Milaren.Utilities.IO
{
    /// <summary>
    /// Wrapper object for mockability of the FileInfo class
    /// </summary>
    public interface IFileInfoWrapper
    {
        /// <summary>
        /// Gets the FileInfo object associated with this wrapper object
        /// </summary>
        FileInfo FileInfo { get; }

        /// <summary>
        /// Gets the length of the file described by the FileInfo
        /// </summary>
        long Length { get; }
    }
}
