/*
 * Builds SyncedFile objects by passing each one the services this factory received in its
 * constructor. There are two ways in: one takes only a directory path, the other takes a file id,
 * a JSON request and a root folder path. Both overloads ask the object factory for the file
 * watcher at build time. Every other dependency is the single instance stored here and is shared
 * by every file built. Both overloads pass null as the last SyncedFile argument.
 */
using System.IO.Abstractions;

using NorvaVia.Api;
using NorvaVia.Api.V2;
using NorvaVia.Abstractions;
using Milaren.FileSharing.Providers.V2;
using Milaren.Metrics.Reporter;
using Milaren.Notifications;
using Milaren.Utilities;
using Milaren.Utilities.IO;
using Milaren.Utilities.Util;

using Solnoto.App;
using Solnoto.IoC;
using Solnoto.Notifications;
using Solnoto.Util;

using Newtonsoft.Json.Linq;

namespace Solnoto.Files
{
    /// <summary>
    /// Holds fourteen dependencies; thirteen of them are passed on to every SyncedFile it builds.
    /// </summary>
    class SyncedFileFactory : ISyncedFileFactory
    {
        private readonly IFileSessionFactory fileSessionFactory;
        private readonly IFileSystem fileSystem;
        private readonly ISyncedFileMetadataFactory syncedFileMetadataFactory;
        private readonly FileChecksumCalculator fileChecksumCalculator;
        private readonly INotificationService notificationService;
        private readonly IMessageService messageService;
        /// <summary>
        /// Not passed to SyncedFile; it is used only to get a file watcher on each Build call.
        /// </summary>
        private readonly IObjectFactory objectFactory;
        private readonly ISystemTime systemTime;
        private readonly INetworkState networkState;
        private readonly IFileExtensionValidator fileExtension;
        private readonly IIOManagerFactory fileIOManagerFactory;
        private readonly IDialogManager dialogManager;
        private readonly INorvaViaEnvironment environment;
        private readonly IMetricsSenderBuilder metricsSenderBuilder;

        public SyncedFileFactory(
            IFileSessionFactory fileSessionFactory,
            IFileSystem fileSystem,
            ISyncedFileMetadataFactory syncedFileMetadataFactory,
            FileChecksumCalculator fileChecksumCalculator,
            INotificationService notificationService,
            IMessageService messageService,
            IObjectFactory objectFactory,
            ISystemTime systemTime,
            INetworkState networkState,
            IFileExtensionValidator fileExtension,
            IIOManagerFactory fileIOManagerFactory,
            IDialogManager dialogManager,
            INorvaViaEnvironment environment,
            IMetricsSenderBuilder metricsSenderBuilder)
        {
            this.fileSessionFactory = fileSessionFactory;
            this.fileSystem = fileSystem;
            this.syncedFileMetadataFactory = syncedFileMetadataFactory;
            this.fileChecksumCalculator = fileChecksumCalculator;
            this.notificationService = notificationService;
            this.messageService = messageService;
            this.objectFactory = objectFactory;
            this.systemTime = systemTime;
            this.networkState = networkState;
            this.fileExtension = fileExtension;
            this.fileIOManagerFactory = fileIOManagerFactory;
            this.dialogManager = dialogManager;
            this.environment = environment;
            this.metricsSenderBuilder = metricsSenderBuilder;
        }

        /// <summary>
        /// Builds a SyncedFile from a directory path alone, with no file id or request.
        /// </summary>
        public ISyncedFile Build(string directoryPath)
        {
            // Requested on each call instead of being injected, so each SyncedFile gets whatever
            // instance the object factory returns at that moment.
            var fileWatcher = objectFactory.GetInstance<IFileWatcher>();

            return new SyncedFile(
                fileSessionFactory,
                fileSystem,
                fileWatcher,
                syncedFileMetadataFactory,
                fileChecksumCalculator,
                notificationService,
                messageService,
                directoryPath,
                systemTime,
                networkState,
                fileExtension,
                fileIOManagerFactory,
                dialogManager,
                environment,
                metricsSenderBuilder,
#pragma warning disable 0618
                null);
#pragma warning restore 0618
        }

        /// <summary>
        /// Builds a SyncedFile from a file id, a JSON request and a root folder path; the other
        /// arguments match the directory overload.
        /// </summary>
        public ISyncedFile Build(string fileId, JObject jsonRequest, string rootFolderPath)
        {
            // Requested per call, as in the directory overload.
            var fileWatcher = objectFactory.GetInstance<IFileWatcher>();

            return new SyncedFile(
                fileSessionFactory,
                fileSystem,
                fileWatcher,
                syncedFileMetadataFactory,
                fileChecksumCalculator,
                notificationService,
                messageService,
                fileId,
                jsonRequest,
                rootFolderPath,
                systemTime,
                networkState,
                fileExtension,
                fileIOManagerFactory,
                dialogManager,
                environment,
                metricsSenderBuilder,
#pragma warning disable 0618
                null);
#pragma warning restore 0618
        }
    }
}
