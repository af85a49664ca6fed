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

        TimeSpan interval;
        CancellationTokenSource cancellationToken;
        private readonly System.Collections.Generic.List<FileWatcher> fileWatchers = new System.Collections.Generic.List<FileWatcher>();
        object lockFiles = new object();

        public FileWatcherCollection(INorvaViaEnvironment environment)
        {
            interval = environment.GetFileCheckingInterval();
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
                        fileWatchersCount = fileWatchers.Count;
                    }

                    for (int i = 0; i < fileWatchersCount; i++)
                    {
                        lock (lockFiles)
                        {
                            if (fileWatchers.Count > i)
                            {
                                fileWatcher = fileWatchers[i];
                            }
                            else
                            {
                                break;
                            }
                        }

                        fileWatcher.DetectChange();
                    }

                    Thread.Sleep(interval);
                }
            }, cancellationToken.Token);

        }
    }
}
