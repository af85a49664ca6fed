/*
 * Reads and writes per-file sync metadata kept under one root path. It stores downloading,
 * pending-upload and deleted flags, along with the file ID and name, the synced SHA-1, the token
 * scope, the last access time, the metadata version and the shared link and access code. The
 * factory binds each store to its root path.
 */
using System;

namespace Solnoto.Files
{
    interface ISyncedFileMetadata
    {
        string GetRootPath();
        void ClearDownloadingFlag();
        bool ReadDownloadingFlag();
        string ReadFileId();
        string ReadFileName();
        string ReadSyncedSha1();
        bool ReadPendingUploadFlag();
        void WritePendingUploadFlag();
        void WriteDownloadingFlag();
        void DeletePendingUploadFlag();
        void WriteFileId(string fileId);
        void WriteFileName(string filename);
        void WriteSyncedSha1(string hash);
        void WriteDeletedFlag();
        bool ReadDeletedFlag();
        void WriteTokenScope(TokenScope tokenScope);
        TokenScope ReadTokenScope();
        void WriteLastAccessTimestamp();
        DateTime ReadLastAccessTimestamp();
        void WriteMetadataVersion();
        int ReadMetadataVersion();
        void WriteSharedLink(string sharedLink);
        void WriteSharedAccessCode(string accessCode);
        string ReadSharedLink();
        string ReadSharedAccessCode();
    }

    interface ISyncedFileMetadataFactory
    {
        ISyncedFileMetadata Build(string rootPath);
    }

    /// <summary>
    /// Says whether the stored token covers a single file or a whole folder.
    /// </summary>
    enum TokenScope
    {
        File,
        Folder
    }
}
