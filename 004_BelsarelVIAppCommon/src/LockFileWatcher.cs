/*
 * Watches one directory for lock files and reports through the Locked and Unlocked handlers which
 * lock names other processes hold. Start deletes existing files that no process holds open and
 * records the rest. The FileSystemWatcher then passes created and deleted files through the same
 * code under _lockObj. _lockFiles maps each reported path to the holder data read from it. A
 * deletion becomes Unlocked only when no other live slot file for the same lock name remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Belsarel.VI.App.Common
{
    public class LockFileWatcher : IDisposable
    {
        FileSystemWatcher _watcher;

        string _targetDirPath;

        bool _ignoreCurrentProcessLockFile;

        Dictionary<string, LockFileInfo> _lockFiles;

        public EventHandler<LockFileEventArgs> Locked { get; set; }

        public EventHandler<LockFileEventArgs> Unlocked { get; set; }

        private object _lockObj = new object();

        private bool _disposed;



        public LockFileWatcher(string targetDirectoryPath, bool ignoreCurrentProcess = true)
        {
            _targetDirPath = targetDirectoryPath ?? throw new ArgumentNullException(nameof(targetDirectoryPath));

            _ignoreCurrentProcessLockFile = ignoreCurrentProcess;

            // Events stay off until Start. NotifyFilters.FileName limits them to file creation,
            // deletion and renaming.
            _watcher = new FileSystemWatcher(_targetDirPath);
            _watcher.EnableRaisingEvents = false;
            _watcher.Filter = "*" + LockFile.LockFileExtension;
            _watcher.NotifyFilter = NotifyFilters.FileName;
            _watcher.Created += Watcher_Created;
            _watcher.Deleted += Watcher_Deleted;

            _lockFiles = new Dictionary<string, LockFileInfo>();
        }



        public void Start()
        {
            lock (_lockObj)
            {
                _lockFiles.Clear();

                // Events are switched on before the scan so a file created during it is not
                // missed. Its Created handler waits on _lockObj until the scan ends and may report
                // that file a second time.
                _watcher.EnableRaisingEvents = true;

                var lockfiles = Directory.GetFiles(_targetDirPath, "*" + LockFile.LockFileExtension, SearchOption.TopDirectoryOnly);

                foreach (var lockFilePath in lockfiles)
                {
                    // Files with no live holder are deleted and skipped here. The Deleted events
                    // they raise find no entry in _lockFiles and are ignored.
                    if (LockFile.TryUnlock(lockFilePath))
                        continue;

                    ProcessLockFile(lockFilePath);
                }
            }
        }

        /// <summary>
        /// Only pauses events; _lockFiles is kept until the next Start clears it.
        /// </summary>
        public void Stop()
        {
            _watcher.EnableRaisingEvents = false;
        }



        private void Watcher_Created(object obj, FileSystemEventArgs args)
        {
            lock (_lockObj)
            {
                ProcessLockFile(args.FullPath);
            }
        }

        private void Watcher_Deleted(object obj, FileSystemEventArgs args)
        {
            lock (_lockObj)
            {
                if (_lockFiles.ContainsKey(args.FullPath))
                {
                    var fileInfo = _lockFiles[args.FullPath];

                    _lockFiles.Remove(args.FullPath);

                    // Shared locks use several numbered files, so another holder may still have a
                    // different slot of the same lock. In that case Locked is raised with the
                    // first remaining holder instead of Unlocked.
                    var lockFileInfoList = GetLockFiles(GetLockFileName(args.FullPath));

                    if (false == lockFileInfoList.Any())
                    {
                        Unlocked?.Invoke(this, new LockFileEventArgs(fileInfo));
                    }
                    else
                    {
                        Locked?.Invoke(this, new LockFileEventArgs(lockFileInfoList.First()));
                    }
                }
            }
        }



        private void ProcessLockFile(string lockFilePath)
        {
            // A null result means the file is already gone, so nothing is reported.
            var fileInfo = LockFile.GetFileInfo(lockFilePath);

            if (fileInfo == null) return;

            if (_ignoreCurrentProcessLockFile)
            {
                if (fileInfo.ProcessId == Process.GetCurrentProcess().Id
                    && fileInfo.MachineName == Environment.MachineName)
                    return;
            }

            // A path seen again keeps its first holder data, but Locked is raised on every call.
            if (false == _lockFiles.ContainsKey(lockFilePath))
            {
                _lockFiles.Add(lockFilePath, fileInfo);
            }

            Locked?.Invoke(this, new LockFileEventArgs(fileInfo));
        }

        /// <summary>
        /// Removes the extension and a trailing slot number: job.3.melock gives job, and job.melock
        /// also gives job.
        /// </summary>
        private static string GetLockFileName(string path)
        {
            return Regex.Replace(Path.GetFileNameWithoutExtension(path), @"\.[0-9]+$", string.Empty);
        }

        /// <summary>
        /// Collects holder data for the live slot files of one lock name. Stale files are deleted
        /// along the way through TryUnlock, and this process's own files are left out when they are
        /// ignored. An empty name gives an empty list.
        /// </summary>
        private List<LockFileInfo> GetLockFiles(string name)
        {
            var list = new List<LockFileInfo>();

            if (string.IsNullOrEmpty(name)) return list;

            var lockFiles = Directory.GetFiles(_targetDirPath, "*" + LockFile.LockFileExtension, SearchOption.TopDirectoryOnly);

            foreach (string lockFilePath in lockFiles)
            {
                if (GetLockFileName(lockFilePath) != name || LockFile.TryUnlock(lockFilePath))
                    continue;

                var lockFileInfo = LockFile.GetFileInfo(lockFilePath);

                if (lockFileInfo == null ||
                    (_ignoreCurrentProcessLockFile &&
                        lockFileInfo.ProcessId == Process.GetCurrentProcess().Id &&
                        lockFileInfo.MachineName == Environment.MachineName))
                    continue;

                list.Add(lockFileInfo);
            }

            return list;
        }



        protected virtual void Dispose(bool disposing)
        {
            if (false == _disposed)
            {
                if (disposing)
                {
                    _watcher?.Dispose();

                    _watcher = null;
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
