/*
 * Tracks the locally cached synced files and their lifecycle. At startup it rebuilds them from the
 * subfolders of the documents folder, purges folders that are deleted or stale, and resumes
 * interrupted downloads in the background. On an open request it finds or builds the file, updates
 * it, launches its editor and records metrics. A timer later evicts caches whose file is gone or
 * unused for too long. The file list and the list of in-progress file ids are shared by request
 * threads, resume tasks and the timer, and most access to them takes one static lock.
 */
using Solnoto.App;
using Solnoto.Files.Exceptions;
using Solnoto.Notifications;
using Solnoto.Util;
using NorvaVia.Abstractions;
using Milaren.Metrics.Reporter;
using Milaren.Metrics.Reporter.Metrics;
using Milaren.Notifications;
using Milaren.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Solnoto.Files
{
    // Responsible for managing the lifecycle of the synced files
    class MilarenFileManager : IMilarenFileManager
    {
        private const string Tag = "MilarenFileManager";
        private const int CheckForOldCacheFilesIntervalMilliseconds = 21600000; // 6 hours
        private const string DefaultEnvironment = "Prod";
        private const int DaysToKeepFilesInCacheDefaultValue = 7; // 7 days
        /// <summary>
        /// Static, so every manager instance shares this one lock over files and currentRequests.
        /// </summary>
        private static object padlock = new object();

        private readonly List<ISyncedFile> files = new List<ISyncedFile>();
        /// <summary>
        /// Ids of files with a request or resumed download in progress; an id is added before work
        /// starts and removed when it ends, and the timer skips these files.
        /// </summary>
        private List<string> currentRequests = new List<string>();

        private readonly ILaunchEditor launchEditor;
        private readonly IFileSystem fileSystem;
        private readonly IApplicationContext appContext;
        private readonly INotificationService notificationService;
        private readonly IMessageService messageService;
        private readonly ISyncedFileFactory syncedFileFactory;
        private readonly IComponentChecker componentChecker;
        private readonly INorvaViaEnvironment environment;
        private readonly MilarenAppName milarenAppName;
        private readonly IMetricsSender metricsSender;
        /// <summary>
        /// Retention in days, set only in Initialize from the registry; a file last written earlier
        /// than now minus this value, with no pending uploads, is evicted.
        /// </summary>
        private float daysToKeepFilesInCache;
        /// <summary>
        /// Set only in Initialize, so new files built in LaunchEditorForFile depend on Initialize
        /// having run first.
        /// </summary>
        private string docsFolderPath;
        private ISystemTime systemTime;

        private Timer timer;

        public MilarenFileManager(IApplicationContext appContext,
            IFileSystem fileSystem,
            INotificationService notificationService,
            IMessageService messageService,
            ISyncedFileFactory syncedFileFactory,
            ILaunchEditor launchEditor,
            ISystemTime systemTime,
            IComponentChecker componentChecker,
            INorvaViaEnvironment environment,
            MilarenAppName milarenAppName,
            IMetricsSenderBuilder metricsSenderBuilder)
        {
            this.appContext = appContext;
            this.fileSystem = fileSystem;
            this.notificationService = notificationService;
            this.messageService = messageService;
            this.syncedFileFactory = syncedFileFactory;
            this.launchEditor = launchEditor;
            this.systemTime = systemTime;
            this.componentChecker = componentChecker;
            this.environment = environment;
            this.milarenAppName = milarenAppName;
            this.metricsSender = metricsSenderBuilder.Build();
        }

        public event EventHandler AllPendingChangesHandled;

        public event EventHandler<FileDownloadEventArgs> FileDownloadHandled;

        /// <summary>
        /// Reads the retention value, then builds one synced file per subfolder of the documents
        /// folder, and finally starts the eviction timer.
        /// </summary>
        public void Initialize()
        {
            daysToKeepFilesInCache = GetDaysToKeepFilesInCacheValue();

            docsFolderPath = appContext.ApplicationDocumentsPath;

            // initialize existing ones
            foreach (string directory in fileSystem.Directory.EnumerateDirectories(docsFolderPath)) 
            {
                ISyncedFile syncedFile = null;

                try
                {
                    // A failure here leaves syncedFile null, so the catch below deletes the whole
                    // folder instead of disposing a file.
                    syncedFile = syncedFileFactory.Build(directory);

                    if (syncedFile.State == SyncedFileState.Deleted)
                    {
                        Logging.Info($"[MilarenFileManager] File {syncedFile.FileId} in {directory} tagged for deletion, deleting now...");
                        DeleteFilesFolder(directory);
                        syncedFile.Dispose();
                    }
                    else
                    {
                        IFileInfo fileInfo = fileSystem.FileInfo.FromFileName(syncedFile.FilePath);
                        DateTimeOffset lastUse = systemTime.Now();

                        Logging.Debug($"File {syncedFile.FileName} [id: {syncedFile.FileId}] - last change on {fileInfo.LastWriteTime} ({(lastUse - fileInfo.LastWriteTime).Days} days ago)");

                        // Example: with 7 days and now being day 10, a file last written on day 2
                        // is older than day 3 and is deleted, but only if it has no pending
                        // uploads.
                        if (fileInfo.LastWriteTime < lastUse.AddDays(-daysToKeepFilesInCache) &&
                            syncedFile.PendingUploadsQty == 0)
                        {
                            Logging.Info($"[MilarenFileManager] File {syncedFile.FileId} is too old, deleting now...");
                            DeleteFilesFolder(directory);
                            syncedFile.Dispose();
                        }
                        else
                        {
                            Logging.Info($"[MilarenFileManager] File {syncedFile.FileId} added to collection");
                            AddFileToCollection(syncedFile);

                            // A download cut off by the last shutdown is resumed on a background
                            // task; its id is registered first so an open request for the same
                            // file is rejected meanwhile.
                            if (syncedFile.State == SyncedFileState.Downloading)
                            {
                                AddFileIdToCurrentRequests(syncedFile.FileId);

                                Task.Factory.StartNew(() =>
                                    {
                                        Logging.Info($"[MilarenFileManager] File {syncedFile.FileId} was downloading, resuming now.");
                                        // Wait blocks the background task, so a failed update
                                        // faults it and the continuation below sees IsFaulted.
                                        syncedFile.PerformUpdateToLatestAsync().Wait();
                                        LaunchEditorForFile(syncedFile);
                                        if (FileDownloadHandled != null)
                                        {
                                            FileDownloadHandled(this, new FileDownloadEventArgs(syncedFile));
                                        }
                                    }).ContinueWith(resume =>
                                    {
                                        // Runs whether the resume succeeded or failed; a failed
                                        // file is dropped and disposed, and the id is released in
                                        // both cases.
                                        lock (padlock)
                                        {
                                            if (resume.IsFaulted)
                                            {
                                                Logging.Error($"[MilarenFileManager] Error resuming the download of file {syncedFile.FileId}");
                                                Logging.LogException(resume.Exception);
                                                RemoveFileFromCollection(syncedFile);
                                            }
                                            currentRequests.Remove(syncedFile.FileId);
                                        }
                                    });
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.Error($"[MilarenFileManager] Error initializing synced file in: {directory}");
                    Logging.LogException(e);

                    // A file that was built is removed and disposed; if building failed, the
                    // folder is deleted recursively and a failure there is only logged.
                    if (syncedFile != null)
                    {
                        RemoveFileFromCollection(syncedFile);
                    }
                    else
                    {
                        try
                        {
                            Logging.Error($"[MilarenFileManager Removing folder {directory}...");
                            Directory.Delete(directory, true);
                            Logging.Error($"[MilarenFileManager ... Done");
                        }
                        catch (Exception e2)
                        {
                            Logging.Error($"[MilarenFileManager Exception while removing folder {directory}");
                            Logging.LogException(e2);
                        }                        
                    }
                }                
            }

            // Elapsed fires on a thread-pool thread every interval, which is why
            // CheckForOldCacheFiles takes the lock.
            timer = new Timer(CheckForOldCacheFilesIntervalMilliseconds);
            timer.Elapsed += (s, e) => CheckForOldCacheFiles();
            timer.Start();
        }

        /// <summary>
        /// Handles one open request: it records timing and locale metrics, reuses or builds the
        /// synced file, updates it to the latest version, then launches the editor. The metrics and
        /// the release of the file id happen in the finally block, whatever the outcome.
        /// </summary>
        public void LaunchEditorForFile(JObject jsonRequest)
        {
            double timestamp = 0;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            var installationType = environment.IsPerMachine() ? Metric.InstalationTypes.PerMachine : Metric.InstalationTypes.PerUser;
            var localeMetric = new OSLocaleMetric(installationType);
            // The metric starts as a success and is switched to failure on each error path below.
            var metric = new OpenWithPerformanceMetric(Milaren.Utilities.MilarenComponent.Components.Solnoto, installationType, !string.IsNullOrEmpty(jsonRequest.Value<string>("shared_link"))) { Result = Metric.Results.Success };
            metric.Watch.Start();
        
            if (!string.IsNullOrWhiteSpace(jsonRequest.Value<string>("timestamp")))
            {
                // The timestamp is read as milliseconds since the Unix epoch. Example: now at
                // 1,000,500 ms and a timestamp of 1,000,000 give 500 ms to receive the request.
                timestamp = jsonRequest.Value<double>("timestamp");
                metric.ElapsedMillisecondsToReciveRequest = (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalMilliseconds - timestamp;
            }
            else
            {
                metric.Result = Metric.Results.Failure;
                metric.ResultDetails = "json not have timestamp property";
            }
            string fileId = jsonRequest.Value<string>("file_id");
            var authCode = jsonRequest.Value<string>("auth_code");
            // Called before the try, so a duplicate request throws InvalidOperationException
            // without recording metrics and without releasing the id held by the request already
            // running.
            AddFileIdToCurrentRequests(fileId);

            Milaren.FileSharing.MilarenUser milarenUser = null;

            try
            {          
                // Validation sits inside the try, so a missing id or auth code reaches the
                // ArgumentException handler and the finally block.
                if (string.IsNullOrWhiteSpace(fileId))
                {
                    throw new ArgumentException("file id can not be null or empty");
                }
                if (string.IsNullOrWhiteSpace(authCode))
                {
                    throw new ArgumentException("auth code can not be null or empty");
                }
                Task task = null;
                ISyncedFile file;
                lock (padlock)
                {
                    // Builds a new file if none is known; an existing one is rejected while it is
                    // preparing an upload and replaced if it is marked deleted.
                    file = files.FirstOrDefault(x => x.FileId == fileId);

                    if (file == null)
                    {
                        file = syncedFileFactory.Build(fileId, jsonRequest, docsFolderPath);
                        AddFileToCollection(file);
                    }
                    else
                    {
                        if (file.State == SyncedFileState.PreparingUpload)
                        {
                            throw new InvalidOperationException("The file is being uploaded");
                        }
                        if (file.State == SyncedFileState.Deleted)
                        {
                            RemoveFileFromCollection(file);
                            file = syncedFileFactory.Build(fileId, jsonRequest, docsFolderPath);
                            AddFileToCollection(file);
                        }
                    }
                }
                file.OpenFileMetric = metric;
                try
                {
                    // The catches below handle only exceptions thrown while starting the update;
                    // faults of the returned task surface at task.Wait.
                    task = file.UpdateToLatestAsync(jsonRequest);
                }
                catch (FileObsoleteException fileObsoleteException)
                {
                    Logging.Error($"[MilarenFileManager] FileObsoleteException while trying to update file {fileId}");
                    Logging.Error($"[MilarenFileManager] {fileObsoleteException.Message}");

                    // When the obsolete file ended up deleted, it is dropped and the whole request
                    // runs again. The id must leave currentRequests first, or the recursive call's
                    // AddFileIdToCurrentRequests would throw.
                    if (file.State == SyncedFileState.Deleted)
                    {
                        Logging.Error($"[MilarenFileManager] Obsolete file was deleted, re fetching.");

                        lock (padlock)
                        {
                            RemoveFileFromCollection(file);
                            currentRequests.Remove(fileId);
                        }
                        file.OpenFileMetric.Watch.Restart();
                        LaunchEditorForFile(jsonRequest);
                        file.OpenFileMetric.ElapsedMillisecondsToStartDefaultApp = file.OpenFileMetric.Watch.ElapsedMilliseconds;
                        return;
                    }
                    // A file that is obsolete but still present is kept, and the request fails
                    // with the original exception.
                    Logging.Debug($"Obsolete file received, rethrowing exception. If we got to this, it means the user chose not to delete the file.");
                    throw;
                }
                catch (UnsupportedExtensionException e)
                {
                    Logging.Error($"[MilarenFileManager] UnsupportedExtensionException while trying to update file {fileId}");
                    Logging.Error($"[MilarenFileManager] {e.Message}");
                    metric.Result = Metric.Results.Failure;
                    metric.ResultDetails = e.ToString();
                    localeMetric.Result = Metric.Results.Failure;
                    localeMetric.ResultDescription = $"Unable to get user id. {e}";
                    lock (padlock)
                    {
                        RemoveFileFromCollection(file);
                    }
                    throw;
                }
                catch (Exception e)
                {
                    Logging.Error($"[MilarenFileManager] error while trying to update file {fileId}");
                    Logging.Error($"[MilarenFileManager] {e.Message}");
                    metric.Result = Metric.Results.Failure;
                    metric.ResultDetails = e.ToString();
                    localeMetric.Result = Metric.Results.Failure;
                    localeMetric.ResultDescription = (e.ToString());
                    lock (padlock)
                    {
                        RemoveFileFromCollection(file);
                    }
                    throw;
                }
                try
                {
                    // Wait wraps a task fault in AggregateException; the file is dropped, both
                    // metrics are marked failed, and the inner exception is rethrown.
                    task.Wait();
                }
                catch (AggregateException ag)
                {
                    lock (padlock)
                    {
                        RemoveFileFromCollection(file);
                    }
                    Logging.LogException(ag.InnerException, $"[{Tag}]");
                    metric.Result = Metric.Results.Failure;
                    metric.ResultDetails = ag.InnerException != null ? ag.InnerException.ToString() : string.Empty;
                    localeMetric.Result = Metric.Results.Failure;
                    localeMetric.ResultDescription = ag.InnerException != null ? ag.InnerException.ToString() : string.Empty;

                    throw ag.InnerException;
                }

                // The user only fills ids into the metrics; a null user marks just the locale
                // metric as failed.
                milarenUser = file.MilarenUser();

                if (milarenUser != null)
                {
                    localeMetric.UserId = milarenUser.Id;
                    metric.UserId = milarenUser.Id;

                    if (milarenUser.Enterprise != null)
                    {
                        metric.EnterpriseId = milarenUser.Enterprise.Id;
                        localeMetric.EnterpriseId = milarenUser.Enterprise.Id;
                    }
                }
                else
                {
                    localeMetric.Result = Metric.Results.Failure;
                    localeMetric.ResultDescription = $"Unable to get user id. User data is null.";
                }

                // The same metric watch is restarted to time only the notification and editor
                // launch, while the local stopwatch measures the whole request.
                file.OpenFileMetric.Watch.Restart();
                LaunchEditorForFile(file);
                file.OpenFileMetric.ElapsedMillisecondsToStartDefaultApp = file.OpenFileMetric.Watch.ElapsedMilliseconds;
                file.OpenFileMetric.TotalTime = stopwatch.ElapsedMilliseconds.ToString();
            }
            catch (ArgumentException e)
            {
                var badRequestMetric = new BadRequestMetric(environment.GetEnvironment(), Milaren.Utilities.MilarenComponent.Components.Solnoto, installationType, e.ToString());
                if (milarenUser != null)
                {
                    badRequestMetric.UserId = milarenUser.Id;
                    if (milarenUser.Enterprise != null)
                    {
                        badRequestMetric.EnterpriseId = milarenUser.Enterprise.Id;
                    }
                }
                metricsSender.RecordSingleMetricAsync(badRequestMetric.Name, badRequestMetric.Data());
                throw e;
            }
            finally
            {
                if (metric != null)
                {
                    metricsSender.RecordSingleMetricAsync(metric.Name, metric.Data());
                }
                if (localeMetric != null)
                {
                    metricsSender.RecordSingleMetricAsync(localeMetric.Name, localeMetric.Data());
                }
                lock(padlock)
                {
                    currentRequests.Remove(fileId);
                }
            }
        }

        /// <summary>
        /// Sums pending uploads over every tracked file; zero means no upload is waiting.
        /// </summary>
        public int GetPendingUploadsQty()
        {
            return files.Sum(x => x.PendingUploadsQty);
        }

        /// <summary>
        /// Divides by 1024, rounding half up, until the value is under 1024 or the unit is TB.
        /// Example: 1536 gives (1536+512)/1024 = 2, so "2 kB"; 1,048,576 gives 1024 and then 1, so
        /// "1 MB".
        /// </summary>
        private string FileSizeToString(long size)
        {
            string[] sizes = { " B", " kB", " MB", " GB", " TB" };
            int order = 0;
            long newSize = size;
            while (order < sizes.Length - 1)
            {
                if (newSize < 1024)
                    break;
                newSize = (newSize + 512) / 1024;
                order++;
            }

            return newSize.ToString() + sizes[order];
        }

        /// <summary>
        /// Looks up the app name for the file's extension for the notification text, updates or
        /// creates the notification keyed by the file path, closes it, then opens the file in the
        /// editor.
        /// </summary>
        private void LaunchEditorForFile(ISyncedFile file)
        {
            string appName;
            string bundleName;
            milarenAppName.AppForExtension(Path.GetExtension(file.FilePath), out appName, out bundleName);
            var content = new NotificationContent(Properties.Resources.FileDownloadedNotificationTitle, String.Format(Properties.Resources.ApplicationOpeningFileNotificationText, appName, file.FileName));
            Notification notification = notificationService.GetNotificationForFileId(file.FilePath);
            if (notification == null)
            {
                notification = notificationService.CreateNotification(content, file.FilePath);
            }
            else
            {
                notification.Content = content;
            }

            notificationService.CloseNotification(file.FilePath);

            launchEditor.Editor(file.FilePath, file.FileId);
        }

        /// <summary>
        /// Adding and removing are paired with the event subscription, so a file in the list
        /// reports its finished uploads to this manager.
        /// </summary>
        private void AddFileToCollection(ISyncedFile file)
        {
            files.Add(file);
            file.AllPendingChangesHandled += OnFilePendingChangesHandled;
        }

        /// <summary>
        /// Also disposes the file, so it must not be used after removal.
        /// </summary>
        private void RemoveFileFromCollection(ISyncedFile file)
        {
            files.Remove(file);
            file.AllPendingChangesHandled -= OnFilePendingChangesHandled;

            file.Dispose();
        }

        /// <summary>
        /// Raises the manager-level event only when every tracked file has no pending uploads left,
        /// not when just the sender has finished.
        /// </summary>
        private void OnFilePendingChangesHandled(object sender, EventArgs e)
        {
            if (files.All(x => x.PendingUploadsQty == 0) && AllPendingChangesHandled != null)
            {
                AllPendingChangesHandled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Moves every top-level file into a hidden temp subfolder before the recursive delete. A
        /// file that cannot be moved raises IOException, and the catch moves the already-moved
        /// files back so the folder keeps its content. Returns true only when the folder was
        /// deleted.
        /// </summary>
        private bool DeleteFilesFolder(string folderPath)
        {
            bool folderDeleted = false;

            string tempFolderPath = Path.Combine(folderPath, Guid.NewGuid().ToString());
            var info = fileSystem.Directory.CreateDirectory(tempFolderPath);
            info.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

           
            try
            {
                foreach (string fileName in fileSystem.Directory.GetFiles(folderPath))
                {
                    fileSystem.File.Move(fileName, Path.Combine(tempFolderPath, Path.GetFileName(fileName)));
                }

                fileSystem.Directory.Delete(folderPath, true);
                folderDeleted = true;
            }
            catch (IOException)
            {
                Logging.Info($"[MilarenFileManager] The file under {folderPath} could not be deleted. Will try to be deleted on next start.");

                foreach (string fileName in fileSystem.Directory.GetFiles(tempFolderPath))
                {
                    fileSystem.File.Move(fileName, Path.Combine(folderPath, Path.GetFileName(fileName)));
                }

                // Non-recursive delete, so the temp folder is removed only once it is empty again.
                fileSystem.Directory.Delete(tempFolderPath);
                folderDeleted = false;
            }
            finally
            {
                // Covers paths where the temp folder survived, such as a failure inside the catch
                // or an exception other than IOException; a failure here is only logged.
                if (fileSystem.Directory.Exists(tempFolderPath))
                {
                    try
                    {
                        Logging.Info($"[MilarenFileManager] The temp folder {tempFolderPath} still exists. Trying to delet it.");
                        fileSystem.Directory.Delete(tempFolderPath);
                    }
                    catch (Exception e)
                    {
                        Logging.Error($"[MilarenFileManager] Unable to delete the temp folder created when removing file's cache.");
                        Logging.Error($"[MilarenFileManager] {e.Message}");
                    }
                }
            }

            return folderDeleted;
        }

        /// <summary>
        /// Rejects a second request or resume for the same file id while the first is still in
        /// progress.
        /// </summary>
        private void AddFileIdToCurrentRequests(string fileId)
        {
            lock (padlock)
            {
                if (currentRequests.Contains(fileId))
                {
                    throw new InvalidOperationException("The file is already being downloaded");
                }
                currentRequests.Add(fileId);
            }
        }

        /// <summary>
        /// Runs under the lock for the whole pass, skips files with an active request, and evicts
        /// files whose data file is missing or is too old with no pending uploads.
        /// </summary>
        private void CheckForOldCacheFiles()
        {
            Logging.Debug($"[{Tag}] Checking for old cache files for {files.Count} files.");
            lock (padlock)
            for (int i = 0; i < files.Count; i++)
            {
                ISyncedFile file = files[i];
                if (currentRequests.Contains(file.FileId))
                {
                    continue;
                }

                if (!fileSystem.File.Exists(file.FilePath))
                {
                    Logging.Debug($"[{Tag}] File {file.FileId} can't be found, removing its cache folder.");
                    if (TryToDeleteFileCacheFolder(file))
                    {
                    // if cache was successfully deleted, remove from collection
                    files.RemoveAt(i);
                    // Keeps the loop on the next element after RemoveAt. Example: removing at i =
                    // 2 sets i to 1, and the loop increment brings it back to 2, which now holds
                    // the former element 3.
                    i--;
                    }
                }
                else
                { 
                IFileInfo fileInfo = fileSystem.FileInfo.FromFileName(file.FilePath);
                var lastUse = systemTime.Now();

                if (fileInfo.LastWriteTime < lastUse.AddDays(-daysToKeepFilesInCache) &&
                        files[i].PendingUploadsQty == 0)
                {
                        Logging.Debug($"[{Tag}] File {file.FileId} have been unused for too long, removing from cache now.");
                        if (TryToDeleteFileCacheFolder(file))
                        {
                        // if cache was successfully deleted, remove from collection
                        files.RemoveAt(i);
                        i--;
                        }
                }
            }
        }
        }

        /// <summary>
        /// Returns true and disposes the file only when the folder was deleted; otherwise the file
        /// stays in the list and is retried on the next timer tick.
        /// </summary>
        private bool TryToDeleteFileCacheFolder(ISyncedFile file)
        {
            try
            {
                bool folderDeleted = DeleteFilesFolder(file.DirectoryPath);

                if (folderDeleted)
                {
                    file.Dispose();
                    return true;
                }
                Logging.Debug($"[{Tag}] Unable to remove file {file.FileId}'s cache folder. Will try to delete it on the next check.");
                return false;
            }
            catch (Exception e)
            {
                Logging.Error($"[{Tag}] Error while deleting old file's cache folder: {e.StackTrace}.");
                return false;
            }
        }

        /// <summary>
        /// Starts from the 7-day default and reads the value from the registry if it is present.
        /// The production environment rounds the value up and needs it to be 1 to 7; other
        /// environments accept 0 to 7, including fractions. Any corrected value is written back,
        /// while a missing registry value keeps the default without writing.
        /// </summary>
        private float GetDaysToKeepFilesInCacheValue()
        {
            float daysToKeepFilesInCache = DaysToKeepFilesInCacheDefaultValue;

            bool shouldUpdateRegistry = false;

            string daysValue;
            if (environment.GetRegistryValue(NorvaViaRegistryValueName.DaysToKeepFilesInCache, out daysValue))
            {
                if (float.TryParse(daysValue, out daysToKeepFilesInCache))
                {
                    Logging.Debug("Days to keep file in cache read from registry: {0}", daysToKeepFilesInCache);
                    if (environment.GetEnvironment() == DefaultEnvironment)
                    {
                        // Example: "2.3" becomes 3 and "0.5" becomes 1; both differ from what was
                        // read, so the rounded value is written back.
                        float newDaysToKeepFilesInCache = (float)Math.Ceiling(daysToKeepFilesInCache);

                        if (newDaysToKeepFilesInCache != daysToKeepFilesInCache)
                        {
                            daysToKeepFilesInCache = newDaysToKeepFilesInCache;
                            shouldUpdateRegistry = true;
                        }
                        // Example: "0" or "9" falls outside the range and is reset to 7.
                        if (daysToKeepFilesInCache < 1 || daysToKeepFilesInCache > 7)
                        {
                            daysToKeepFilesInCache = DaysToKeepFilesInCacheDefaultValue;
                            shouldUpdateRegistry = true;
                        }
                    }
                    else if (daysToKeepFilesInCache < 0 || daysToKeepFilesInCache > 7)
                    {
                        daysToKeepFilesInCache = DaysToKeepFilesInCacheDefaultValue;
                        shouldUpdateRegistry = true;
                    }
                }
                else
                {
                    Logging.Warning("Days to keep file in cache value is not a number. Using default value.");
                    // TryParse leaves the out value at zero on failure, so the default is restored
                    // here and written back.
                    daysToKeepFilesInCache = DaysToKeepFilesInCacheDefaultValue;
                    shouldUpdateRegistry = true;
                }

                if (shouldUpdateRegistry)
                {
                    environment.SetRegistryValue(NorvaViaRegistryValueName.DaysToKeepFilesInCache, daysToKeepFilesInCache.ToString());
                }
            }
            Logging.Info("Days to keep files in cache set to {0}", daysToKeepFilesInCache);

            return daysToKeepFilesInCache;
        }
    }
}
