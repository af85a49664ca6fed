namespace NorvaVia.UpgradeService
{
    using System.Diagnostics;
    using System.IO;
    using Milaren.Utilities.Certificates;
    using Milaren.Utilities.IO;
    using Solnoto;
    using Ionic.Zip;
    using System;

    /// <summary>
    /// This is the File wrapper class which handles all file operations
    /// </summary>
    public class FileOperations
    {
        /// <summary>
        /// Moves a file from one one location to another
        /// </summary>
        /// <param name="source">Source path</param>
        /// <param name="destination">Destination path</param>
        public virtual void FileMove(string source, string destination)
        {
            File.Move(source, destination);
        }

        /// <summary>
        /// Checks if given file exists
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>A flag indicating if the file exists</returns>
        public virtual bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Deletes the file
        /// </summary>
        /// <param name="path">File path</param>
        public virtual void FileDelete(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// Checks if given directory exists
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <returns>A flag indicating if the directory exists</returns>
        public virtual bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Deletes the directory
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="recursive">A flag indicating if the directory needs to be deleted recursively</param>
        public virtual void DirectoryDelete(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        /// <summary>
        /// Create the new directory
        /// </summary>
        /// <param name="path">Directory path</param>
        public virtual void DirectoryCreate(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Calculates the SHA1 hash code of the file
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>SHA1 hash code</returns>
        public virtual string ComputeSHA1(string path)
        {
            return FileChecksumCalculator.ComputeSHA1(path);
        }

        /// <summary>
        /// Extracts all the contents of the compressed zip file
        /// </summary>
        /// <param name="zipFile">Path to the zip file</param>
        /// <param name="extractDirectory">Directory where the zip file should be unzipped</param>
        public virtual void ExtractZipFile(string zipFile, string extractDirectory)
        {
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                zip.ExtractSelectedEntries("*.msi", string.Empty, extractDirectory, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        /// <summary>
        /// Validates the digital signature of the file
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <returns>A flag indicating if the signature is valid</returns>
        public virtual bool CheckSignature(string filePath)
        {
            return CertificateUtils.CheckSignature(filePath);
        }

        /// <summary>
        /// Starts the process
        /// </summary>
        /// <param name="installProcess">Process information</param>
        public virtual void StartProcess(Process installProcess)
        {
            installProcess.Start();
        }

        /// <summary>
        /// Gets the download folder path.
        /// </summary>
        /// <returns>Download folder path.</returns>
        public virtual string GetDownloadFolderPath()
        {
            return Path.Combine(Path.GetTempPath(), "Milaren", "MilarenTools", "Downloads");
        }

        /// <summary>
        /// Downloads the manifest from the URL.
        /// </summary>
        /// <param name="url">URL of the manifest.</param>
        /// <returns>Content of the manifest.</returns>
        public virtual string DownloadManifest(string url)
        {
            using (ExtendedWebClient client = new ExtendedWebClient())
            {
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// Downloads a file from the URL.
        /// </summary>
        /// <param name="url">URL of the file.</param>
        /// <param name="destination">The path to download to.</param>
        public virtual void DownloadFile(Uri url, string destination)
        {
            using (ExtendedWebClient client = new ExtendedWebClient())
            {
                client.DownloadFile(url, destination);
            }
        }
    }
}
