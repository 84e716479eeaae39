/*
 * Wraps a FileSystemWatcher that reports directories created or deleted directly inside one target
 * directory. Each change is forwarded to the Created or Deleted delegate with this wrapper as
 * sender. Nothing is raised until Start; Stop pauses reporting, and Dispose releases the watcher.
 */
using System;
using System.IO;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common
{
    // 참고 : https://docs.microsoft.com/ko-kr/dotnet/standard/io/how-to-watch-for-file-system-changes
    public class DirectoryWatcher : IDisposable
    {
        #region Field & Property
        
        private FileSystemWatcher _Watcher;
        private string _TargetDirectoryPath;
        private bool disposedValue;
        /// <summary>
        /// These are plain delegate properties, not events: assigning with = replaces any handler
        /// already set, while += adds one.
        /// </summary>
        public EventHandler<FileSystemEventArgs> Created { get; set; }
        public EventHandler<FileSystemEventArgs> Deleted { get; set; }

        #endregion
        #region Constructor

        public DirectoryWatcher(string targetDirectoryPath)
        {
            _TargetDirectoryPath = targetDirectoryPath ?? throw new ArgumentNullException(nameof(targetDirectoryPath));

            // FileSystemWatcher throws when the directory does not exist. With only DirectoryName
            // in NotifyFilter and subdirectories not included, file changes and deeper folders are
            // not reported.
            _Watcher = new FileSystemWatcher(_TargetDirectoryPath)
            {
                EnableRaisingEvents = false,
                Filter = "*.*",
                NotifyFilter = NotifyFilters.DirectoryName,
            };
            _Watcher.Created += InvokedCreated;
            _Watcher.Deleted += InvokedDeleted;
        }

        #endregion

        /// <summary>
        /// 하위 디렉터리의 변경을 감지합니다.
        /// </summary>
        public void Start()
        {
            _Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// 하위 디렉터리의 변경 감지를 중지합니다.
        /// </summary>
        public void Stop()
        {
            _Watcher.EnableRaisingEvents = false;
        }

        #region Event Method

        private void InvokedCreated(object sender, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises this on a thread-pool thread, so handlers that touch UI
            // must marshal back themselves.
            Created?.Invoke(this, e);
        }

        private void InvokedDeleted(object sender, FileSystemEventArgs e)
        {
            Deleted?.Invoke(this, e);
        }

        #endregion

        #region IDispose

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _Watcher?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
