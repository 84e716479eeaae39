/*
 * Implements a cross-process lock as a file in a shared directory, held for as long as this
 * instance keeps the file open. Lock picks a numbered slot file, removes a leftover file from that
 * slot, creates the file again and writes a JSON LockFileInfo describing the holder. Other
 * processes read that JSON through GetFileInfo. TryUnlock, or a new Lock, tells a live holder from
 * a leftover file by trying an unshared open. Each successful Lock adds the instance to a static
 * list guarded by _lockObj; Unlock removes it from that list and Cleanup releases everything still
 * in it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common
{
    [DataContract()]
    public class LockFile : IDisposable
    {
        public const string LockFileExtension = ".melock";

        /// <summary>
        /// Instances that currently hold a lock, so Cleanup can release them all; read and changed
        /// only under _lockObj.
        /// </summary>
        static List<LockFile> _lockFileList = new List<LockFile>();

        static object _lockObj = new object();

        string _lockFileBaseDirectory;

        string _lockFilePath;

        FileStream _lockFileStream;



        public string Name { get; private set; }

        private const int MaxRetryCount = 10;

        private const int RetryIntervalDefault = 100;

        /// <summary>
        /// Number of slot files, numbered 0 through 511, that a shared Lock tries before giving up.
        /// </summary>
        private const int FindingDuplicateLockFileNameCount = 512;

        private bool _disposed;

        public LockFile(string targetDirectoryPath, string name)
        {
            _lockFileBaseDirectory = targetDirectoryPath ?? throw new ArgumentNullException(nameof(targetDirectoryPath));

            Name = name ?? throw new ArgumentNullException(nameof(name));
        }



        /// <summary>
        /// With shared false only slot 0 is tried, so the call fails as soon as another holder owns
        /// it. With shared true a busy slot is skipped and the next number is tried, so several
        /// holders can share one name. On any failure the method returns false rather than
        /// throwing.
        /// </summary>
        public bool Lock(bool shared = false)
        {
            try
            {
                // Closes any stream kept from an earlier Lock on this instance before a slot is
                // chosen again.
                _lockFileStream?.Close();
                _lockFileStream?.Dispose();
                _lockFileStream = null;

                for (int i = 0; i < FindingDuplicateLockFileNameCount; i++)
                {
                    try
                    {
                        // Example: Name "job" with i = 2 gives the result of
                        // FileUtils.ToValidFileName("job.2") followed by .melock, inside the base
                        // directory.
                        _lockFilePath = Path.Combine(_lockFileBaseDirectory, FileUtils.ToValidFileName(
                            $"{Name}.{i.ToString(System.Globalization.CultureInfo.CurrentCulture)}")
                            + LockFileExtension);

                        // The delete removes files left by holders that have exited. The
                        // unshared open throws while another holder keeps the file open (where
                        // deleting an open file would succeed), and that slot then counts as taken.
                        if (File.Exists(_lockFilePath))
                        {
                            using (new FileStream(_lockFilePath, FileMode.Open, FileAccess.Read, FileShare.None)) { }
                            File.Delete(_lockFilePath);
                        }

                        // FileShare.Read lets GetFileInfo read the holder data. Any unshared open,
                        // as in TryUnlock, keeps failing until this stream is closed.
                        _lockFileStream = new FileStream(_lockFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                        break;
                    }
                    catch (Exception)
                    {
                        // Clearing the path marks this slot as not taken, so a null path after the
                        // loop means every tried slot was busy.
                        _lockFilePath = null;

                        if (false == shared) return false;
                    }
                }

                if (_lockFilePath == null) return false;

                lock (_lockObj)
                {
                    _lockFileList.Add(this);
                }

                // The holder data is written through a writer that leaves the stream open, because
                // the open stream is what holds the lock.
                var lockFileInfoStr = JsonSerializer.ToJsonString(
                    new LockFileInfo
                    {
                        Name = this.Name,
                        Owner = Environment.UserName,
                        MachineName = Environment.MachineName,
                        ProcessId = Process.GetCurrentProcess().Id,
                    });

                using (var sw = new StreamWriter(_lockFileStream, Encoding.UTF8, leaveOpen: true))
                {
                    sw.Write(lockFileInfoStr);
                    sw.Flush();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Closing the stream first frees the file so it can be deleted. The delete is then retried
        /// up to 10 times, 100 ms apart, while something else still has the file open. The finally
        /// block unregisters the instance even when there was nothing to release or an error was
        /// logged.
        /// </summary>
        public void Unlock()
        {
            try
            {
                if (_lockFileStream == null) return;

                _lockFileStream?.Close();
                _lockFileStream?.Dispose();
                _lockFileStream = null;

                for (int i = 0; i < MaxRetryCount; i++)
                {
                    try
                    {
                        if (false == File.Exists(_lockFilePath)) break;

                        if (File.Exists(_lockFilePath))
                            File.Delete(_lockFilePath);
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(RetryIntervalDefault);
                    }
                }
            }
            catch (Exception exp)
            {
                LogManager.Logger.Error($"{nameof(LockFile.Unlock)} Failed! Path = {_lockFilePath}", exp);
            }
            finally
            {
                lock (_lockObj)
                {
                    if (_lockFileList.Contains(this))
                    {
                        _lockFileList.Remove(this);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a lock file only when no one holds it open. Returns true when the file is absent
        /// or was removed, and false when the unshared open or the delete throws, which means a
        /// live holder still has the file.
        /// </summary>
        public static bool TryUnlock(string lockFilePath)
        {
            if (false == File.Exists(lockFilePath)) return true;

            try
            {
                using (var fs = new FileStream(lockFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {

                }

                File.Delete(lockFilePath);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the list backwards because each Dispose calls Unlock, which removes that entry.
        /// The same thread re-enters _lockObj, so the nested lock in Unlock does not block.
        /// </summary>
        public static void Cleanup()
        {
            lock (_lockObj)
            {
                for (int i = _lockFileList.Count - 1; i >= 0; i--)
                {
                    _lockFileList[i].Dispose();
                }
            }
        }



        /// <summary>
        /// Returns null when the file does not exist and the parsed holder data on success. After
        /// 10 failed attempts 100 ms apart it returns an empty LockFileInfo with ProcessId 0 and
        /// empty Owner and MachineName. Sharing ReadWrite and Delete lets the read proceed while
        /// the holder keeps its stream open.
        /// </summary>
        public static LockFileInfo GetFileInfo(string lockFilePath)
        {
            for (int i = 0; i < MaxRetryCount; i++)
            {
                if (false == File.Exists(lockFilePath)) return null;

                try
                {
                    using (var fs = new FileStream(lockFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        using (var sr = new StreamReader(fs))
                        {
                            var str = sr.ReadToEnd();

                            return JsonSerializer.FromJsonString<LockFileInfo>(str);
                        }
                    }
                }
                catch (Exception) { }

                Thread.Sleep(RetryIntervalDefault);
            }

            return new LockFileInfo();
        }



        /// <summary>
        /// Only the first disposal releases the lock; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (false == _disposed)
            {
                if (disposing)
                {
                    Unlock();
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
