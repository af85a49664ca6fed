/*
 * Keeps one locally opened copy of a remote file in step with its online version. Each instance
 * owns a directory that holds the working file, a "temp" folder of snapshot copies waiting to
 * upload, and a metadata store. Constructors either reload that state from an existing directory
 * or create a new directory from a JSON request. UpdateToLatestAsync refreshes the session and
 * hands off to PerformUpdateToLatestAsync, which either downloads a newer online version or tidies
 * the folder. Watcher change events copy the working file into temp and queue it. A single
 * background task drains that queue through Upload, which uploads a new version or, on a conflict,
 * a new copy. lockTask guards the pending counter and the handoff of the drainer task, and padlock
 * serializes update checks.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Solnoto.App;
using Solnoto.Extensions;
using Solnoto.Files.Exceptions;
using FileNotFoundException = Solnoto.Files.Exceptions.FileNotFoundException;
using Solnoto.Notifications;
using Solnoto.Properties;
using Solnoto.Util;

using NorvaVia.Abstractions;
using Milaren.FileSharing;
using Milaren.FileSharing.Providers.V2;

using NorvaVia.Api;
using NorvaVia.Api.V2;

using Milaren.Metrics.Reporter;
using Milaren.Metrics.Reporter.Metrics;
using Milaren.Utilities;
using Milaren.Utilities.IO;
using Milaren.Utilities.UI;
using Milaren.Utilities.Util;

using Newtonsoft.Json.Linq;

using Milaren.Notifications;
using ActiveNotification = Milaren.Notifications.Notification;

namespace Solnoto.Files
{
    /// <summary>
    /// Dispose only stops the watcher. A running drainer task and any open notification are left as
    /// they are.
    /// </summary>
    class SyncedFile : ISyncedFile, IDisposable
    {
        /// <summary>
        /// Used by PreemptiveMilarenFileCheck. Because the loop runs while attempt &lt;= 3 and
        /// attempt is incremented first, up to four GetFileInformation calls and three token
        /// refreshes can happen before an UnauthorizedException escapes.
        /// </summary>
        private const int TOKEN_REFRESH_ATTEMPT_LIMIT = 3;
        /// <summary>
        /// Sleep before each retry of the preflight check, so the worst case spends 3 × 5000 ms =
        /// 15 seconds waiting before giving up.
        /// </summary>
        private const int TOKEN_REFRESH_TIMEOUT_MS = 5000;

        /// <summary>
        /// Static, so the cached user is shared by every SyncedFile instance. The first successful
        /// GetCurrentUser through any session fills it. MilarenUser(), RecordMetric and the upload
        /// metric read it without refetching.
        /// </summary>
        private static MilarenUser milarenUser;

        /// <summary>
        /// Paths of snapshot files in the temp folder, in first-in first-out order. Only the
        /// StartPendingUploads task dequeues them for upload. PendingUploadsQty is counted
        /// separately and is not derived from this queue's size.
        /// </summary>
        private readonly ConcurrentQueue<string> pendingUploads = new ConcurrentQueue<string>();

        private readonly IFileSessionFactory fileSessionFactory;
        private readonly IFileSystem fileSystem;
        private readonly ISyncedFileMetadataFactory syncedFileMetadataFactory;
        private readonly IMessageService messageService;
        private readonly INotificationService notificationService;
        private readonly IFileWatcher fileWatcher;
        private readonly FileChecksumCalculator fileChecksumCalculator;
        private readonly IFileExtensionValidator fileExtension;
        private readonly IApiFacade apiFacade;

        private readonly INorvaViaEnvironment environment;
        /// <summary>
        /// Guards every change to PendingUploadsQty except EmptyPendingUploadsQueue's reset. It
        /// also guards the check-then-start of pendingUploadsTask and the drainer's empty-queue
        /// exit, so at most one drainer runs at a time.
        /// </summary>
        private readonly object lockTask = new object();
        /// <summary>
        /// Held by PerformUpdateToLatestAsync while it fetches online info and decides between
        /// download and cleanup. It covers only starting the returned task, not its completion.
        /// </summary>
        private readonly object padlock = new object();

        /// <summary>
        /// Null, or completed, when no drainer is running. The drainer sets it back to null itself,
        /// under lockTask, when it finds the queue empty.
        /// </summary>
        private Task pendingUploadsTask;
        /// <summary>
        /// Overwritten with the injected system time each time OnLocalFileChanged accepts a change
        /// for upload.
        /// </summary>
        private DateTimeOffset lastModificationEventReceived = DateTimeOffset.Now;

        /// <summary>
        /// Name of this entry's directory. It is passed as the session key to fileSessionFactory.
        /// The reload constructor takes it from the last path segment; the fresh constructor makes
        /// it from a short GUID.
        /// </summary>
        private readonly string id;
        private FileSession fileSession;
        private ISyncedFileMetadata metadata;
        private string directoryPath;
        private string tempFolderPath;
        private ISystemTime systemTime;
        private INetworkState networkState;
        private ActiveNotification activeNotification;
        private IIOManagerFactory fileIOMemoryFactory;
        private IDialogManager dialogManager;

        // Metrics
        private IMetricsSender metricsSender;
        /// <summary>
        /// Seconds, not milliseconds: CopyFileToTemporaryFolder passes it to TimeSpan.FromSeconds
        /// as its join timeout.
        /// </summary>
        private int processFileTimeOut;
        private Metric.InstalationTypes installationType;

        /// <summary>
        /// Base constructor that both public constructors chain to. It therefore subscribes to
        /// watcher events before either of them calls StartWatching. When no apiFacade is given,
        /// V2Api.GetInstance() is used for downloads and uploads.
        /// </summary>
        public SyncedFile(IFileSessionFactory fileSessionFactory,
            IFileSystem fileSystem,
            IFileWatcher fileWatcher,
            ISyncedFileMetadataFactory syncedFileMetadataFactory,
            FileChecksumCalculator fileChecksumCalculator,
            INotificationService notificationService,
            IMessageService messageService,
            ISystemTime systemTime,
            INetworkState networkState,
            IFileExtensionValidator fileExtension,
            IIOManagerFactory fileIOMemoryFactory,
            IDialogManager dialogManager,
            INorvaViaEnvironment environment,
            IMetricsSenderBuilder metricsSenderBuilder,
            IApiFacade apiFacade = null)
        {
            this.notificationService = notificationService;
            this.fileSessionFactory = fileSessionFactory;
            this.fileSystem = fileSystem;
            this.fileWatcher = fileWatcher;
            this.syncedFileMetadataFactory = syncedFileMetadataFactory;
            this.fileChecksumCalculator = fileChecksumCalculator;
            this.messageService = messageService;
            this.PendingUploadsQty = 0;
            this.systemTime = systemTime;
            this.networkState = networkState;
            this.fileExtension = fileExtension;
            this.fileIOMemoryFactory = fileIOMemoryFactory;
            this.dialogManager = dialogManager;
            this.environment = environment;

            this.metricsSender = metricsSenderBuilder.Build();

            // The handler ignores sender and args. Each watcher event runs the full change path on
            // whatever thread the watcher raises it.
            this.fileWatcher.ChangeDetected += (o, e) => this.OnLocalFileChanged();

            this.processFileTimeOut = this.environment.GetCopyFileTimeOut();
            this.installationType = this.environment.MetricType;

            this.apiFacade = apiFacade ?? V2Api.GetInstance();
        }

        /// <summary>
        /// Reload constructor for a directory left by an earlier run. It derives State from the
        /// metadata flags. For entries that are not deleted it restores identity and the session,
        /// starts watching, re-queues leftover snapshots, and calls InitializeUploads to start
        /// draining them.
        /// </summary>
        public SyncedFile(IFileSessionFactory fileSessionFactory,
            IFileSystem fileSystem,
            IFileWatcher fileWatcher,
            ISyncedFileMetadataFactory syncedFileMetadataFactory,
            FileChecksumCalculator fileChecksumCalculator,
            INotificationService notificationService,
            IMessageService messageService,
            string directoryPath,
            ISystemTime systemTime,
            INetworkState networkState,
            IFileExtensionValidator fileExtension,
            IIOManagerFactory fileIOMemoryFactory,
            IDialogManager dialogManager,
            INorvaViaEnvironment environment,
            IMetricsSenderBuilder metricsSenderBuilder,
            IApiFacade apiFacade = null

            ) : this(fileSessionFactory, fileSystem, fileWatcher, syncedFileMetadataFactory, fileChecksumCalculator,
                notificationService, messageService, systemTime, networkState, fileExtension, fileIOMemoryFactory, dialogManager,
                environment, metricsSenderBuilder, apiFacade)
        {
            Logging.Debug("Initializing SyncedFile on " + directoryPath);

            this.DirectoryPath = directoryPath;
            this.fileIOMemoryFactory = fileIOMemoryFactory;

            this.metadata = this.syncedFileMetadataFactory.Build(this.DirectoryPath);

            // The deleted flag is checked first, so a directory carrying both flags loads as
            // Deleted. One with neither flag loads as Ready.
            this.State = this.metadata.ReadDeletedFlag() ? SyncedFileState.Deleted
                : this.metadata.ReadDownloadingFlag() ? SyncedFileState.Downloading
                : SyncedFileState.Ready;

            if (this.State != SyncedFileState.Deleted)
            {
                // These reads, the session and id are only set for entries that are not deleted. A
                // Deleted instance keeps them null, and PerformUpdateToLatestAsync refuses it
                // before using them.
                this.FileId = this.metadata.ReadFileId();
                this.FileName = this.metadata.ReadFileName();
                this.SharedLink = this.metadata.ReadSharedLink();
                this.SharedAccessCode = this.metadata.ReadSharedAccessCode();
                this.id = this.fileSystem.Path.GetFileName(directoryPath);

                try
                {
                    // This overload also receives the stored shared link and access code, so a
                    // session rebuilt from disk keeps shared-link access.
                    this.fileSession = this.fileSessionFactory.GetServiceInstance(this.FileId, this.id, this.fileIOMemoryFactory, SharedLink, SharedAccessCode);
                }
                catch (FileSessionInvalidStateException ex)
                {
                    Logging.LogException(ex, Logging.GetModuleAndMethodName(), Logging.LogLevel.Error);
                    // The directory is removed recursively before rethrowing, so the same broken
                    // entry is not found again by a later reload.
                    this.fileSystem.Directory.Delete(this.DirectoryPath, true);
                    throw;
                }

                Logging.Debug(string.Format("[{0}] SyncedFile {1} initialized with state: {2}", this.FileId, this.FileName, this.State));

                StartWatching();

                //Start uploading files still in temp folder in order of creation
                foreach (var t in this.fileSystem.Directory.EnumerateFiles(this.tempFolderPath)
                    .OrderBy(filePath => this.fileSystem.FileInfo.FromFileName(filePath).LastWriteTime))
                    AddPendingUpload(t);


                //Open file performance metric
                this.OpenFileMetric = new OpenWithPerformanceMetric(Milaren.Utilities.MilarenComponent.Components.Edit,
                    this.installationType, this.SharedLink != null);
                // Milliseconds from the Unix epoch (1970-01-01) to now in UTC, recorded as the
                // moment the open request was received.
                this.OpenFileMetric.ElapsedMillisecondsToReciveRequest =
                    DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
                // Runs after the leftover snapshots are queued, so its own local-changes check
                // compares against the newest of them.
                this.InitializeUploads();
            }
            else
            {
                Logging.Debug(string.Format("[{0}] SyncedFile initialized with state: DELETED", this.FileId));
            }
        }

        /// <summary>
        /// Constructor for a new open request. It creates a new directory named by a fresh id under
        /// rootFolderPath and persists the file id plus any shared link and access code from the
        /// request. State starts as NotReady. fileSession stays null here; UpdateToLatestAsync
        /// assigns it.
        /// </summary>
        public SyncedFile(IFileSessionFactory fileSessionFactory,
            IFileSystem fileSystem,
            IFileWatcher fileWatcher,
            ISyncedFileMetadataFactory syncedFileMetadataFactory,
            FileChecksumCalculator fileChecksumCalculator,
            INotificationService notificationService,
            IMessageService messageService,
            string fileId,
            JObject jsonRequest,
            string rootFolderPath,
            ISystemTime systemTime,
            INetworkState networkState,
            IFileExtensionValidator fileExtension,
            IIOManagerFactory fileIOMemoryFactory,
            IDialogManager dialogManager,
            INorvaViaEnvironment environment,
            IMetricsSenderBuilder metricsSenderBuilder,
            IApiFacade apiFacade = null)
            :this(fileSessionFactory, fileSystem, fileWatcher, syncedFileMetadataFactory, fileChecksumCalculator,
                notificationService, messageService, systemTime, networkState, fileExtension, fileIOMemoryFactory, dialogManager,
                environment, metricsSenderBuilder, apiFacade)
        {
            string obfuscateRequest = SecurityUtils.Obfuscate(jsonRequest);

            Logging.Debug("[" + fileId + "] Initializing SyncedFile, request: " + obfuscateRequest + ", rootFolder: " + rootFolderPath);

            this.FileId = fileId;
            // A new short GUID made file-system-safe, so every new open of the same file id gets
            // its own directory.
            this.id = FileSystemUtils.ToFileSystemSafe(Guid.NewGuid().ToShortString());

            this.DirectoryPath = this.fileSystem.Path.Combine(rootFolderPath, id);

            this.metadata = this.syncedFileMetadataFactory.Build(this.DirectoryPath);
            this.fileIOMemoryFactory = fileIOMemoryFactory;

            // The directory must exist before WriteFileId and the other metadata writes below.
            this.fileSystem.Directory.CreateDirectory(this.DirectoryPath);

            this.metadata.WriteFileId(fileId);
            this.State = SyncedFileState.NotReady;

            // Value<string> gives null for a missing key. Null and empty values both skip the
            // write, so metadata only ever holds non-empty links and codes.
            if (!string.IsNullOrEmpty(jsonRequest.Value<string>("shared_link")))
            {
                this.SharedLink = jsonRequest["shared_link"].ToString();
                this.metadata.WriteSharedLink(this.SharedLink);
            }

            if (!string.IsNullOrEmpty(jsonRequest.Value<string>("shared_access_code")))
            {
                this.SharedAccessCode = jsonRequest["shared_access_code"].ToString();
                this.metadata.WriteSharedAccessCode(this.SharedAccessCode);
            }

            // Creates the temp folder and starts the drainer. State is NotReady here, so
            // InitializeUploads skips its local-changes comparison.
            this.InitializeUploads(); //method may upload a change made while this file wasn't in Watching state
        }

        public event EventHandler FileUploadHandled;
        public event EventHandler AllPendingChangesHandled;

        public SyncedFileState State { get; private set; }
        public string FileId { get; private set; }
        public OpenWithPerformanceMetric OpenFileMetric { get; set; }

        /// <summary>
        /// Recomputed on each read from DirectoryPath and FileName. It changes when ProcessFileName
        /// assigns a new name, and the watcher and notifications key on it.
        /// </summary>
        public string FilePath
        {
            get { return this.fileSystem.Path.Combine(this.DirectoryPath, this.FileName); }
        }
        public string FileName { get; set; }
        public int PendingUploadsQty { get; private set; }

        /// <summary>
        /// The setter keeps tempFolderPath paired with the directory as "&lt;dir&gt;/temp". Assign
        /// this property rather than the field, or snapshots would go to a stale folder.
        /// </summary>
        public string DirectoryPath
        {
            get { return this.directoryPath; }
            set
            {
                this.directoryPath = value;
                this.tempFolderPath = this.fileSystem.Path.Combine(this.directoryPath, "temp");
            }
        }

        public string SharedLink { get; set; }
        public string SharedAccessCode { get; set; }

        [ExcludeFromCodeCoverage]
        public MilarenUser MilarenUser()
        {
            try
            {
                if (milarenUser == null) 
                    this.fileSession.GetCurrentUser(out milarenUser);

                return milarenUser;
            } 
            catch (Exception e)
            {
                Logging.Error(string.Format("Error trying to get current user data. Error: {0}", e));
                return null; 
            }
        }

        /// <summary>
        /// Compares the SHA-1 of the working file with the synced SHA-1 in metadata. A differing
        /// hash alone is not enough: the validator must also report the file as archived, or the
        /// pending-upload flag must be set. Example: hash differs, not archived, no flag, gives
        /// false.
        /// </summary>
        public bool HasLocalChanges()
        {
            var isArchived = this.fileExtension.IsFileArchived(this.fileSystem, this.FilePath);

            var fileInfo = this.fileSystem.FileInfo.FromFileName(this.FilePath);

            // Hashing reads the file. For read-only files the access time captured beforehand is
            // written back afterwards.
            var lastAccessTimeTempSource = fileInfo.LastAccessTime;
            var fileSha1 = this.fileChecksumCalculator.ComputeFileSha1(this.FilePath);

            if (fileInfo.IsReadOnly)
            {
                fileInfo.LastAccessTime = lastAccessTimeTempSource;
            }

            var currentSyncedSha1 = this.metadata.ReadSyncedSha1();

            var pendingUpload = metadata.ReadPendingUploadFlag();

            return (!fileSha1.Equals(currentSyncedSha1) && isArchived)  // file was changed and it is an archive
                || (!fileSha1.Equals(currentSyncedSha1) && pendingUpload);  // file was changed but it has pending upload
        }

        /// <summary>
        /// Rebinds an existing entry to a new request. It rebuilds the session from the request,
        /// persists a changed shared link or access code, optionally runs the consent prompt,
        /// stores the token scope, and then delegates to PerformUpdateToLatestAsync. A
        /// MilarenClientServiceException from session creation deletes the whole entry directory.
        /// </summary>
        public Task UpdateToLatestAsync(JObject request)
        {
            // Update session with new version of token,
            // this will contain the file request id in fileSession.RequestFileID
            try
            {
                this.fileSession = this.fileSessionFactory.GetServiceInstance(this.FileId, request, this.id);

                if (this.fileSession.SharedLink != this.SharedLink)
                {
                    this.SharedLink = this.fileSession.SharedLink;
                    this.metadata.WriteSharedLink(this.SharedLink);
                }

                if (this.fileSession.SharedAccessCode != this.SharedAccessCode)
                {
                    this.SharedAccessCode = this.fileSession.SharedAccessCode;
                    this.metadata.WriteSharedAccessCode(this.SharedAccessCode);
                }
            }
            catch (MilarenClientServiceException)
            {
                // fileId is in request and doesn't match fileId path
                // break execution and return to handleMessage where 'Invalid input' will be logged
                this.fileSystem.Directory.Delete(this.DirectoryPath, true);
                throw;
            }

            TokenScope tokenScopeEnum = TokenScope.File;
            var tokenScopeRequest = request.Value<string>("token_scope");
            // Scope is File only when token_scope equals "file", ignoring case. For example,
            // "FILE" gives File, while "folder", blank or missing gives Folder. Upload and
            // HandleUploadResult read the stored scope to choose between saving to desktop and
            // creating a new copy.
            if (string.IsNullOrWhiteSpace(tokenScopeRequest) || !tokenScopeRequest.Equals("file", StringComparison.OrdinalIgnoreCase))
            {
                tokenScopeEnum = TokenScope.Folder;
            }

            // A missing require_consent key reads as false. When the flag is true and the user
            // declines, RecordMetric throws ConsentNotGrantedException, so neither the scope write
            // nor the update below runs.
            if (request.Value<bool>("require_consent"))
            {
                this.RecordMetric(request);
            }

            // We need to store this since when getting the new name we need to check
            // if we are downloading a new copy of a file that was renamed online, if that
            // is the case and there were no changes done locally we should not save that as 
            // new copy
            metadata.WriteTokenScope(tokenScopeEnum);

            return this.PerformUpdateToLatestAsync();
        }

        /// <summary>
        /// Refuses a Deleted entry. Under padlock it fetches online info, which may throw after
        /// notifying, and resolves the name, which throws FileObsoleteException on an online
        /// rename. It then either downloads a newer version or runs cleanup. The returned task
        /// carries any download failure. The optional apiProvider overrides apiFacade for the
        /// download only.
        /// </summary>
        public Task PerformUpdateToLatestAsync(IApiFacade apiProvider = null)
        {
            if (this.State == SyncedFileState.Deleted)
            {
                throw new InvalidOperationException("File is deleted");
            }

            Task updateTask = Task.CompletedTask;

            lock (this.padlock)
            {
                // Fetch the name of the file online
                var milarenFile = this.GetMilarenFile();

                // Process the name of the file online to determine the right name
                this.ProcessFileName(milarenFile);

                // "Newer" means only that the online SHA-1 differs from the last synced SHA-1
                // stored in metadata.
                if (this.IsOnlineVersionNewer(milarenFile))
                {
                    if (this.State == SyncedFileState.Ready)
                    {
                        // Local edits are checked only in Ready state. When they exist, the
                        // working file is copied to the desktop before the download overwrites it.
                        if (this.HasLocalChanges())
                            this.fileSystem.FileInfo.FromFileName(this.FilePath).CopyToDesktopWithDuplicateCheck(this.fileSystem);
                    }

                    updateTask = this.DownloadAsync(milarenFile, apiProvider);
                }
                else
                {
                    // We are not updating, update the last access time
                    updateTask = Task.Factory.StartNew(this.OnLocalCopyUpdated);
                }
            }

            return updateTask;
        }

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            this.fileWatcher.Stop();
        }

        /// <summary>
        /// Fetches online info and validates the result code. It rejects a disallowed extension,
        /// after marking the entry deleted, and a download-preventing lock held by another user. On
        /// any failure with file info available, it shows a notification and rethrows.
        /// </summary>
        protected MilarenFile GetMilarenFile()
        {
            MilarenFile milarenFile = null;
            MilarenUser user = null;
            try
            {
                var fileInfoResult = this.fileSession.GetFileInformation(out milarenFile);
                this.HandleGetFileInfoResult(fileInfoResult);

                var fileName = milarenFile.Name;
                var splitName = fileName.Split('.');

                // Last dot-separated part, or the whole name when there is no dot. For example,
                // "report.v2.xlsx" gives "xlsx" and "README" gives "README".
                var extension = splitName.Count() > 1 ? splitName[splitName.Count()-1] : splitName[0];

                if (this.fileExtension.IsInvalidExtension(extension))
                {
                    this.MarkForDeletion();
                    throw new UnsupportedExtensionException(string.Format("Can't handle files having {0} as extension", extension));
                }

                if (milarenFile.Lock != null)
                {
                    if (milarenFile.Lock.IsDownloadPrevented)
                    {
                        // The lock is accepted only when the current user can be fetched and
                        // matches the lock creator's id. A failed user lookup is treated as
                        // another user holding the lock.
                        if (this.fileSession.GetCurrentUser(out user) != GetCurrentUserResult.OK ||
                            milarenFile.Lock.CreatedBy.Id != user.Id)
                        {
                            throw new FileLockedException(this.FileId, milarenFile.Name);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // When no file object came back, no notification is shown and the exception just
                // propagates.
                if (milarenFile != null)
                {
                    if (e is FileLockedException)
                    {
                        var fileLockedNotificationContent = new NotificationContent(
                                Resources.UnableToOpenMessageTitle,
                                String.Format(Resources.CouldNotBeOpenedNotificationText, milarenFile.Name));

                        notificationService.CreateNotification(fileLockedNotificationContent, milarenFile.Id);
                        this.messageService.ShowMessage(String.Format(Resources.DownloadFileLockedMessageText, milarenFile.Name), Resources.DownloadFileLockedMessageTitle, MessageButton.OK, MessageIcon.Warning, this.dialogManager);
                        // Only the persisted deleted flag is written here. State and the watcher
                        // stay as they are until the entry is reloaded.
                        this.metadata.WriteDeletedFlag();
                    }
                    else
                    {
                        var notificationContent = new NotificationContent(
                                Resources.UnableToOpenNotificationTitle,
                                String.Format(Resources.CouldNotBeOpenedNotificationText, milarenFile.Name));

                        notificationService.CreateNotification(notificationContent, milarenFile.Id);
                    }
                    
                    // The notification created just above is closed again through the same file
                    // id.
                    notificationService.CloseNotification(milarenFile.Id);
                }

                throw e;
            }

            return milarenFile;
        }

        /// <summary>
        /// Derives a file-system-safe local name from the online name. If the snapshot path would
        /// be too long, it marks the entry deleted and throws. If a different name was already in
        /// use, it asks the user and then throws FileObsoleteException either way. FileName is only
        /// assigned when there was no earlier name or the name is unchanged.
        /// </summary>
        protected void ProcessFileName(MilarenFile milarenFile)
        {
            // We have to do this in order to avoid having duplicate files and folders inconsistency

            var currentName = this.FileName;
            var newName = FileSystemUtils.ToFileSystemSafe(milarenFile.Name);
            // Measured against the temp folder because snapshots are copied there. Example: a
            // 200-character temp path plus separator plus a 59-character name gives 260, which is
            // rejected.
            if (Path.Combine(this.tempFolderPath, newName).Length >= 260)
            {
                Logging.Error("[{0}] Filename too long", FileId);
                Logging.Debug("[{0}] The intended filename was: {1}", FileId, newName);
                this.MarkForDeletion();
                ShowErrorMessage(Resources.FilePathInvalidMessageTitle, Resources.FilePathInvalidMessageText);
                throw new PathTooLongException("Filename too long");
            }
            // On the first download currentName is empty, so the online name is simply adopted.
            if (!string.IsNullOrEmpty(currentName) && !newName.Equals(currentName))
            {
                Logging.Info("[{0}] The file was renamed online", FileId);
                Logging.Debug("[{0}] Old name: {1}, new name: {2}", FileId, currentName, milarenFile.Name);
                var updateLocalFileOption = string.Format(Resources.OpenFileWithNewNameAndStopMonitoringOld, milarenFile.Name, this.FileName);
                var useOldFileNameOption = string.Format(Resources.CancelOpenWithAndContinueMonitoringOld, FileName);

                // The dialog returns the index of the chosen option. 0, the first option, marks
                // this entry for deletion; any other value keeps it.
                if (this.messageService.ShowQueryDialog(Resources.FileWasRenamedOnMilarenSinceLastEdition, this.dialogManager, updateLocalFileOption, useOldFileNameOption) != 0)
                {
                    Logging.Info("[{0}] User selected use old filename, no other action need for file.", FileId);
                }
                else
                {
                    Logging.Info("[{0}] User selected delete old file and download new. Marking old file for deletion.", FileId);
                    this.MarkForDeletion();
                    Logging.Info("[{0}] Done.", FileId);
                }

                // Thrown after either choice, so the caller's update stops and this entry never
                // switches names in place.
                throw new FileObsoleteException(this.FileId, this.FileName);
            }

            this.FileName = newName;
        }

        /// <summary>
        /// Matches names ending in .xls, .mpp, .accdb or .mdb in any case. "Budget.XLS" matches,
        /// while "budget.xlsx" does not because $ anchors right after the extension.
        /// OnLocalFileChanged uses this to drop writes that come soon after a download.
        /// </summary>
        private static bool HasExtensionThatModifiesFile(string fileName)
        {
            string extensions = "XLS|MPP|ACCDB|MDB";
            Regex regExp = new Regex(@"(.*?)\.(" + extensions + ")$", RegexOptions.IgnoreCase);
            return regExp.IsMatch(fileName);
        }

        [ExcludeFromCodeCoverage]
        private bool IsOnlineVersionNewer(MilarenFile milarenFile)
        {
            var sha1 = this.metadata.ReadSyncedSha1();

            return !sha1.Equals(milarenFile.Sha1);
        }

        [ExcludeFromCodeCoverage]
        private void OnLocalCopyUpdated()
        {
            this.metadata.WriteLastAccessTimestamp();

            foreach (var fileInfo in this.fileSystem.DirectoryInfo.FromDirectoryName(this.DirectoryPath).EnumerateFiles())
            {
                if (fileInfo.Name != this.FileName)
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception ex)
                    {
                        Logging.Debug("[{0}] Failed to delete file, it's probably in use.", this.FileId);
                        Logging.LogException(ex, string.Empty, Logging.LogLevel.Debug);
                    }
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void StartPendingUploads()
        {
            lock (this.lockTask)
            {
                if (this.pendingUploadsTask == null || this.pendingUploadsTask.IsCompleted)
                {
                    this.pendingUploadsTask = Task.Factory.StartNew(() =>
                    {
                        while (true)
                        {
                            string pendingUploadPath;
                            lock (this.lockTask)
                            {
                                if (!this.pendingUploads.TryDequeue(out pendingUploadPath))
                                {
                                    this.pendingUploadsTask = null;
                                    break;
                                }
                            }

                            Logging.Info("[{0}] Processing new pending upload", this.FileId);
                            this.Upload(pendingUploadPath);

                            // Upload's finally block has already decremented the counter, so zero
                            // here means no more snapshots are counted as waiting.
                            if (this.PendingUploadsQty == 0)
                            {
                                if (this.AllPendingChangesHandled != null)
                                {
                                    this.AllPendingChangesHandled(this, EventArgs.Empty);
                                }
                            }
                        }
                    });
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void InitializeUploads()
        {
            this.fileSystem.DirectoryInfo.FromDirectoryName(this.tempFolderPath).Create();
            this.StartPendingUploads();

            if (this.State == SyncedFileState.Ready && this.HasLocalChanges())
            {
                bool isDifferentFile = true;
                var tempDir = this.fileSystem.DirectoryInfo.FromDirectoryName(this.tempFolderPath);
                var tempFiles = tempDir.GetFiles();
                // Picks a file whose CreationTime equals the maximum, the first one on ties. On an
                // empty array FirstOrDefault never invokes the predicate, so Max is not called on
                // an empty sequence.
                var lastTempFile = tempFiles.FirstOrDefault(x => x.CreationTime == tempFiles.Max(y => y.CreationTime));

                if (lastTempFile != null)
                {
                    //we check if file in desktop is the same that is in the temp dir, if that i the case we don't need to re upload it
                    string sha1FileDesktop = this.fileChecksumCalculator.ComputeFileSha1(this.FilePath);
                    string sha1TempFile = this.fileChecksumCalculator.ComputeFileSha1(lastTempFile.FullName);
                    isDifferentFile = sha1FileDesktop != sha1TempFile;
                }

                if (isDifferentFile)
                {
                    this.OnLocalFileChanged();
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void WriteSyncedSha1(string filePath)
        {
            var syncedSha1 = this.fileChecksumCalculator.ComputeFileSha1(filePath);
            this.metadata.WriteSyncedSha1(syncedSha1);
        }

        [ExcludeFromCodeCoverage]
        private Task DownloadAsync(MilarenFile milarenFile, IApiFacade apiProvider = null)
        {
            this.metadata.WriteDownloadingFlag();
            this.State = SyncedFileState.Downloading;

            return Task.Factory.StartNew(() =>
            {
                try
                {
                    this.Download(milarenFile, apiProvider);

                    this.OnLocalCopyUpdated();
                }
                catch
                {
                    this.State = SyncedFileState.NotReady;
                    throw;
                }
            });
        }

        [ExcludeFromCodeCoverage]
        private void Download(MilarenFile fileToDownload, IApiFacade apiProvider = null)
        {
            this.StopWatching();

            this.OpenActiveNotification(Resources.OpeningNotificationTitle,
                String.Format(Resources.OpeningNotificationText, this.FileName));

            // Blocks the download task until the network state reports a connection.
            this.WaitUntilInternetConnectionIsAvailable(true);

            var notificationWrapper = this.CreateNotificationProgressWrapper(Resources.OpeningProgressNotificationText);

            try
            {
                //Track Download file performance
                this.OpenFileMetric.ElapsedMillisecondsToStartDownloadFile = this.OpenFileMetric.Watch.ElapsedMilliseconds;
                // The watch first measures time up to the start of the download, then is restarted
                // to measure the download itself.
                this.OpenFileMetric.Watch.Restart();

                var api = apiProvider ?? this.apiFacade;
                var milarenV2 = MilarenV2.GetInstance();

                // Requests the exact version id returned by GetMilarenFile, so the hash check in
                // HandleDownloadResult compares against that same version.
                DownloadResult downloadResult = api.Download(fileSession, milarenV2, DirectoryPath, FileName, notificationWrapper, fileToDownload.FileVersion.Id);

                //Track Download file performance
                this.OpenFileMetric.ElapsedMillisecondsToDownloadFile = this.OpenFileMetric.Watch.ElapsedMilliseconds;
                this.OpenFileMetric.Watch.Restart();

                Logging.Debug($"[SyncedFile Download] File ({fileSession.FileID}) downloaded in {this.OpenFileMetric.ElapsedMillisecondsToDownloadFile} ms, result: {downloadResult}");

                // Cleared before the result is inspected, whatever the result.
                this.metadata.ClearDownloadingFlag();
                this.HandleDownloadResult(downloadResult, fileToDownload);
            }
            catch (Exception ex)
            {
                if (ex is IOException ioEx)
                {
                    if (ioEx.IsDiskFullError())
                    {
                        ShowErrorMessage(Resources.DownloadInsufficientDiskSpaceMessageTitle, Resources.DownloadInsufficientDiskSpaceMessageText);
                    }
                    else if (ioEx.IsConnectionAborted())
                    {
                        ShowErrorMessage(Resources.DownloadFailedNoInternetMessageTitle, Resources.DownloadFailedNoInternetMessageText);
                    }
                }

                ShowNotificationErrorAndClose(Resources.UnableToOpenNotificationTitle, Resources.CouldNotBeOpenedNotificationText);
                this.fileSystem.Directory.Delete(this.DirectoryPath, true);
                throw ex;
            }
        }

        [ExcludeFromCodeCoverage]
        private void Upload(string uploadFilePath, IApiFacade apiProv = null)
        {
            #region preSetup
            this.OpenActiveNotification(Resources.NetworkConnectionRestoredOnUploadNotificationTitle,
                    string.Format(Resources.SavingFileToMilarenNotificationText, this.FileName));

            this.WaitUntilInternetConnectionIsAvailable(false);

            // Defaults to Error and is switched to Success only on an OK upload or copy result.
            var uploadMetric = new UploadPerformanceMetric(Milaren.Utilities.MilarenComponent.Components.Edit,
                    this.installationType, this.SharedLink != null) { Result = Metric.Results.Error };
            if (milarenUser != null)
            {
                uploadMetric.UserId = milarenUser.Id;
                if (milarenUser.Enterprise != null)
                    uploadMetric.EnterpriseId = milarenUser.Enterprise.Id;
            }

            #endregion

            try
            {
                var milarenFile = this.PreemptiveMilarenFileCheck();

                var sw = Stopwatch.StartNew();

                var sha1 = this.fileChecksumCalculator.ComputeFileSha1(uploadFilePath);

                var api = apiProv ?? this.apiFacade;
                var milarenV2 = MilarenV2.GetInstance();
                // Example: if the last sync stored hash "A" and the server still reports "A",
                // nobody changed the file online, so a new version is uploaded. If it reports "B",
                // the conflict path below runs.
                if (metadata.ReadSyncedSha1() == milarenFile.Sha1)
                {
                    var notificationWrapper = this.CreateNotificationProgressWrapper(Resources.UploadingProgressNotificationText);

                    var result = api.UploadNewVersion(fileSession, milarenV2, uploadFilePath, notificationWrapper, sha1, out milarenFile);
                    this.HandleUploadResult(result, uploadFilePath, sha1);

                    if (result == UploadNewVersionResult.OK)
                    {
                        uploadMetric.Result = Metric.Results.Success;
                    }
                    uploadMetric.ResultDetails = "Upload new Version Result: " + result.ToString();
                }
                else // A new version has been created online since our last synced version
                {
                    // If the file was opened with 'file' scope and that token is valid, meaning that the file
                    // has not been deleted/moved, then it is allowed to upload a file if there is an online change.
                    // It looks like if the file was open with a 'file' scope, the metadata will save it as a Folder scope, since that is the default
                    // if the path goes different, it means that the file was correctly opened with FileScope
                    if (this.metadata.ReadTokenScope() == TokenScope.File)
                    {
                        var message = $"[{FileId}] The file has a file scoped token, won't upload a new copy due to new version on Milaren";
                        Logging.Info(message);
                        // Saves this snapshot to the desktop and marks the entry deleted, so this
                        // change is not uploaded.
                        this.SaveFileToDesktop(uploadFilePath);
                        ShowWarningMessage(Resources.FileTokenScopeVersionConflictMessageTitle,
                            Resources.FileTokenScopeVersionConflictMessageText);
                        uploadMetric.ResultDetails = message;
                    }
                    else
                    {
                        var notificationWrapper = this.CreateNotificationProgressWrapper(Resources.NewCopyProgressNotificationText);

                        // Use a different upload path for new copy
                        var newCopyUploadPath = this.fileSystem.Path.GetFileName(uploadFilePath);

                        var result = api.NewCopy(fileSession, milarenV2, uploadFilePath, newCopyUploadPath, milarenFile.Parent.Id, notificationWrapper, sha1, out milarenFile);
                        HandleNewCopyResult(result, milarenFile, uploadFilePath);

                        ShowWarningMessage(Resources.ConflictDetectedOnUploadMessageTitle,
                            Resources.ConflictDetectedOnUploadMessageText);

                        if (result == NewCopyResult.OK)
                        {
                            uploadMetric.Result = Metric.Results.Success;
                        }
                        uploadMetric.ResultDetails = "Upload new Copy Result: " + result.ToString();
                    }
                }

                sw.Stop();
                uploadMetric.TotalTime = sw.ElapsedMilliseconds.ToString();
                var upResult = uploadMetric.Result == Metric.Results.Success ? "Success" : "Error";
                Logging.Debug($"[SyncedFile Upload] File ({fileSession.FileID}) uploaded in {sw.ElapsedMilliseconds} ms, result: {upResult}");

                // The snapshot is deleted after any path through the try block that does not
                // throw, including the conflict branches that copied it to the desktop.
                this.fileSystem.File.Delete(uploadFilePath);
                Logging.Debug("[{0}] temp file deleted.", FileId);
                MSMruList.DeleteMru(FileName);
            }
            catch (Exception ex)
            {
                try
                {
                    Logging.LogException(ex, Logging.GetModuleAndMethodName());
                    // When more snapshots are waiting, the newest queued one is copied to the
                    // desktop under this snapshot's file name. The whole queue is then emptied and
                    // deleted, so later changes are not uploaded one by one after a failure.
                    var fileUploadPath = this.pendingUploads.Count() == 0 ? uploadFilePath : this.pendingUploads.Last();
                    this.fileSystem.FileInfo.FromFileName(fileUploadPath).CopyToDesktopWithDuplicateCheck(this.fileSystem, Path.GetFileName(uploadFilePath));
                    EmptyPendingUploadsQueue();
                    this.fileSystem.File.Delete(uploadFilePath);

                    if (ex is UnauthorizedException)
                    {
                        ShowErrorMessage(Resources.UnableToSaveMessageTitle, Resources.GetFileInfoAuthorizationExpiredMessageText);
                    }
                    else
                    {
                        ShowErrorMessage(Resources.UnableToSaveMessageTitle, Resources.ErrorWhenUploadingMessageText);
                    }

                    // These four failures end the entry. Other exceptions only leave the
                    // pending-upload flag, which makes HasLocalChanges report a change later.
                    if (ex is UnauthorizedException || ex is MilarenClientServiceException || ex is FileNotFoundException || ex is TrashedException)
                    {
                        MarkForDeletion();
                    }

                    Logging.Log("Marked file for Pending Upload.", Logging.LogLevel.Debug);
                    // Written on each failure that reaches this point, even after MarkForDeletion.
                    // HandleUploadResult is the only shown code that removes it.
                    metadata.WritePendingUploadFlag();

                    this.ShowNotificationErrorAndClose(Resources.UnableToSaveNotificationTitle,
                        Resources.CouldNotBeSavedToMilarenNotificationText);
                    uploadMetric.ResultDetails = ex.ToString();
                }
                catch (Exception e)
                {
                    // Reached when the recovery steps themselves fail. The active notification is
                    // closed with an error only if it is still visible.
                    Logging.LogException(e, Logging.GetModuleAndMethodName());
                    if (this.activeNotification.Visible)
                    {
                        Logging.Warning("Active notification was not closed properly: {0}", this.activeNotification.Content.Text);
                        this.ShowNotificationErrorAndClose(Resources.UnableToSaveNotificationTitle,
                            Resources.CouldNotBeSavedToMilarenNotificationText);
                    }
                }
            }
            finally
            {
                lock (this.lockTask)
                {
                    // Guarded so the counter never goes below zero, since EmptyPendingUploadsQueue
                    // may already have reset it.
                    if (this.PendingUploadsQty > 0)
                    {
                        this.PendingUploadsQty--;
                    }
                }

                if (uploadMetric != null)
                {
                    this.metricsSender.RecordSingleMetricAsync(uploadMetric.Name, uploadMetric.Data());
                }

                if (this.FileUploadHandled != null)
                {
                    this.FileUploadHandled(this, EventArgs.Empty);
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void AddPendingUpload(string uploadPath)
        {
            lock (this.lockTask)
            {
                this.PendingUploadsQty++;
            }
            this.pendingUploads.Enqueue(uploadPath);
        }

        [ExcludeFromCodeCoverage]
        private void EmptyPendingUploadsQueue()
        {
            this.PendingUploadsQty = 0;

            while (true)
            {
                string path;
                if (!this.pendingUploads.TryDequeue(out path))
                {
                    break;
                }

                try
                {
                    File.Delete(path);
                }
                catch
                {
                    // can't delete it, just ignore it
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void StartWatching()
        {
            this.fileWatcher.Start(this.FilePath);
            Logging.Debug("[{0}] Watching started", this.FileId);
        }

        [ExcludeFromCodeCoverage]
        private void StopWatching()
        {
            this.fileWatcher.Stop();
            Logging.Debug("[{0}] Watching stopped", this.FileId);
        }

        /// <summary>
        /// For the four extensions in HasExtensionThatModifiesFile, a write less than 5 seconds
        /// after the last-access stamp is ignored. Example: stamp 10:00:00 and write 10:00:03 is
        /// skipped, while a write at 10:00:07 is queued. Accepted changes are snapshotted into
        /// temp, queued and drained. State is set to Ready in the finally block whatever the
        /// outcome.
        /// </summary>
        private void OnLocalFileChanged()
        {
            var fileInfo = this.fileSystem.FileInfo.FromFileName(this.FilePath);
            var lastWriteTime = fileInfo.LastWriteTime;
            // Stamp written by OnLocalCopyUpdated after each download or no-op update.
            var lastAccessTime = this.metadata.ReadLastAccessTimestamp();

            if (HasExtensionThatModifiesFile(FileName))
            {
                TimeSpan timeDifference = lastWriteTime - lastAccessTime;

                // The file has just been downloaded and write time is 
                // likely to be greater than last access time, do not upload it
                if (timeDifference.TotalSeconds < 5)
                {
                    return;
                }
            }

            State = SyncedFileState.PreparingUpload;

            lastModificationEventReceived = this.systemTime.Now();

            Logging.Info(String.Format("[{0}] Change detected", FileId));

            Stopwatch sw = null;
            try
            {
                sw = Stopwatch.StartNew();
                // Blocks for up to processFileTimeOut seconds while the file is held by another
                // program.
                var uploadPath = this.CopyFileToTemporaryFolder(fileInfo);
                sw.Stop();

                AddPendingUpload(uploadPath);
                this.StartPendingUploads();
            }
            catch (SystemException ex)
            {
                // sw is assigned before anything in the try block can throw, so it is never null
                // here.
                sw.Stop();
                ShowErrorMessage(Resources.FileLockedByAnotherApplicationMessageTitle,
                    Resources.FileLockedByAnotherApplicationMessageText);
                Logging.Error("[{0}] Exception received while trying to copy to temp folder, this could mean not enough disk space", FileId);
                // When a timeout carries the copy loop's stored exception, that inner exception is
                // logged and reported instead of the timeout.
                var ex2 = (ex is TimeoutException && ex.InnerException != null) ? ex.InnerException : ex;
                Logging.LogException(ex2, string.Empty, Logging.LogLevel.Error);
                
                var uploadMetric = new UploadPerformanceMetric(Milaren.Utilities.MilarenComponent.Components.Edit, this.installationType, this.SharedLink != null)
                {
                    Result = Metric.Results.Error,
                    ElapsedTimeToCopyFile = sw.ElapsedMilliseconds,
                    ResultDetails = $"Locked File Error, FileSize:{fileInfo.Length}, Details:{ex2}"
                };
                metricsSender.RecordSingleMetricAsync(uploadMetric.Name, uploadMetric.Data());
            }
            finally
            {
                State = SyncedFileState.Ready;
            }
        }

        [ExcludeFromCodeCoverage]
        private string CopyFileToTemporaryFolder(IFileInfo fileInfo)
        {
            string tempFilePath = string.Empty;
            Exception inException = null;

            CancellationTokenSource source = new CancellationTokenSource();
            Thread t = new Thread(() =>
            {
                try
                {

                    while (!source.Token.IsCancellationRequested)
                    {

                        try
                        {
                            tempFilePath = fileInfo.CopyToWithDuplicateNameCheck(this.fileSystem, this.tempFolderPath);
                            // Cancelling the token after a successful copy is what ends the retry
                            // loop.
                            source.Cancel();
                        }
                        catch (IOException e)
                        {
                            Logging.Info("IOException thrown in internal loop:[{0}]", e);
                            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
                        }
                    }

                }
                catch (Exception ex)
                {
                    inException = ex;
                }

            })
            { IsBackground = true };


            t.Start();
            if (t.Join(TimeSpan.FromSeconds(processFileTimeOut)))
            {
                if (inException != null)
                {
                    throw inException;
                }

                return tempFilePath;
            }

            // Log details
            Logging.Info("Copy file thread did not respond after {0} seconds timeout, throwing file locked exception", processFileTimeOut);
            if (inException != null)
            {
                Logging.Info("Internal loop last exception:[{0}]", inException);
            }
            source.Cancel();
            // The message is the timeout in seconds as text. Cancellation only stops the loop at
            // its next check, so a copy already in progress can still finish.
            throw new TimeoutException(this.processFileTimeOut.ToString(), inException);
        }

        [ExcludeFromCodeCoverage]
        private void OpenActiveNotification(string title, string text)
        {
            var notificationContent = new NotificationContent
            {
                Title = title,
                Text = text,
                Marquee = true,
                Error = false
            };

            this.activeNotification = this.notificationService.CreateNotification(notificationContent, this.FilePath);
        }

        [ExcludeFromCodeCoverage]
        private void UpdateActiveNotification(string title, string text)
        {
            // Replaces the whole content object; the earlier title, text and error state are not
            // kept.
            this.activeNotification.Content = new NotificationContent(title, text)
            {
                Progress = 100,
                Marquee = true
            };
        }

        [ExcludeFromCodeCoverage]
        private void ShowNotificationErrorAndClose(string title, string text)
        {
            this.activeNotification.Content = new NotificationContent(title, string.Format(text, this.FileName))
            {
                Error = true,
                Marquee = false,
                Progress = 100
            };

            this.notificationService.CloseNotification(this.FilePath);
        }

        [ExcludeFromCodeCoverage]
        private ProgressAdapter CreateNotificationProgressWrapper(string progressText)
        {
            return new ProgressAdapter(this.activeNotification, (w, p) =>
            {
                w.Notification.Content.Text = string.Format(progressText, this.FileName, p);
            });
        }

        [ExcludeFromCodeCoverage]
        private void CloseActiveNotification()
        {
            this.notificationService.CloseNotification(this.FilePath);
        }

        [ExcludeFromCodeCoverage]
        private void ShowWarningMessage(string title, string text)
        {
            // text is formatted with FileName as {0}, like the error and information variants
            // below.
            this.messageService.ShowMessage(string.Format(text, this.FileName), title, MessageButton.OK,
                            MessageIcon.Warning, this.dialogManager);
        }

        [ExcludeFromCodeCoverage]
        private void ShowWarningMessageUnableToOpen(string text)
        {
            this.ShowWarningMessage(Resources.UnableToOpenMessageTitle, text);
        }

        [ExcludeFromCodeCoverage]
        private void ShowErrorMessage(string title, string text)
        {
            this.messageService.ShowMessage(string.Format(text, this.FileName), title,
                            MessageButton.Close, MessageIcon.Error, this.dialogManager);
        }

        [ExcludeFromCodeCoverage]
        private void ShowInformationMessage(string title, string text)
        {
            this.messageService.ShowMessage(string.Format(text, this.FileName), title,
                            MessageButton.Close, MessageIcon.Information, this.dialogManager);
        }

        /// <summary>
        /// On OK it stores the hash of the downloaded working file and the name, sets Ready, and
        /// then checks that hash against the online SHA-1. A mismatch throws FileCorruptedException
        /// without restarting the watcher. Non-OK results show an error and a message, then throw a
        /// typed exception. A code outside the six listed returns without throwing and without
        /// watching.
        /// </summary>
        private void HandleDownloadResult(DownloadResult downloadResult, MilarenFile milarenFile)
        {
            if (downloadResult == DownloadResult.OK)
            {
                this.WriteSyncedSha1(this.FilePath);
                this.metadata.WriteFileName(this.FileName);
                this.State = SyncedFileState.Ready;

                var syncedSha1 = this.metadata.ReadSyncedSha1();

                // Check downloaded content checksum
                if (!milarenFile.Sha1.Equals(syncedSha1))
                {
                    this.ShowNotificationErrorAndClose(Resources.FileCorruptedNotificationTitle,
                        Resources.FileCorruptedNotificationText);

                    throw new FileCorruptedException(FileId, FileName);
                }

                // Watching resumes only after the content has been verified.
                this.StartWatching();
            }
            else
            {
                this.ShowNotificationErrorAndClose(Resources.UnableToOpenNotificationTitle,
                    Resources.CouldNotBeOpenedNotificationText);

                switch (downloadResult)
                {
                    case DownloadResult.NotFound:
                        this.ShowWarningMessageUnableToOpen(Resources.DownloadFileNotFoundMessageText);
                        throw new FileNotFoundException(this.FileId, this.FileName);
                    case DownloadResult.Forbidden:
                        this.ShowWarningMessageUnableToOpen(Resources.DownloadForbiddenMessageText);
                        throw new ForbiddenException(this.FileId, this.FileName);
                    case DownloadResult.Unauthorized:
                        this.ShowWarningMessageUnableToOpen(Resources.DownloadUnauthorizedMessageText);
                        throw new UnauthorizedException(this.FileId, this.FileName);
                    case DownloadResult.FileLocked:
                        this.ShowWarningMessageUnableToOpen(Resources.DownloadFileLockedMessageText);
                        throw new FileLockedException(this.FileId, this.FileName);
                    case DownloadResult.InsufficientPermissions:
                        this.ShowWarningMessageUnableToOpen(Resources.DownloadInsufficientPermissionsMessageText);
                        throw new InsufficientPermissionsException(this.FileId, this.FileName);
                    case DownloadResult.Trashed:
                        this.ShowWarningMessageUnableToOpen(Resources.DownloadTrashedMessageText);
                        throw new TrashedException(this.FileId, this.FileName);
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void HandleUploadResult(UploadNewVersionResult uploadResult, string uploadFilePath, string sha1)
        {
            bool isConflict = false;
            bool shouldStopWatching = false;
            string errorMessageToDisplay = null;
            string errorTitleToDisplay = null;

            switch (uploadResult)
            {
                case UploadNewVersionResult.OK:
                    this.WriteSyncedSha1(uploadFilePath);
                    this.UpdateActiveNotification(Resources.FileSavedNotificationTitle,
                        String.Format(Resources.FileSavedNotificationText, this.FileName));


                    this.CloseActiveNotification();
                    Logging.Info("[{0}] File uploaded successfully.", FileId);
                    break;
                case UploadNewVersionResult.NotFound:
                    errorTitleToDisplay = Resources.UploadFileNotFoundMessageTitle;
                    errorMessageToDisplay = Resources.UploadFileNotFoundMessageText;
                    shouldStopWatching = true;
                    break;
                case UploadNewVersionResult.FileSizeLimitExceeded:
                    errorTitleToDisplay = Resources.UploadFileSizeLimitExceededMessageTitle;
                    errorMessageToDisplay = Resources.UploadFileSizeLimitExceededMessageText;
                    shouldStopWatching = true;
                    break;
                case UploadNewVersionResult.InsufficientPermissions:
                    errorTitleToDisplay = Resources.UploadInsufficientPermissionsMessageTitle;
                    errorMessageToDisplay = Resources.UploadInsufficientPermissionsMessageText;
                    shouldStopWatching = true;
                    break;
                case UploadNewVersionResult.NotEnoughSpace:
                    errorTitleToDisplay = Resources.UploadNotEnoughSpaceMessageTitle;
                    errorMessageToDisplay = Resources.UploadNotEnoughSpaceMessageText;
                    shouldStopWatching = true;
                    break;
                case UploadNewVersionResult.Unauthorized:
                    errorTitleToDisplay = Resources.UnableToSaveMessageTitle;
                    errorMessageToDisplay = Resources.UploadUnauthorizedMessageText;
                    shouldStopWatching = true;
                    break;
                case UploadNewVersionResult.BadDigest:
                    errorTitleToDisplay = Resources.UploadBadDigestMessageTitle;
                    errorMessageToDisplay = Resources.UploadBadDigestMessageText;
                    shouldStopWatching = true;
                    break;
                case UploadNewVersionResult.Forbidden:
                    isConflict = true;
                    errorMessageToDisplay = Resources.UploadForbiddenMessageText;
                    break;
                case UploadNewVersionResult.FileLocked:
                    isConflict = true;
                    errorMessageToDisplay = Resources.UploadFileLockedMessageText;
                    break;
                case UploadNewVersionResult.FileNameInUse:
                    isConflict = true;
                    errorMessageToDisplay = Resources.UploadFileNameInUseMessageText;
                    break;
                case UploadNewVersionResult.Trashed:
                    isConflict = true;
                    errorMessageToDisplay = Resources.UploadTrashedMessageText;
                    break;
            }

            if (isConflict)
            {
                // If the file was open with 'file' scope and that token is valid, meaning that the file
                // has not been deleted/moved, then it is allowed to upload a file if there is an online change.
                // It looks like if the file was open with a 'file' scope, the metadata will save it as a Folder scope, since that is the default
                // if the path goes different, it means that the file was correctly opened with FileScope
                if (metadata.ReadTokenScope() == TokenScope.File)
                {
                    var warningTitleFileToken = "";
                    var warningMessageFileToken = "";
                    switch (uploadResult)
                    {
                        case UploadNewVersionResult.Forbidden:
                            warningMessageFileToken = Resources.FileTokenScopeUploadConflictUploadForbiddenMessageText;
                            warningTitleFileToken = Resources.FileTokenScopeUploadConflictUploadForbiddenMessageTitle;
                            break;
                        case UploadNewVersionResult.FileLocked:
                            warningMessageFileToken = Resources.FileTokenScopeUploadConflictFileLockedMessageText;
                            warningTitleFileToken = Resources.FileTokenScopeUploadConflictFileLockedMessageTitle;
                            break;
                        case UploadNewVersionResult.FileNameInUse:
                            warningMessageFileToken = Resources.FileTokenScopeUploadConflictFileNameInUseMessageText;
                            warningTitleFileToken = Resources.FileTokenScopeUploadConflictFileNameInUseMessageTitle;
                            break;
                        case UploadNewVersionResult.Trashed:
                            warningMessageFileToken = Resources.FileTokenScopeUploadConflictTrashedMessageText;
                            warningTitleFileToken = Resources.FileTokenScopeUploadConflictTrashedMessageTitle;
                            break;
                    }
                    Logging.Info("[{0}] The file has a file scoped token, won't upload a new copy due to upload result {1}", FileId, uploadResult);
                    this.SaveFileToDesktop(uploadFilePath);
                    ShowWarningMessage(warningTitleFileToken, warningMessageFileToken);
                }
                else
                {
                    Logging.Warning("[{0}] upload attempt returned {1}, a new copy will be created.", FileId, uploadResult);
                    // The information message uses the conflict text chosen above and is shown
                    // only when the new copy succeeded.
                    if (this.OnNewCopyRequired(uploadResult, uploadFilePath, sha1))
                    {
                        ShowInformationMessage(Resources.CopyCreatedMessageTitle, errorMessageToDisplay);
                    }
                }
            }
            else if (shouldStopWatching)
            {
                Logging.Warning("[{0}] upload attempt returned {1}, the file will be locally deleted.", FileId, uploadResult);

                this.ShowNotificationErrorAndClose(Resources.UnableToSaveNotificationTitle,
                    Resources.CouldNotBeSavedToMilarenNotificationText);

                ShowErrorMessage(errorTitleToDisplay, errorMessageToDisplay);

                // The same newest-snapshot choice as Upload's failure path: later queued snapshots
                // are then deleted unsent.
                var fileUploadPath = this.pendingUploads.Count() == 0 ? uploadFilePath : this.pendingUploads.Last();

                var notCopiedFilePath = this.fileSystem.FileInfo.FromFileName(fileUploadPath)
                    .CopyToDesktopWithDuplicateCheck(this.fileSystem, Path.GetFileName(uploadFilePath));

                this.EmptyPendingUploadsQueue();

                Logging.Warning("[{0}] file copied to desktop in file {1}, local copy marked for deletion.", FileId, notCopiedFilePath);

                this.MarkForDeletion();
            }

            // Reached after success, conflict and stop-watching alike, so the flag no longer marks
            // this change as pending.
            metadata.DeletePendingUploadFlag();
        }

        /// <summary>
        /// Fetches fresh file info for the parent folder id, uploads the snapshot as a new copy
        /// named after the snapshot file, and passes the result to HandleNewCopyResult. Returns
        /// true only for OK. Exceptions close the notification and are rethrown into Upload's
        /// catch.
        /// </summary>
        private bool OnNewCopyRequired(UploadNewVersionResult uploadNewVersionAttemptResult, string uploadFilePath, string sha1)
        {
            var newCopyUploadPath = this.fileSystem.Path.GetFileName(uploadFilePath);

            Logging.Info("[{0}] processing new copy after result from uploadNewVersion: {1}", FileId, uploadNewVersionAttemptResult);

            try
            {
                var fileInfoResult = this.fileSession.GetFileInformation(out var milarenFile);
                this.HandleGetFileInfoResult(fileInfoResult);

                var notificationWrapper = this.CreateNotificationProgressWrapper(Resources.NewCopyProgressNotificationText);

                var milarenV2 = MilarenV2.GetInstance();
                var result = this.apiFacade.NewCopy(this.fileSession, milarenV2, uploadFilePath, newCopyUploadPath,
                    milarenFile.Parent.Id, notificationWrapper, sha1, out milarenFile);

                this.CloseActiveNotification();
                this.HandleNewCopyResult(result, milarenFile, uploadFilePath);
                return result == NewCopyResult.OK;
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, string.Empty, Logging.LogLevel.Error);
                this.CloseActiveNotification();
                throw;
            }
        }

        /// <summary>
        /// OK returns normally. NotFound, Unauthorized and Trashed become typed exceptions, and any
        /// other value becomes NotImplementedException. PreemptiveMilarenFileCheck retries only on
        /// the UnauthorizedException thrown here.
        /// </summary>
        private void HandleGetFileInfoResult(GetFileInformationResult getFileInfoResult)
        {
            Logging.Debug("[{0}] fetching file info.", FileId);

            switch (getFileInfoResult)
            {
                case GetFileInformationResult.OK:
                    Logging.Debug("[{0}] file info result: OK", FileId);
                    return;
                case GetFileInformationResult.NotFound:
                    Logging.Warning("[{0}] file info result: FileNotFound.", FileId);
                    throw new FileNotFoundException(this.FileId, this.FileName);
                case GetFileInformationResult.Unauthorized:
                    Logging.Warning("[{0}] file info result: Unauthorized.", FileId);
                    throw new UnauthorizedException(this.FileId, this.FileName);
                case GetFileInformationResult.Trashed:
                    Logging.Warning("[{0}] file info result: Trashed.", FileId);
                    throw new TrashedException(this.FileId, this.FileName);
                default:
                    Logging.Error("[{0}] now isn't this weird, this value should not exist: {1}", FileId, getFileInfoResult);
                    throw new NotImplementedException("Unknown response received from GetFileInformation: " + getFileInfoResult);
            }
        }

        [ExcludeFromCodeCoverage]
        private void HandleNewCopyResult(NewCopyResult newCopyResult, MilarenFile milarenFile, string fileUploadPath)
        {
            string errorTitleToDisplay = null;
            string errorMessageToDisplay = null;
            bool shouldOpenNewCopy = true;

            switch (newCopyResult)
            {
                case NewCopyResult.OK:
                    this.FileId = milarenFile.Id;
                    this.metadata.WriteFileId(this.FileId);
                    this.WriteSyncedSha1(fileUploadPath);

                    // We set user id and need to change the FileSession in this file to the new id
                    var uploadedFileName = this.fileSystem.Path.GetFileName(this.directoryPath);
                    // Rebuilt with the new id and the directory name as key, without a shared link
                    // or access code.
                    this.fileSession = this.fileSessionFactory.GetServiceInstance(this.FileId, uploadedFileName, this.fileIOMemoryFactory);

                    this.UpdateActiveNotification(Resources.FileSavedNotificationTitle,
                        String.Format(Resources.FileSavedNotificationText, milarenFile.Name));

                    Logging.Info("[{0}] new copy created successfully, new Id: {1}.", FileId, this.FileId);
                    shouldOpenNewCopy = false;
                    break;
                case NewCopyResult.NotFound:
                    errorTitleToDisplay = Resources.NewCopyFolderNotFoundMessageTitle;
                    errorMessageToDisplay = Resources.NewCopyFolderNotFoundMessageText;
                    break;
                case NewCopyResult.InsufficientPermissions:
                    errorTitleToDisplay = Resources.NewCopyInsufficientPermissionsMessageTitle;
                    errorMessageToDisplay = Resources.NewCopyInsufficientPermissionsMessageText;
                    break;
                case NewCopyResult.NotEnoughSpace:
                    errorTitleToDisplay = Resources.NewCopyNotEnoughSpaceMessageTtitle;
                    errorMessageToDisplay = Resources.NewCopyNotEnoughSpaceMessageText;
                    break;
                case NewCopyResult.Forbidden:
                    errorTitleToDisplay = Resources.NewCopyInsufficientPermissionsMessageTitle;
                    errorMessageToDisplay = Resources.NewCopyInsufficientPermissionsMessageText;
                    break;
                case NewCopyResult.FileNameTooLong:
                    errorTitleToDisplay = Resources.NewCopyFileNameTooLongMessageTitle;
                    errorMessageToDisplay = Resources.NewCopyFileNameTooLongMessageText;
                    break;
                case NewCopyResult.FileSizeLimitExceeded:
                    errorTitleToDisplay = Resources.NewCopyFileSizeLimitExceededMessageTitle;
                    errorMessageToDisplay = Resources.NewCopyFileSizeLimitExceededMessageText;
                    break;
                case NewCopyResult.Unauthorized:
                    errorTitleToDisplay = Resources.NewCopyInsufficientPermissionsMessageTitle;
                    errorMessageToDisplay = Resources.NewCopyInsufficientPermissionsMessageText;
                    break;
                case NewCopyResult.Trashed:
                    errorTitleToDisplay = Resources.NewCopyTrashedMessageTitle;
                    errorMessageToDisplay = Resources.NewCopyTrashedMessageText;
                    break;
                case NewCopyResult.BadDigest:
                    errorTitleToDisplay = Resources.NewCopyBadDigestMessageTitle;
                    errorMessageToDisplay = Resources.NewCopyBadDigestMessageText;
                    break;
            }

            if (shouldOpenNewCopy)
            {
                Logging.Warning("[{0}] received error while attempting new copy: {1}.", FileId, newCopyResult);

                this.UpdateActiveNotification(Resources.UnableToSaveNotificationTitle,
                    Resources.CouldNotBeSavedToMilarenNotificationText);

                ShowErrorMessage(errorTitleToDisplay, errorMessageToDisplay);

                var fileCopiedFilePath = this.fileSystem.FileInfo.FromFileName(fileUploadPath)
                    .CopyToDesktopWithDuplicateCheck(this.fileSystem);

                Logging.Warning("[{0}] file copied to desktop in file: {1}.", FileId, fileCopiedFilePath);

                this.MarkForDeletion();
            }

            this.CloseActiveNotification();
        }

        [ExcludeFromCodeCoverage]
        private void SaveFileToDesktop(string filePath)
        {
            ShowNotificationErrorAndClose(Resources.UnableToSaveNotificationTitle,
                    Resources.CouldNotBeSavedToMilarenNotificationText);

            var notCopiedFilePath = this.fileSystem.FileInfo.FromFileName(filePath).CopyToDesktopWithDuplicateCheck(this.fileSystem);

            this.MarkForDeletion();

            Logging.Debug("[{0}] The file was saved to desktop as {1}", FileId, notCopiedFilePath);
        }

        [ExcludeFromCodeCoverage]
        private void MarkForDeletion()
        {
            State = SyncedFileState.Deleted;
            this.metadata.WriteDeletedFlag();
            StopWatching();
        }

        [ExcludeFromCodeCoverage]
        private void WaitUntilInternetConnectionIsAvailable(bool forDownload)
        {
            string notificationTitle = Resources.NoNetworkConnectionNotificationTitle;
            string notificationText = forDownload ?
                    string.Format(Resources.NoNetworkConnectionOnDownloadNotificationText, this.FileName) :
                    string.Format(Resources.NoNetworkConnectionOnUploadNotificationText, this.FileName);

            string restoredTitle = forDownload ?
                    Resources.NetworkConnectionRestoredOnDownloadNotificationTitle :
                    Resources.NetworkConnectionRestoredOnUploadNotificationTitle;

            string restoredText = forDownload ?
                    string.Format(Resources.NetworkConnectionRestoredOnDownloadNotificationText, this.FileName) :
                    string.Format(Resources.NetworkConnectionRestoredOnUploadNotificationText, this.FileName);

            if (!this.networkState.GetIsInternetConnectionAvailable())
            {
                Logging.Log("No Network Connectivity.");

                this.UpdateActiveNotification(notificationTitle, notificationText);

                // Wait for network connection before proceeding
                while (!this.networkState.GetIsInternetConnectionAvailable()) ;

                Logging.Log("Returning from disconnection.");

                this.UpdateActiveNotification(restoredTitle, restoredText);
            }

        }

        [ExcludeFromCodeCoverage]
        private void RecordMetric(JObject request)
        {
            var openWithMetric = new OpenWithMetric(this.installationType);
            var openWith = request.Value<string>("origin");
            var openWithAllowedDomainsOption = this.messageService.ShowQueuedQueryDialog(string.Format(Resources.RequestFromAllowedDomainDialogText, openWith),
                this.dialogManager, Resources.RequestFromAllowedDomainDialogYesOption, Resources.RequestFromAllowedDomainDialogNoOption);

            if (milarenUser == null)
                this.fileSession.GetCurrentUser(out milarenUser); // If there is not a cached user, fetch it.

            if (!string.IsNullOrWhiteSpace(request.Value<string>("domains")))
            {
                openWithMetric.AllowedDomains = request.Value<string>("domains");
            }

            if (!string.IsNullOrWhiteSpace(request.Value<string>("browser_type")))
            {
                openWithMetric.BrowserType = request.Value<string>("browser_type");
            }

            if (!string.IsNullOrWhiteSpace(request.Value<string>("file_id")))
            {
                openWithMetric.FileId = request.Value<string>("file_id");
            }

            openWithMetric.Origin = openWith;
            openWithMetric.Details = string.Empty;

            if (milarenUser != null)
            {
                openWithMetric.UserId = milarenUser.Id;
                if (milarenUser.Enterprise != null)
                    openWithMetric.EnterpriseId = milarenUser.Enterprise.Id;
            }

            OpenWithMetric.OpenWithEvent eventTypes = OpenWithMetric.OpenWithEvent.OpenWith;

            if (openWithAllowedDomainsOption != 0)
            {
                // The cookie flag depends only on whether the request carried a non-blank
                // "domains" value.
                eventTypes |= string.IsNullOrWhiteSpace(openWithMetric.AllowedDomains) ?
                    OpenWithMetric.OpenWithEvent.NotAllowedDomainsCookie :
                    OpenWithMetric.OpenWithEvent.AllowedDomainsCookie;

                openWithMetric.EventTypes = eventTypes;
                this.metricsSender.RecordSingleMetricAsync(openWithMetric.Name, openWithMetric.Data());
                throw new ConsentNotGrantedException();
            }
            else
            {
                // Assigned rather than OR-ed, so the granted event does not carry the OpenWith
                // bit.
                eventTypes = OpenWithMetric.OpenWithEvent.ConsentGranted;
                eventTypes |= string.IsNullOrWhiteSpace(openWithMetric.AllowedDomains) ?
                    OpenWithMetric.OpenWithEvent.NotAllowedDomainsCookie :
                    OpenWithMetric.OpenWithEvent.AllowedDomainsCookie;

                openWithMetric.EventTypes = eventTypes;
                this.metricsSender.RecordSingleMetricAsync(openWithMetric.Name, openWithMetric.Data());
            }

        }

        /// <summary>
        /// A preemptive check of GetFileInformation is needed to ensure we have FileVersion and Sha1 of the token holder for comparing against local info
        /// The file metadata service is handling various errors DEV-14458, but we still need to get the fileInformation at Upload time to have the current Sha1
        /// to prepare for the uploadNewVersion.
        /// </summary>
        /// <returns></returns>
        private MilarenFile PreemptiveMilarenFileCheck()
        {
            var milarenFile = new MilarenFile();

            int attempt = 0;
            // Trace: attempt 1 calls immediately. Attempts 2, 3 and 4 each wait 5000 ms first. An
            // Unauthorized result on attempt 4 is rethrown because 4 > 3.
            while (attempt <= TOKEN_REFRESH_ATTEMPT_LIMIT)
            {
                attempt++;
                Logging.Debug($"[Upload {this.FileId}] Token refresh attempt {attempt}");
                if (attempt > 1)
                {
                    Thread.Sleep(TOKEN_REFRESH_TIMEOUT_MS);
                }

                try
                {
                    var getFileInfoResult = this.fileSession.GetFileInformation(out milarenFile);
                    this.HandleGetFileInfoResult(getFileInfoResult);
                }
                catch (UnauthorizedException)
                {
                    if (attempt > TOKEN_REFRESH_ATTEMPT_LIMIT)
                    {
                        throw;
                    }
                    Logging.Warning($"[Upload {this.FileId}] preemptive test - token is expired, trying to refresh token");
                    this.fileSession.RefreshToken();
                    continue;
                }
                catch (Exception e)
                {
                    Logging.LogException(e, $"[Upload {this.FileId}] preemptive test failed with another type of exception", Logging.LogLevel.Warning);
                    throw e;
                }

                // Reached only after a successful call, which ends the retry loop.
                break;
            }

            return milarenFile;
        }
    }
}
