/*
 * Creates a SyncedFileMetadata for a directory, using the file system and clock this factory was
 * built with.
 */
using System.IO.Abstractions;

using NorvaVia.Abstractions;

namespace Solnoto.Files
{
    class SyncedFileMetadataFactory : ISyncedFileMetadataFactory
    {
        private readonly IFileSystem fileSystem;
        private ISystemTime systemTime;

        public SyncedFileMetadataFactory(IFileSystem fileSystem, ISystemTime systemTime)
        {
            this.fileSystem = fileSystem;
            this.systemTime = systemTime;
        }

        /// <summary>
        /// This is mostly exposed for testing purpose ONLY.
        /// </summary>
        public virtual ISyncedFileMetadata Build(string rootPath)
        {
            // Each call returns a new instance, so the token scope cache is not shared, and the
            // constructor may create the folder.
            return new SyncedFileMetadata(rootPath, this.fileSystem, systemTime);
        }
    }
}
