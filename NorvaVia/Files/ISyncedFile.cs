/*
 * Describes one locally synced copy of a remote file: its ID, paths, sharing details, pending
 * uploads and lifecycle state. It can also be brought up to the latest version.
 */
using System;
using System.Threading.Tasks;
using NorvaVia.Api;
using Milaren.FileSharing;
using Milaren.Metrics.Reporter.Metrics;
using Newtonsoft.Json.Linq;

namespace Solnoto.Files
{
    interface ISyncedFile : IDisposable
    {
        event EventHandler AllPendingChangesHandled;
        OpenWithPerformanceMetric OpenFileMetric { get; set; }
        string FileId { get; }
        string DirectoryPath { get; }
        string FilePath { get; }
        string FileName { get; }
        string SharedLink { get; set; }
        string SharedAccessCode { get; set; }
        SyncedFileState State { get; }
        int PendingUploadsQty { get; }
        bool HasLocalChanges();
        /// <summary>
        /// The API provider is optional. Callers may omit it and pass null.
        /// </summary>
        Task PerformUpdateToLatestAsync(IApiFacade apiProvider = null);
        Task UpdateToLatestAsync(JObject request);
        MilarenUser MilarenUser();
    }

    /// <summary>
    /// The stage a synced file is in. Deleted marks a file that is no longer usable; the other
    /// values cover downloading, preparing an upload and being ready.
    /// </summary>
    enum SyncedFileState
    {
        NotReady,
        Downloading,
        PreparingUpload,
        Ready,
        Deleted
    }
}
