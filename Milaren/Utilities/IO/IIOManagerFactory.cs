namespace Milaren.Utilities.IO
{
    /// <summary>
    /// Class that provides a mockable version of calls that get file attributes
    /// </summary>
    public interface IIOManagerFactory
    {
        /// <summary>
        /// Returns a file attribute wrapper object
        /// </summary>
        /// <param name="filePath">Path to the file to get</param>
        /// <returns>Attribute wrapper objec</returns>
        IFileInfoWrapper CreateFileInfo (string filePath);
        
        /// <summary>
        /// Gets all files in the directory at the given path
        /// </summary>
        /// <param name="folderPath">The path to the directory to search</param>
        /// <returns>Array of file names</returns>
        string[] GetDirectoryFiles (string folderPath);
    }
}
