using Milaren.Metrics.Reporter.Metrics;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Milaren.FileSharing
{
    /// <summary>
    /// IFileViewManager is an interface that provide file functionality for each application.
    /// </summary>
    public interface IFileViewManager
    {
        /// <summary>
        /// Event fired when download failed
        /// </summary>
        event EventHandler DownloadFailed;

        /// <summary>
        /// Event fired when upload failed
        /// </summary>
        event EventHandler UploadFailed;

        /// <summary>
        /// Event fired when the underlying document gets changed
        /// </summary>
        event EventHandler DocumentChanged;

        /// <summary>
        /// Event fired when files on disk are altered
        /// </summary>
        event EventHandler MilarenFilesListChanged;

        /// <summary>
        /// Event fired when upload has exited and been completed
        /// </summary>
        event EventHandler FileTransferCompleted;

        /// <summary>
        /// To determine if save as operation is needed i.e creating of a new version of an already existing milaren file is not possible.
        /// </summary>
        bool IsSaveAsOperation { get; }

        /// <summary>
        /// Indicates if the active document is a milaren file
        /// </summary>
        bool ActiveDocumentIsMilarenFile { get; }

        /// <summary>
        /// To download milaren file.
        /// </summary>
        /// <param name="resource">The resource to download from milaren.</param>
        /// <param name="downloadPath">The path where resource to be downloaded.</param>
        /// <param name="mergePath">The path where resource to be merged.</param>
        void QueueDownload(MilarenResource resource, string downloadPath = null, string mergePath = null);

        /// <summary>
        /// To be called when the document is changed by the user. This will result in File Save or Saveas
        /// </summary>
        void OnDocumentChanged();

        /// <summary>
        /// Open the active document on milaren
        /// </summary>
        void ViewOnMilaren();

        /// <summary>
        /// To process the downloads
        /// </summary>
        void ProcessDownloads(bool downloadWithRefresh);

        /// <summary>
        /// Queues a documnent for upload
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        /// <param name="fileFormat"></param>
        /// <param name="destinationFile"></param>
        /// <param name="destinationFolder"></param>
        /// <param name="isShareRequest"></param>
        /// <param name="isViewRequest"></param>
        void QueueUpload(string fileName, string path, object fileFormat, MilarenFile destinationFile, MilarenFolder destinationFolder, bool isShareRequest, bool isViewRequest);

        /// <summary>
        /// Process the queued up items
        /// </summary>
        void ProcessUploads();

        /// <summary>
        /// Save the current active document. Popup taskpane if required
        /// </summary>
        /// <param name="viewOnMilaren"></param>
        /// <returns></returns>
        bool Save(bool viewOnMilaren = false);

        void InitiateUpload(bool viewOnMilaren);

        /// <summary>
        /// For a new file, the user data is returned. Otherwise we return the current file name
        /// </summary>
        /// <returns></returns>
        string CurrentFileName();

        /// <summary>
        /// Finds the matching milaren file 
        /// </summary>
        /// <returns>null if not found</returns>
        MilarenFile CurrentActiveMilarenFile();

        /// <summary>
        /// Read the milaren recents information from local
        /// </summary>
        void ReadLocalRecentInfo();
    }

    public interface IMilarenClientService
    {
        event EventHandler NewFileInfoAvailable;

        /// <summary>
        /// To create a folder.
        /// </summary>
        /// <param name="parent">The MilarenFolder to create a folder under.</param>
        /// <param name="name">Name of the new folder.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFolder> CreateFolder(MilarenFolder parent, string name);

        /// <summary>
        /// To delete a file or folder.
        /// </summary>
        /// <param name="resource">The MilarenResource to be deleted.</param>
        /// <returns></returns>
        IMilarenResponse<bool> Delete(MilarenResource resource);

        /// <summary>
        /// This method calls Getinfo in a thread.
        /// </summary>
        /// <param name="id">Id of the resource.</param>
        /// <returns></returns>
        Task<IMilarenResponse<MilarenFolder>> GetFolderInformationAsync(string id);

        /// <summary>
        /// To get information about a specified folder.
        /// </summary>
        /// <param name="id">Id of the folder.</param>
        /// <returns>MilarenFolder object for the specified folder.</returns>
        IMilarenResponse<MilarenFolder> GetFolderInformation(string id);

        /// <summary>
        /// To get information about a specified file.
        /// Note: This method doesn't cache the response while GetFolderInformation does because the cache doesn't have id filtering.
        /// </summary>
        /// <param name="id">Id of the file.</param>
        /// <returns>MilarenFile object for the specified file.</returns>
        IMilarenResponse<MilarenFile> GetFileInformation(string id);

        /// <summary>
        /// To get the information about a folder and their children.
        /// </summary>
        /// <param name="id">The id of the folder.</param>
        /// <param name="fields">Fields to return.</param>
        /// <returns></returns>
        Task<IMilarenResponse<MilarenCollection<MilarenResource>>> GetFolderItemsAsync(string id, List<string> fields = null);

        /// <summary>
        /// To get the information about a folder and their children.
        /// </summary>
        /// <param name="id">The id of the folder.</param>
        /// <param name="fields">Fields to return.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenCollection<MilarenResource>> GetFolderItems(string id, List<string> fields = null);

        /// <summary>
        /// To search items.
        /// </summary>
        /// <param name="keyWord">keyWord to search for.</param>
        /// <param name="type">Item type to narrow search to. This can be file, folder or web_link.</param>
        /// <param name="ancestorIds">List of folder IDs to limit the search to.</param>
        /// <param name="fields">Only the specified fields will be returned in the response.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenCollection<MilarenResource>> Search(string keyWord, string type = null, List<string> ancestorIds = null, List<string> fields = null);

        /// <summary>
        /// To rename a file.
        /// </summary>
        /// <param name="file">Id of the file to rename.</param>
        /// <param name="newName">New name of the file.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFile> RenameFile(MilarenFile file, string newName);

        /// <summary>
        /// To rename a folder.
        /// </summary>
        /// <param name="folder">Id of the folder to rename.</param>
        /// <param name="newName">New name of the folder.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFolder> RenameFolder(MilarenFolder folder, string newName);

        /// <summary>
        /// To get a information about the user.
        /// </summary>
        /// <returns></returns>
        IMilarenResponse<MilarenUser> GetUser();

        /// <summary>
        /// To deauthenticate and remove the authenticated session information from client.
        /// </summary>
        /// <returns></returns>
        IMilarenResponse<bool> Logout();

        /// <summary>
        /// To create a shared item.
        /// </summary>
        /// <param name="id">The id of the file.</param>
        /// <param name="sharedLinkRequest">The shared link request object to get various parameters.</param>
        /// <param name="removeUnshareAt">(Optional) Remove the value property for unshared_at.</param>
        /// <param name="fields">Fields to return.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFile> CreateSharedLink(string id, MilarenSharedLinkRequest sharedLinkRequest, bool removeUnshareAt = false, List<string> fields = null);

        /// <summary>
        /// To create the shared link asynchronously. To be used by MilarenE when sharing currently downloaded files.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="sharedLinkRequest"></param>
        /// <param name="removeUnshareAt"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        Task<IMilarenResponse<MilarenFile>> CreateSharedLinkAsync(string id, MilarenSharedLinkRequest sharedLinkRequest, bool removeUnshareAt = false, List<string> fields = null);

        /// <summary>
        /// To create a shared folder link.
        /// </summary>
        /// <param name="id">The id of the file.</param>
        /// <param name="sharedLinkRequest">The shared link request object to get various parameters.</param>
        /// <param name="removeUnshareAt">(Optional) Remove the value property for unshared_at.</param>
        /// <param name="fields">Fields to return.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFolder> CreateSharedFolderLink(string id, MilarenSharedLinkRequest sharedLinkRequest, bool removeUnshareAt = false, List<string> fields = null);

        /// <summary>
        /// To get the shared info for a file.
        /// This method is used primarily by ILoginViewManager.
        /// </summary>
        /// <param name="file">MilarenFile for which we need the shared link.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFile> GenerateSharedLink(MilarenFile file);

        /// <summary>
        /// To remove the shared info from a file. 
        /// This method is used primarily by IShareManager.
        /// </summary>
        /// <param name="file">MilarenFile.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFile> RemoveSharedLink(MilarenFile file);

        /// <summary>
        /// To get the shared info for a folder.
        /// This method is used primarily by ILoginViewManager.
        /// </summary>
        /// <param name="folder">MilarenFolder for which we need the shared link.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFolder> GenerateSharedLink(MilarenFolder folder);

        /// <summary>
        /// To remove the expiry for a shared link.
        /// This method is used primarily by IShareManager.
        /// </summary>
        /// <param name="id">MilarenFile id.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFile> RemoveUnshareAt(string id);

        /// <summary>
        /// To get a list of recent folders and files.
        /// </summary>
        /// <returns></returns>
        IMilarenResponse<MilarenCollection<Recent>> GetRecentsForUser();

        /// <summary>
        /// Sends a new file preflight to milaren service and receives milaren upload and token
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="parentId"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        IMilarenResponse<MilarenPreflight> PreFlightNewFile(string fileName, string parentId, long size);

        /// <summary>
        /// Sends a new version preflight to milaren service and receives milaren upload and token
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        IMilarenResponse<MilarenPreflight> PreFlightNewVersion(string fileName, long size);

        /// <summary>
        /// Gets the current stream position
        /// </summary>
        /// <returns></returns>
        IMilarenResponse<EventOptions> EventOptions();

        /// <summary>
        /// Gets the user events from the current position
        /// </summary>
        /// <returns></returns>
        IMilarenResponse<UserEvents> UserEvents(string streamPosition, int limit = 100);

        Task LongPollSubscribe(Uri url, LongPollHandler handler, CancellationToken cancellationToken);

        IMilarenResponse<MilarenFile> Lock(string fileId, DateTime? expiresAt, bool isDownloadPrevented);

        IMilarenResponse<MilarenFile> Unlock(string fileId);

        Task DownloadFile(string id, string fileName, string sha1, CancellationToken cancellationToken,
            IMilarenProgress<int> progress, bool refresh);

        Task<IMilarenResponse<MilarenFile>> UploadFile(string path, string fileName, MilarenFolder destination, CancellationToken cancellationToken,
            IMilarenProgress<int> progress);

        Task<IMilarenResponse<MilarenFile>> UploadNewVersion(string path, string fileName, string fileId, CancellationToken cancellationToken,
            IMilarenProgress<int> progress);
    }

    /// <summary>
    /// Provides standard interface for login view manager
    /// </summary>
    public interface ILoginViewManager
    {
        event EventHandler UserLoggedIn;

        event EventHandler UserLoggedOut;

        string EnterpriseId { get; }

        void FetchUser();

        bool UserIsAuthenticated();

        MilarenUser AuthenticatedUser();

        bool IsEnterpriseUser();

        void Login();

        void Logout();

        void AuthenticateWithCode(string authCode);
    }

    /// <summary>
    /// Provides standard interface for the short polling functionality
    /// </summary>
    public interface IEventsManager
    {
        /// <summary>
        /// Fired when events were queued
        /// </summary>
        event EventHandler EventsReceived;

        /// <summary>
        /// Start Or Stop based on whether any documents require lock changed events
        /// </summary>
        void SubscribeUnsubscribeForEvents();

        /// <summary>
        /// Stops all attempts to poll events
        /// </summary>
        void Stop();
    }

    /// <summary>
    /// Provides standard interface for the long polling functionality
    /// </summary>
    public interface ILongPollManager
    {
        /// <summary>
        /// Fired when events were queued
        /// </summary>
        event EventHandler<UserEvents> LongPollEventReceived;

        /// <summary>
        /// Intializes the LongPoll manager by calling the Server for the current Stream position
        /// </summary>
        /// <returns></returns>
        bool Initialize();

        /// <summary>
        /// Long polls for any chnages on the server for the current user
        /// </summary>
        /// <returns>True if success, false otherwise</returns>
        Task<bool> Poll(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Provides standard interface for the long polling lock unlock events
    /// </summary>
    public interface ILongPollLockUnlockManager
    {
        event EventHandler LockUnlockEventReceived;

        void Start(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Provides standard interface for the filelock functionality
    /// </summary>
    public interface IFileLockUnlockManager
    {
        /// <summary>
        /// Fired when the lock status changes on the sharepoint file.
        /// </summary>
        EventHandler OnLockStatusChanged { get; set; }

        /// <summary>
        /// Get IsFileLocked info
        /// </summary>
        bool IsFileLocked { get; }

        /// <summary>
        /// The user who has locked the file
        /// </summary>
        MilarenUser CurrentMilarenFileLockedBy { get; }

        /// <summary>
        /// Indicates whether the filelock was initiated within the addin
        /// </summary>
        bool IsAutoLocked { get; }

        /// <summary>
        /// Used to indicate if the user clicked the close(X) icon while the temp file lock is being released
        /// </summary>
        bool UserCancelledClose { get; }

        /// <summary>
        /// Indicated if the milaren file is locked by current user
        /// </summary>
        /// <returns></returns>
        bool IsLockedByCurrentUser();

        /// <summary>
        /// This triggers the addin to place a lock on the current file
        /// </summary>
        void Lock();

        /// <summary>
        /// This triggers the addin to place a lock on the current file synchronously.
        /// </summary>
        /// <returns></returns>
        bool LockSync(DateTime? expiresAt = null);

        /// <summary>
        /// This triggers the addin to unlock the file
        /// </summary>
        void Unlock();

        /// <summary>
        /// This triggers the addin to unlock the file synchronous.
        /// </summary>
        /// <returns></returns>
        bool UnlockSync(string fileId = null);

        /// <summary>
        /// Refresh lock info for the current file synchronous.
        /// </summary>
        /// <returns></returns>
        void RefreshLockInformationSync();

        /// <summary>
        /// To be called by the addin when the document is about to be closed
        /// </summary>
        bool OnDocumentBeingClosed();
    }

    /// <summary>
    /// IShareViewManager is an interface that provide share functionality for each application.
    /// </summary>
    public interface IShareViewManager
    {
        event EventHandler<UserActionEventArgs> UserAction;

        event EventHandler SharedLinkModified;

        /// <summary>
        /// MilarenSharedLink for the current file.
        /// </summary>
        MilarenSharedLink SharedLink { get; }

        /// <summary>
        /// Indicates if the sharedlink is currently being fetched (true) or there is no process currently going on (false).
        /// </summary>
        bool GettingSharedInfo { get; set; }
        List<IAccessTypeWithLabel> AllowedAccessLevels { get; }
        int IndexForAccessLevel(MilarenSharedLinkAccessType accessType);
        void HandlePermissionChange(int indexSelected);
        void FetchSharedLink();
        void GenerateSharedLink();
        void ChangePermission(MilarenPermission permission);
        void ShowDatePicker();
        void ShowShareForm();
        void GetSharedLink(MilarenFile milarenFile,
            MilarenSharedLinkAccessType accessType,
            DateTime? expiry = null,
            MilarenPermission permission = null,
            bool removeUnshareAt = false);

        /// <summary>
        /// Remove the expiry on the shared link.
        /// </summary>
        void RemoveUnShareAt();

        /// <summary>
        /// Email the link.
        /// </summary>
        /// <param name="startDefaultMailClientProcess"></param>
        void EmailShareLink(bool startDefaultMailClientProcess = true);

        /// <summary>
        /// Copy the link to the clipboard.
        /// </summary>
        void CopyLink();

        /// <summary>
        /// Open the link in the default browser.
        /// </summary>
        void OpenSharedLink();

        /// <summary>
        /// Report User Action
        /// </summary>
        /// <param name="userAction">User Action</param>
        /// <param name="success">Is user action success</param>
        /// <param name="errorDetails">Any extra information in case of a failure</param>
        /// <param name="time">The time taken</param>
        void ReportUserAction(string userAction, bool success, string errorDetails, double time);
    }

    /// <summary>
    /// IFilePickerViewManager is an interface that provide file picker abstraction for each application.
    /// </summary>
    public interface IFilePickerViewManager
    {
        event EventHandler FolderFetchCompleted;

        event EventHandler<UserActionEventArgs> UserAction;

        /// <summary>
        /// The stack of breadcrumbs.
        /// </summary>
        List<IBackStackItem> BackStack { get; }

        /// <summary>
        /// LastViewedFolderId.
        /// </summary>
        string LastViewedFolderId { get; set; }

        IBackStackItem LastBackStackItem();

        /// <summary>
        /// CurrentViewState.
        /// </summary>
        /// <returns></returns>
        ViewState CurrentViewState();

        void SortByDate();

        void SortByOwner();

        void SortBySize();

        void SortByName();

        /// <summary>
        /// To delete all the files and folders within a file picker.
        /// </summary>
        void DeleteItem(MilarenResource resource);

        /// <summary>
        /// To rename a folder. 
        /// </summary>
        /// <param name="resource">MilarenResource to rename.</param>
        /// <param name="newName">New name of the file.</param>
        void RenameItem(MilarenResource resource, string newName);

        /// <summary>
        /// To create a new folder.
        /// </summary>
        /// <param name="name">Name of the new folder.</param>
        void CreateNewFolder(string name);

        /// <summary>
        /// This method is the most imperetive in the class. 
        /// The class always manages the files and folders in  _model.CurrentlyDisplayed.
        /// So to change directory (down or up) the user will call this method.
        /// </summary>
        /// <param name="folderId">Id of the target folder.</param>
        /// <param name="isRenameOrNewFolder">True if we are renaming a folder or creating a new folder.</param>
        void LoadFolder(string folderId, bool isRenameOrNewFolder = false);

        /// <summary>
        /// To search items.
        /// </summary>
        /// <param name="keyword">The keyword to search for.</param>
        /// <param name="focusOnFirstElement">Whether to focus on the first element.Make this false when you need to search while typing in the search milaren.
        /// Make this true on enter press.</param>
        void Search(string keyword, bool focusOnFirstElement = false);

        /// <summary>
        /// This method clears all the search results. (reloads the root folder).
        /// </summary>
        void RemoveSearch();

        /// <summary>
        /// To clear the backstack.
        /// </summary>
        void BackTrack();

        /// <summary>
        /// To refresh the contents of the current folder. This will trigger long lists to scroll to top. Do not use unless the folder content has absolutely changed.
        /// </summary>
        void Refresh(bool isRenameOrNewFolder = false);

        /// <summary>
        /// To show the folder picker.
        /// </summary>
        /// <param name="attachmentCount">Attachment count to reject in case of a copy request.</param>
        /// <returns></returns>
        MilarenFolder ShowFolderPicker(int attachmentCount);

        /// <summary>
        /// To show the folder picker and then the share taskpane.
        /// </summary>
        /// <returns></returns>
        IFolderPickerWithAccessResult ShowFolderPickerWithAccess(string folderId = null);

        /// <summary>
        /// The result of the filepicker merge operation.
        /// </summary>
        IAddFromMilarenPickerResult AddFromMilarenPickerResult { get; set; }

        /// <summary>
        /// Selects a milaren file. (To be used with the Milaren add in only)
        /// </summary>
        /// <returns>AddFromMilarenPickerResult object.</returns>
        IAddFromMilarenPickerResult ShowAddFromMilarenPicker();

        /// <summary>
        /// To show the Open File Picker.
        /// </summary>
        void ShowOpenFilePicker(string folderId = null);

        /// <summary>
        /// Saving the file to the milaren.
        /// </summary>
        /// <param name="isShareRequest"></param>
        void ShowSaveFilePicker(string folderId = null, bool isShareRequest = false, bool isViewRequest = false);
    }

    /// <summary>
    /// An interface that collects all the methods that will be required to modify and fetch recent files.
    /// </summary>
    public interface IRecentsViewManager
    {
        event EventHandler RecentsRefreshCompleted;

        /// <summary>
        /// The list of recent files.
        /// </summary>
        List<MilarenResource> RecentFiles { get; }

        /// <summary>
        /// The list of recent folders.
        /// </summary>
        List<MilarenResource> RecentFolders { get; }

        /// <summary>
        /// To fetch the Recents list.
        /// </summary>
        void FetchRecents();
    }

    /// <summary>
    /// IMilarenV2 is an interface that holds methods to work with milaren v2 api.
    /// </summary>
    public interface IMilarenV2
    {
        /// <summary>
        /// To get a information about the user.
        /// </summary>
        /// <returns></returns>
        IMilarenResponse<MilarenUser> GetUser(FileSession fileSession);

        /// <summary>
        /// To get information about a specified file.
        /// </summary>
        /// <param name="id">Id of the file.</param>
        /// <returns></returns>
        IMilarenResponse<MilarenFile> GetFileInformation(FileSession fileSession);

        /// <summary>
        /// To download milaren file.
        /// </summary>
        /// <param name="id">Id of the file.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="sha1"></param>
        /// <param name="progress">The progress.</param>
        /// <returns>a Task</returns>
        Task DownloadFile(FileSession fileSession, string fileName, CancellationToken cancellationToken, IMilarenProgress<int> progress, string versionId);

        /// <summary>
        /// To upload a new file.
        /// </summary>
        /// <param name="path">The path of the file to upload.</param>
        /// <param name="fileName">The name of the file to upload.</param>
        /// <param name="destination">The destination MilarenFolder.</param>
        /// <param name="preflightCheck"></param>
        /// <param name="progress">The progress.</param>
        /// <returns>IMilarenResponse MilarenFile.</returns>
        Task<IMilarenResponse<MilarenFile>> UploadFile(FileSession fileSession, string path, string fileName, MilarenFolder destination, CancellationToken cancellationToken, IMilarenProgress<int> progress, MilarenPreflight preflightCheck, string sha1);

        /// <summary>
        /// To upload a newer version of a File.
        /// </summary>
        /// <param name="path">The path of the file to upload.</param>
        /// <param name="fileName">The name of the file to upload.</param>
        /// <param name="fileId">The id of the file to upload.</param>
        /// <param name="preflightCheck"></param>
        /// <param name="progress">The progress.</param>
        /// <returns>IMilarenResponse MilarenFile.</returns>
        Task<IMilarenResponse<MilarenFile>> UploadNewVersion(FileSession fileSession, string path, string fileName, CancellationToken cancellationToken, IMilarenProgress<int> progress, MilarenPreflight preflightCheck, string sha1);

        /// <summary>
        /// Sends a new file preflight to milaren service and receives milaren upload and token
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="parentId"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        IMilarenResponse<bool> PreFlightNewFile(FileSession fileSession, string fileName, string parentId, long size, out MilarenPreflight preflightResult);

        /// <summary>
        /// Sends a new version preflight to milaren service and receives milaren upload and token
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        IMilarenResponse<bool> PreFlightNewVersion(FileSession fileSession, long size, out MilarenPreflight preflightResult);

        /// <summary>
        /// Gets the authentication token.
        /// </summary>
        /// <param name="authorizationCode">The authorization code returned after the user grants permissions.</param>
        /// <returns>IMilarenResponse.</returns>
        IMilarenResponse<IOAuthSession> AuthorizeClient(string authorizationCode);

        /// <summary>
        /// To refresh the access token.
        /// </summary>
        /// <returns>IMilarenResponse.</returns>
        IMilarenResponse<IOAuthSession> RefreshAccessToken(FileSession fileSession);
    }

    /// <summary>
    /// A back stack item for IFilePickerViewManager. FileClient uses his to interface with the filepicker.
    /// </summary>
    public interface IBackStackItem
    {
        /// <summary>
        /// Keyword searched.
        /// </summary>
        string SearchKeyword { get; set; }

        /// <summary>
        /// Parent of the current folder.
        /// </summary>
        MilarenFolder Parent { get; set; }

        /// <summary>
        /// Current folder's child resource.
        /// </summary>
        List<MilarenResource> ChildResources { get; set; }
    }

    public interface IAddFromMilarenPickerResult
    {
        List<MilarenResource> SelectedResources { get; set; }

        /// <summary>
        /// This stores the selected access type for shared link
        /// </summary>
        MilarenSharedLinkAccessType AccessType { get; set; }
    }

    public interface IFolderPickerWithAccessResult
    {
        // The folder selected by the user
        MilarenFolder SelectedFolder { get; set; }

        // The access type for the selected folder
        MilarenSharedLinkAccessType AccessType { get; set; }
    }

    /// <summary>
    /// Represents the state of the FilePickerView.
    /// </summary>
    public enum ViewState
    {
        Folder,    //Current view is a folder.

        SearchResult, //Current view is a search result.

        Empty
    }

    /// <summary>
    /// Access type with label used in share permissions
    /// </summary>
    public interface IAccessTypeWithLabel
    {
        MilarenSharedLinkAccessType AccessType { get; set; }

        string AccessLabel { get; set; }
    }

    public interface IXmlSerializerWrapper
    {
        T Load<T>(string path) where T : class;

        T Load<T>(string path, SerializedFormat serializedFormat) where T : class;

        T Load<T>(string path, Type[] extraTypes) where T : class;

        T Load<T>(string fileName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageDirectory) where T : class;

        T Load<T>(string fileName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageDirectory, SerializedFormat serializedFormat) where T : class;

        T Load<T>(string fileName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageDirectory, Type[] extraTypes) where T : class;

        void Save<T>(T serializableObject, string path) where T : class;

        void Save<T>(T serializableObject, string path, SerializedFormat serializedFormat) where T : class;

        void Save<T>(T serializableObject, string path, Type[] extraTypes) where T : class;

        void Save<T>(T serializableObject, string fileName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageDirectory) where T : class;

        void Save<T>(T serializableObject, string fileName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageDirectory, SerializedFormat serializedFormat) where T : class;

        void Save<T>(T serializableObject, string fileName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageDirectory, Type[] extraTypes) where T : class;
    }

    public enum SerializedFormat
    {
        Binary,

        Document
    }

    /// <summary>
    /// UserActionEventArgs.
    /// </summary>
    public class UserActionEventArgs : EventArgs
    {
        public UserActionEventArgs(string actionName, bool error, string errorDetails, double timeToProcessUserAction)
        {
            ActionName = actionName;
            TimeToProcessUserAction = timeToProcessUserAction;
            Error = error;
            ErrorDetails = errorDetails;
        }

        /// <summary>
        /// Gets action name.
        /// </summary>
        public string ActionName { get; private set; }

        /// <summary>
        /// Gets a value indicating whether error is present.
        /// </summary>
        public bool Error { get; private set; }

        /// <summary>
        /// Gets the error details.
        /// </summary>
        public string ErrorDetails { get; private set; }

        /// <summary>
        /// Gets or sets time taken to process user action.
        /// </summary>
        public double TimeToProcessUserAction { get; set; }
    }

    public delegate void LongPollHandler(LongPollResponse e);

    public interface IOAuthSession
    {
        string AccessToken { get; set; }

        int ExpiresIn { get; set; }

        string RefreshToken { get; set; }

        string TokenType { get; set; }
    }

    public interface IV2ClientInfo
    {
        string ClientId { get; }

        string ClientSecret { get; }

        IWebProxy Proxy { get; set; }

        string UserAgent { get; set; }
    }
}
