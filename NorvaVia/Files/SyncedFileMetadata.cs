/*
 * Stores the sync state of one file as small files inside a hidden .metadata folder in the given
 * directory, with one file per key. Text values are written and read whole. Boolean flags are
 * shown only by whether an empty file exists. The constructor creates and seeds the folder the
 * first time, so later reads of the seeded keys find a file. The token scope is cached in memory
 * after its first read or write. The shared access code is encrypted before it is written and
 * decrypted when it is read.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using Milaren.Utilities;
using NorvaVia.Abstractions;

namespace Solnoto.Files
{
    class SyncedFileMetadata : ISyncedFileMetadata
    {
        /// <summary>
        /// Each key is the name of the file that holds that value under the metadata folder.
        /// </summary>
        private const string KeyDownloading = "downloading";
        private const string KeyFileId = "file_id";
        private const string KeyWebSha1 = "last_synced_sha1";
        private const string KeyFileName = "file_name";
        private const string KeyDeleted = "deleted";
        private const string KeyTokenScope = "token_scope";
        private const string KeyLastAccess = "last_access";
        private const string KeyMetadataVersion = "metadata-version";
        private const string KeyPendingUpload = "pendingUpload";
        private const string KeySharedLink = "shared_link";
        private const string KeySharedAccessCode = "shared_access_code";
        /// <summary>
        /// The version written when a folder is seeded; ReadMetadataVersion reports 1 for folders
        /// that have no version file.
        /// </summary>
        private const int MetadataVersion = 2;

        private readonly string metadataRootPath;
        private IFileSystem fileSystem;
        private ISystemTime systemTime;
        /// <summary>
        /// Cache for ReadTokenScope: null until this instance first reads or writes the scope, and
        /// not reloaded if the file changes later.
        /// </summary>
        private TokenScope? tokenScope;

        public SyncedFileMetadata(string syncedFileDirectoryPath, IFileSystem fileSystem, ISystemTime systemTime)
        {
            this.fileSystem = fileSystem;
            this.systemTime = systemTime;

            // Every key path below is built from this folder, the .metadata child of the given
            // directory.
            metadataRootPath = Path.Combine(syncedFileDirectoryPath, ".metadata");

            var milarenMetadataFolder = fileSystem.DirectoryInfo.FromDirectoryName(metadataRootPath);

            // Seeding runs only for a new folder, so an existing folder keeps its values, and keys
            // it never had stay missing.
            if (!milarenMetadataFolder.Exists)
            {
                milarenMetadataFolder.Create();
                milarenMetadataFolder.Refresh(); // Mono keeps the state read before Create

                // Hidden keeps the folder out of normal listings; Directory is included because
                // this assignment replaces the whole attribute set.
                milarenMetadataFolder.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

                // Seeds values so the Read methods for these keys find a file; the downloading,
                // deleted, pending-upload and token-scope files are not created here.
                WriteFileId(string.Empty);
                WriteFileName(string.Empty);
                WriteSyncedSha1(string.Empty);
                // Records the time of creation as the first last-access value.
                WriteLastAccessTimestamp();
                WriteMetadataVersion();
                // An empty link deletes the file instead of writing it, so no shared_link file
                // exists after seeding.
                WriteSharedLink(string.Empty);
                WriteSharedAccessCode(string.Empty);
            }
        }

        public string GetRootPath()
        {
            return metadataRootPath;
        }

        /// <summary>
        /// Overwrites the key's file with the plain text; the matching Read returns the full text,
        /// and reading a key that was never written fails because the file is missing.
        /// </summary>
        public void WriteFileId(string fileId)
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyFileId);
            fileSystem.File.WriteAllText(filePath, fileId);
        }

        public string ReadFileId()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyFileId);
            return fileSystem.File.ReadAllText(filePath);
        }

        /// <summary>
        /// Flag keys are set when the file exists; Create truncates any existing file, and Close
        /// releases the handle at once so later Exists or Delete calls are not blocked.
        /// </summary>
        public void WriteDownloadingFlag()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyDownloading);
            fileSystem.File.Create(filePath).Close();
        }

        public bool ReadDownloadingFlag()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyDownloading);
            return fileSystem.File.Exists(filePath);
        }

        /// <summary>
        /// System.IO's File.Delete does not treat a missing file as an error, so clearing an unset
        /// flag does nothing.
        /// </summary>
        public void ClearDownloadingFlag()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyDownloading);
            fileSystem.File.Delete(filePath);
        }

        public void WriteSyncedSha1(string hash)
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyWebSha1);
            fileSystem.File.WriteAllText(filePath, hash);
        }

        public string ReadSyncedSha1()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyWebSha1);
            return fileSystem.File.ReadAllText(filePath);
        }

        public void WriteFileName(string filename)
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyFileName);
            fileSystem.File.WriteAllText(filePath, filename);
        }

        public string ReadFileName()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyFileName);
            return fileSystem.File.ReadAllText(filePath);
        }

        /// <summary>
        /// Uses the same presence-only marker as the downloading flag.
        /// </summary>
        public void WriteDeletedFlag()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyDeleted);
            fileSystem.File.Create(filePath).Close();
        }

        public bool ReadDeletedFlag()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyDeleted);
            return fileSystem.File.Exists(filePath);
        }

        /// <summary>
        /// Stores the enum's integer value as text and updates the cache so later reads skip the
        /// file.
        /// </summary>
        public void WriteTokenScope(TokenScope tokenScope)
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyTokenScope);
            fileSystem.File.WriteAllText(filePath, ((int)tokenScope).ToString());
            this.tokenScope = tokenScope;
        }

        public TokenScope ReadTokenScope()
        {
            // Only the first read in an instance goes to disk; after that the cached value is
            // returned.
            if (!tokenScope.HasValue)
            {
                string filePath = fileSystem.Path.Combine(metadataRootPath, KeyTokenScope);
                // A missing or unparseable file defaults to Folder and is rewritten, so the next
                // instance reads a valid number.
                if (!fileSystem.File.Exists(filePath))
                {
                    tokenScope = TokenScope.Folder;
                    WriteTokenScope(tokenScope.Value);
                }
                else
                {
                    int tokenScopeIntValue;
                    if (int.TryParse(fileSystem.File.ReadAllText(filePath), out tokenScopeIntValue))
                    {
                        tokenScope = (TokenScope)tokenScopeIntValue;
                    }
                    else
                    {
                        tokenScope = TokenScope.Folder;
                        WriteTokenScope(tokenScope.Value);
                    }
                }
            }
            return tokenScope.Value;
        }

        public void WriteLastAccessTimestamp()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyLastAccess);
            // Saved as the 64-bit ToBinary form of the time's DateTime, written as decimal text;
            // ReadLastAccessTimestamp undoes both steps.
            fileSystem.File.WriteAllText(filePath, systemTime.Now().DateTime.ToBinary().ToString());
        }

        public DateTime ReadLastAccessTimestamp()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyLastAccess);
            // Convert.ToInt64 throws on empty or non-numeric text; seeding writes a value so a new
            // folder always has one.
            return DateTime.FromBinary(Convert.ToInt64(fileSystem.File.ReadAllText(filePath)));
        }

        public void WriteMetadataVersion()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyMetadataVersion);
            // Always writes the current constant, 2, and never the version read from disk.
            fileSystem.File.WriteAllText(filePath, SyncedFileMetadata.MetadataVersion.ToString());
        }

        /// <summary>
        /// Reads the current version of metadata values.
        /// Returns 1 when no version has been written.
        /// </summary>
        public int ReadMetadataVersion()
        {
            // Folders seeded by this constructor read as 2; int.Parse throws on non-numeric text,
            // and unlike ReadTokenScope there is no fallback.
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyMetadataVersion);

            if (!fileSystem.File.Exists(filePath))
            {
                return 1;
            }

            return int.Parse(fileSystem.File.ReadAllText(filePath));
        }

        /// <summary>
        /// Reads the flag that specifies that the file has local pending changes in upload queue.
        /// </summary>
        public bool ReadPendingUploadFlag()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyPendingUpload);
            return fileSystem.File.Exists(filePath);
        }

        /// <summary>
        /// Writes the flag that specifies that the file has local pending changes in upload queue.
        /// </summary>
        public void WritePendingUploadFlag()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyPendingUpload);
            // Create then Close leaves an empty marker; its contents are never read.
            fileSystem.File.Create(filePath).Close();
        }

        /// <summary>
        /// Delete the flag that specifies that the file has local pending changes in upload queue.
        /// </summary>
        public void DeletePendingUploadFlag()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeyPendingUpload);
            fileSystem.File.Delete(filePath);
        }

        public void WriteSharedLink(string sharedLink)
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeySharedLink);

            // A null or empty link removes the file, so ReadSharedLink then returns null and not
            // an empty string.
            if (!string.IsNullOrEmpty(sharedLink))
            {
                //write metadata
                fileSystem.File.WriteAllText(filePath, sharedLink);
            }
            else
            {
                fileSystem.File.Delete(filePath);
            }
        }

        public string ReadSharedLink()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeySharedLink);
            // Null means no link is stored.
            if (!fileSystem.File.Exists(filePath))
            {
                return null;
            }

            return fileSystem.File.ReadAllText(filePath);
        }

        public void WriteSharedAccessCode(string sharedAccessCode)
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeySharedAccessCode);
            // Unlike the shared link, an empty code writes an empty file instead of deleting it.
            if (string.IsNullOrEmpty(sharedAccessCode))
            {
                fileSystem.File.WriteAllText(filePath, string.Empty);
            }
            else
            {
                var encryptedAccessCode = Cryptographer.Encrypt(sharedAccessCode);
                // If encryption gives null or empty, the file is deleted, so ReadSharedAccessCode
                // returns null for it.
                if (!string.IsNullOrEmpty(encryptedAccessCode))
                {
                    fileSystem.File.WriteAllText(filePath, encryptedAccessCode);
                }
                else
                {
                    fileSystem.File.Delete(filePath);
                }
            }
        }

        public string ReadSharedAccessCode()
        {
            string filePath = fileSystem.Path.Combine(metadataRootPath, KeySharedAccessCode);

            // Three results: no file gives null, an empty file gives an empty string without
            // decrypting, and anything else is decrypted.
            if (!fileSystem.File.Exists(filePath))
            {
                return null;
            }

            string encryptedAccessCode = fileSystem.File.ReadAllText(filePath);
            if (string.IsNullOrEmpty(encryptedAccessCode))
            {
                Logging.Debug("### read access code - empty value, not decoding");

                return string.Empty;
            }

            return Cryptographer.Decrypt(encryptedAccessCode);
        }
    }
}
