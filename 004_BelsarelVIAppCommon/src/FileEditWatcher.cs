/*
 * Watches a single file for last-write changes by watching its parent directory, filtered to the
 * file's name. Each change is passed to the Changed delegate with this wrapper as sender. Start
 * and Stop toggle reporting; Dispose releases the watcher and clears the field.
 */
using System;
using System.IO;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common
{
    // 참고 : https://docs.microsoft.com/ko-kr/dotnet/standard/io/how-to-watch-for-file-system-changes
    public class FileEditWatcher : IDisposable
    {
        #region Field & Property

        private string _FilePath;
        private FileSystemWatcher _Watcher;
        private bool disposedValue;

        /// <summary>
        /// A plain delegate property, so assigning with = replaces the current handler.
        /// </summary>
        public EventHandler<FileSystemEventArgs> Changed { get; set; }

        public string Target => _FilePath;

        #endregion
        #region Constructor

        public FileEditWatcher(string filePath)
        {
            _FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));

            // The path needs an existing directory part; a bare file name gives an empty
            // directory, which FileSystemWatcher rejects with an exception. A single save can
            // raise several Changed events.
            _Watcher = new FileSystemWatcher(Path.GetDirectoryName(_FilePath))
            {
                EnableRaisingEvents = false,
                Filter = Path.GetFileName(_FilePath),
                NotifyFilter = NotifyFilters.LastWrite,
            };
            _Watcher.Changed += InvokedChanged;
        }

        #endregion

        /// <summary>
        /// 파일의 변경을 감지합니다.
        /// </summary>
        public void Start()
        {
            _Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// 파일의 변경 감지를 중지합니다.
        /// </summary>
        public void Stop()
        {
            _Watcher.EnableRaisingEvents = false;
        }

        #region Event Method

        private void InvokedChanged(object sender, FileSystemEventArgs e)
        {
            // Runs on the watcher's thread-pool thread, not on the thread that called Start.
            Changed?.Invoke(this, e);
        }

        #endregion

        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // 관리형 상태(관리형 개체)를 삭제합니다.
                    _Watcher?.Dispose();
                    _Watcher = null;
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
