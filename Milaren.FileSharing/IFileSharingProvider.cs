namespace Milaren.FileSharing
{
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.Generic;

   

    /// <summary>
    /// Interface to support file sharing operation.
    /// </summary>
    public interface IFileSharingProvider
    {
        /// <summary>
        /// Creates the folder.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="name">The name.</param>
        /// <returns>
        /// Created folder.
        /// </returns>
        IMilarenResponse<MilarenFolder> CreateFolder(MilarenFolder parent, string name);
        

        /// <summary>
        /// Delete a file/folder.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns>
        /// IMilarenResponse{bool}.
        /// </returns>
        IMilarenResponse<bool> Delete(MilarenResource resource);        


        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <returns>
        /// IMilarenResponse{MilarenUser}.
        /// </returns>
        IMilarenResponse<MilarenUser> GetUser();

        /// <summary>
        /// Get folder information.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// IMilarenResponse{MilarenFolder}.
        /// </returns>
        IMilarenResponse<MilarenFolder> GetFolderInformation(string id);

        /// <summary>
        /// Get file information.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// IMilarenResponse{MilarenFile}.
        /// </returns>
        IMilarenResponse<MilarenFile> GetFileInformation(string id);

        /// <summary>Get files and folders from a Milaren account.</summary>
        /// <param name="id"> The id. </param>
        /// <param name="fields"> The field. </param>
        /// <returns>IMilarenResponse of MilarenCollection{MilarenResource}. </returns>
        IMilarenResponse<MilarenCollection<MilarenResource>> GetFolderItems(string id, List<string> fields = null);

        /// <summary>
        /// Logout the given user.
        /// </summary>
        /// <returns>
        /// IMilarenResponse{bool}.
        /// </returns>
        IMilarenResponse<bool> Logout();

        /// <summary>
        /// Renames the file.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="newName">The new name.</param>
        /// <returns>
        /// IMilarenResponse{MilarenFile}.
        /// </returns>
        IMilarenResponse<MilarenFile> RenameFile(MilarenFile resource, string newName);

        /// <summary>
        /// Renames the folder.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="newName">The new name.</param>
        /// <returns>
        /// IMilarenResponse{MilarenFolder}.
        /// </returns>
        IMilarenResponse<MilarenFolder> RenameFolder(MilarenFolder resource, string newName);

        /// <summary>
        /// Gets the shared url of the file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>
        /// IMilarenResponse{MilarenFile}.
        /// </returns>
        IMilarenResponse<MilarenFile> GetSharedLink(MilarenFile file);

        /// <summary>
        /// Gets the shared url of the folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns>
        /// IMilarenResponse{MilarenFolder}.
        /// </returns>
        IMilarenResponse<MilarenFolder> GetSharedLink(MilarenFolder folder);
        
        /// <summary>
        /// Update the share link for link type.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="sharedLinkRequest">The shared link request.</param>
        /// <param name="removeUnshareAt">whether to remove unshared at.</param>
        /// <param name="fields">The fields.</param>
        /// <returns>IMilarenResponse of MilarenFile.</returns>
        IMilarenResponse<MilarenFile> CreateSharedLink(string id, MilarenSharedLinkRequest sharedLinkRequest, bool removeUnshareAt = false, List<string> fields = null);

        /// <summary>
        /// Update the share link for link type.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="sharedLinkRequest">The shared link request.</param>
        /// <param name="removeUnshareAt">whether to remove unshared at.</param>
        /// <param name="fields">The fields.</param>
        /// <returns>IMilarenResponse of MilarenFolder.</returns>
        IMilarenResponse<MilarenFolder> CreateSharedFolderLink(string id, MilarenSharedLinkRequest sharedLinkRequest, bool removeUnshareAt = false, List<string> fields = null);

        /// <summary>
        /// Gets the recent files and folders.
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <param name="fields">The fields.</param>
        /// <returns>IMilarenResponse of MilarenCollection{Recent}.</returns>
        IMilarenResponse<MilarenCollection<Recent>> GetRecents(int limit, List<string> fields);

        /// <summary>
        /// Searches files and folders.
        /// </summary>
        /// <param name="keyword">The keyword.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="type">The type.</param>
        /// <param name="ancestorIds">The ancestor ids.</param>
        /// <param name="fields">The fields.</param>
        /// <returns>IMilarenResponse of MilarenCollection{MilarenResource}.</returns>
        IMilarenResponse<MilarenCollection<MilarenResource>> Search(string keyword, int limit, string type = null, List<string> ancestorIds = null, List<string> fields = null);

        /// <summary>
        /// Download a file.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="progress">Progress instance.</param>
        /// <param name="sharedLink">The shared link.</param>
        /// <param name="sharedAccessCode">The shared access code.</param>
        /// <returns>
        /// Task.
        /// </returns>
        Task DownloadFile(string id, string fileName, CancellationToken cancellationToken, IMilarenProgress<int> progress, string sharedLink = null, string sharedAccessCode = null);

        /// <summary>
        /// Download a file.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="progress">Progress instance.</param>
        /// <param name="versionId">versionId for downloading file.</param>
        /// <param name="sharedLink">The shared link.</param>
        /// <param name="sharedAccessCode">The shared access code.</param>
        /// <returns>
        /// Task.
        /// </returns>
        Task DownloadFile(string id, string fileName, CancellationToken cancellationToken, IMilarenProgress<int> progress, string versionId, string sharedLink = null, string sharedAccessCode = null);

        /// <summary>
        /// Uploads a file to Milaren.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="destination">The destination folder.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="progress">The progress interface.</param>
        /// <param name="path">The path where file is stored.</param>
        /// <param name="sharedLink">The shared link.</param>
        /// <param name="sharedAccessCode">The shared access code.</param>
        /// <returns>Response containing MilarenFile.</returns>
        Task<IMilarenResponse<MilarenFile>> UploadFile(string path, string fileName, MilarenFolder destination, CancellationToken cancellationToken, IMilarenProgress<int> progress, string sharedLink = null, string sharedAccessCode = null);

        /// <summary>
        /// Uploads a file to Milaren.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="destination">The destination folder.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="progress">The progress interface.</param>
        /// <param name="path">The path where file is stored.</param>
        /// <param name="preflightResult">preflight check response of file.</param>
        /// <param name="sha1">sha1 hash of the file.</param>
        /// <param name="sharedLink">The shared link.</param>
        /// <param name="sharedAccessCode">The shared access code.</param>
        /// <returns>Response containing MilarenFile.</returns>
        Task<IMilarenResponse<MilarenFile>> UploadFile(string path, string fileName, MilarenFolder destination, CancellationToken cancellationToken, IMilarenProgress<int> progress, MilarenPreflight preflightResult, string sha1, string sharedLink = null, string sharedAccessCode = null);

        /// <summary>
        /// Uploads a new version of an existing file to Milaren.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="fileId">The id of the file to update.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="progress">The progress interface.</param>
        /// <param name="path">The path where file is stored.</param>
        /// <param name="sharedLink">The shared link.</param>
        /// <param name="sharedAccessCode">The shared access code.</param>
        /// <returns>Response containing MilarenFile.</returns>
        Task<IMilarenResponse<MilarenFile>> UploadNewVersion(string path, string fileName, string fileId, CancellationToken cancellationToken, IMilarenProgress<int> progress, string sharedLink = null, string sharedAccessCode = null);

        /// <summary>
        /// Uploads a new version of an existing file to Milaren.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="fileId">The id of the file to update.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="progress">The progress interface.</param>
        /// <param name="path">The path where file is stored.</param>
        /// <param name="preflightResult">preflight check response of file.</param>
        /// <param name="sha1">sha1 hash of the file.</param>
        /// <param name="sharedLink">The shared link.</param>
        /// <param name="sharedAccessCode">The shared access code.</param>
        /// <returns>Response containing MilarenFile.</returns>
        Task<IMilarenResponse<MilarenFile>> UploadNewVersion(string path, string fileName, string fileId, CancellationToken cancellationToken, IMilarenProgress<int> progress, MilarenPreflight preflightResult, string sha1, string sharedLink = null, string sharedAccessCode = null);

        /// <summary>
        /// Allows you to perform a preflight check before uploading/uploading a new version of the file. (Returns a success response only.)
        /// </summary>
        /// <param name="fileName">Name of the file to perform preflight check with.</param>
        /// <param name="parentId">Parent folder Id of the file to perform preflight check with.</param>
        /// <param name="size">Size of the file to perform preflight check with.</param>
        /// <returns>IMilarenResponse.</returns>
        IMilarenResponse<bool> PreFlightNewFile(string fileName, string parentId, long size);

        /// <summary>
        /// Allows you to perform a preflight check before uploading/uploading a new version of the file. (Returns context info in the response.)
        /// </summary>
        /// <param name="fileName">Name of the file to perform preflight check with.</param>
        /// <param name="parentId">Parent folder Id of the file to perform preflight check with.</param>
        /// <param name="size">Size of the file to perform preflight check with.</param>
        /// <param name="preflightResult">preflight check response of file.</param>
        /// <returns>IMilarenResponse.</returns>
        IMilarenResponse<bool> PreFlightNewFile(string fileName, string parentId, long size, out MilarenPreflight preflightResult);

        /// <summary>
        /// Allows you to perform a preflight check before uploading/uploading a new version of the file. 
        /// </summary>
        /// <param name="fileId">File Id.</param>
        /// <param name="size">Size of the file to perform preflight check with.</param>
        /// <param name="preflightResult">preflight check response of file.</param>
        /// <param name="sharedLink">The shared link.</param>
        /// <param name="sharedAccessCode">The shared access code.</param>
        /// <returns>IMilarenResponse.</returns>
        IMilarenResponse<bool> PreFlightNewVersion(string fileId, long size, out MilarenPreflight preflightResult, string sharedLink = null, string sharedAccessCode = null);
    }
}
