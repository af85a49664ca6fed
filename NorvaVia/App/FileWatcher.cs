/*
 * Polls a set of files on one background task and raises an event when a file's last write time or
 * size changes. The collection starts its loop as soon as it is built, reading the wait between
 * passes from the environment once. Each watcher takes a first reading of its file and then joins
 * the collection through Start. On every pass the loop calls DetectChange on each registered
 * watcher. Stop takes a watcher out of the loop. Add, Remove and the loop share one lock over the
 * list.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NorvaVia.Abstractions;

namespace Solnoto.App
{
    interface IFileWatcher
    {
        event EventHandler ChangeDetected;
        void Start(string filePath);
        void Stop();
    }

    public interface IFileWatcherCollection
    {
        void Add(FileWatcher fileWatcher);
        void Remove(FileWatcher fileWatcher);
    }

    public class FileWatcherCollection : IFileWatcherCollection
    {

        /// <summary>
        /// Read once in the constructor, so later changes to the environment setting do not affect
        /// a running collection.
        /// </summary>
        TimeSpan interval;
        CancellationTokenSource cancellationToken;
        private readonly System.Collections.Generic.List<FileWatcher> fileWatchers = new System.Collections.Generic.List<FileWatcher>();
        /// <summary>
        /// Guards fileWatchers. The loop holds it only briefly for each index, so Add and Remove
        /// can run while files are being checked.
        /// </summary>
        object lockFiles = new object();

        public FileWatcherCollection(INorvaViaEnvironment environment)
        {
            interval = environment.GetFileCheckingInterval();
            // Polling begins at construction, even while the list is empty.
            Start();
        }


        public int Count
        {
            get { return fileWatchers.Count; }
        }

        public void Add(FileWatcher fileWatcher)
        {
            lock (lockFiles)
            {
                fileWatchers.Add(fileWatcher);
            }
        }

        public void Remove(FileWatcher fileWatcher)
        {
            lock (lockFiles)
            {
                fileWatchers.Remove(fileWatcher);
            }
        }

        /// <summary>
        /// One task loops until the token source is cancelled, checking every watcher and then
        /// sleeping for the interval.
        /// </summary>
        void Start()
        {
            cancellationToken = new CancellationTokenSource();
            Task.Factory.StartNew(() =>
            {
                while (!cancellationToken.Token.IsCancellationRequested)
                {
                    FileWatcher fileWatcher = null;
                    int fileWatchersCount = 0;

                    lock (lockFiles)
                    {
                        // The count is read once per pass. Watchers added during the pass wait for
                        // the next pass.
                        fileWatchersCount = fileWatchers.Count;
                    }

                    for (int i = 0; i < fileWatchersCount; i++)
                    {
                        lock (lockFiles)
                        {
                            // The size is checked again for each index because Remove may have
                            // shrunk the list since the count was taken. A shorter list ends the
                            // pass early.
                            if (fileWatchers.Count > i)
                            {
                                fileWatcher = fileWatchers[i];
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Called outside the lock, so a slow file check or ChangeDetected handler
                        // does not block Add or Remove.
                        fileWatcher.DetectChange();
                    }

                    // With an interval of 2 seconds, a change is seen roughly 2 seconds plus the
                    // time of one pass after it happens.
                    Thread.Sleep(interval);
                }
            }, cancellationToken.Token);

        }
    }
}

namespace Solnoto.App
{
    /// <summary>
    /// Watches one file: the collection asks it on every tick whether the file's write time or
    /// size moved since the last look, and a move raises ChangeDetected.
    /// </summary>
    public class FileWatcher : IFileWatcher
    {
        private readonly IFileWatcherCollection fileWatcherCollection;
        private string filePath;
        private System.DateTime lastWriteTime;
        private long length;

        public FileWatcher(IFileWatcherCollection fileWatcherCollection)
        {
            this.fileWatcherCollection = fileWatcherCollection;
        }

        public event EventHandler ChangeDetected;

        public void Start(string filePath)
        {
            this.filePath = filePath;
            // The baseline is recorded before the watcher is registered, so a file that already
            // exists does not fire on the first tick.
            ReadState(out lastWriteTime, out length);
            fileWatcherCollection.Add(this);
        }

        public void Stop()
        {
            fileWatcherCollection.Remove(this);
        }

        public void DetectChange()
        {
            System.DateTime writeTime;
            long size;
            // A missing file returns early and keeps the old baseline, so a deletion is not
            // reported. When the file comes back with a different time or size, the event fires.
            if (!ReadState(out writeTime, out size) || (writeTime == lastWriteTime && size == length))
            {
                return;
            }

            lastWriteTime = writeTime;
            length = size;
            ChangeDetected?.Invoke(this, EventArgs.Empty);
        }

        private bool ReadState(out System.DateTime writeTime, out long size)
        {
            var fileInfo = new System.IO.FileInfo(filePath);
            // MinValue and -1 stand for a missing file. A watcher started on a missing file
            // therefore fires once the file appears.
            writeTime = fileInfo.Exists ? fileInfo.LastWriteTimeUtc : System.DateTime.MinValue;
            size = fileInfo.Exists ? fileInfo.Length : -1;
            return fileInfo.Exists;
        }
    }
}
