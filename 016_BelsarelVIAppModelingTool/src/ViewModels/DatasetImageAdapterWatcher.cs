/*
 * Coordinates several editor processes that work on one dataset folder, using files in that folder
 * as their shared state. A JSON lock file lists which user, machine and process holds the edit
 * lock on which image. Every change to it is an exclusive read-modify-write that is retried on
 * contention, and a watcher on it redraws the lock state of the listed images through the UI
 * dispatcher. Each started instance also claims a numbered cancel file, which it keeps open so
 * other processes can count live editors, and a numbered updated-file. Other instances append the
 * names of images they finished editing to that updated-file, and a watcher on it reloads those
 * images. Start creates the lock file, claims both files and begins watching; Dispose removes this
 * process's lock entries and releases its files.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Belsarel.VI.Core.Serialization;
using System.Windows.Threading;
using System.Diagnostics;
using Belsarel.VI.Core.Logging;
using System.Threading;
using System.Runtime.Serialization;
using System.Linq;

using System;
using Belsarel.VI.Core.Imaging;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// One entry of the shared lock file: the user, machine and process holding the edit lock on
    /// one image file name; DataMember names are the JSON keys.
    /// </summary>
    [DataContract]
    public class DatasetImageAdapterUpdateInfo
    {
        [DataMember(Name = "machineName")]
        public string MachineName { get; set; } = "";

        [DataMember(Name = "editor")]
        public string Editor { get; set; } = "";

        [DataMember(Name = "processId")]
        public int ProcessId { get; set; }

        [DataMember(Name = "imageFileName")]
        public string ImageFileName { get; set; }
    }

    /// <summary>
    /// Root object of the lock file, serialized under the key "items"; a new instance holds an
    /// empty list, which Start writes when it seeds the file.
    /// </summary>
    [DataContract]
    public class DatasetImageAdapterUpdateInfoList
    {
        [DataMember(Name = "items")]
        public List<DatasetImageAdapterUpdateInfo> Items { get; set; } = new List<DatasetImageAdapterUpdateInfo>();
    }

    /// <summary>
    /// Datasetフォルダを監視して、編集のロックと在板検知、編集終了通知、編集終了の参照できるようにするためのクラス
    /// </summary>
    public class DatasetImageAdapterWatcher : IDisposable
    {
        #region Member

        /// <summary>
        /// ロック情報の更新の監視
        /// </summary>
        private FileSystemWatcher _lockInfoUpdateWatcher = null;

        /// <summary>
        /// 編集後確定ファイルの更新監視
        /// </summary>
        private FileSystemWatcher _workingInfoUpdateWatcher = null;

        /// <summary>
        /// 監視対象の画像一覧
        /// </summary>
        private IReadOnlyList<DatasetImageAdapter> _images = null;

        /// <summary>
        /// テンポラリフォルダのパス
        /// </summary>
        private string _directoryPath = null;

        /// <summary>
        /// ロック情報のファイル名
        /// </summary>
        private string _lockFilePath = null;

        /// <summary>
        /// 編集後確定ファイルのパス
        /// </summary>
        private string _workingFilePath = null;

        /// <summary>
        /// 破棄済みか
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// UI スレッドのディスパッチャー
        /// </summary>
        private Dispatcher _dispatcher = null;

        /// <summary>
        /// 監視中に開いたままにしておくファイル
        /// </summary>
        private FileStream _lockCancelFile = null;

        /// <summary>
        /// 監視中に開いたままにしておくファイルのパス
        /// </summary>
        private string _lockCancelFilePath = null;

        #endregion

        #region Const

        /// <summary>
        /// 在板情報ファイルの接頭辞
        /// </summary>
        private const string EditingFilePrefix = "Editor_";

        /// <summary>
        /// 在板情報ファイルの拡張子
        /// </summary>
        private const string EditingFileExtension = ".meie";

        /// <summary>
        /// 編集後確定ファイルの接頭辞
        /// </summary>
        private const string UpdatedFilePrefix = "Updated_";

        /// <summary>
        /// 編集後確定ファイルの拡張子
        /// </summary>
        private const string UpdatedFileExtension = ".meiup";

        /// <summary>
        /// ロック情報ファイルの名前
        /// </summary>
        private const string LockFileName = "LockInfo.meiupl";

        /// <summary>
        /// 最大リトライ回数
        /// </summary>
        private const int MaxRetryCount = 10;

        /// <summary>
        /// リトライまでの時間
        /// </summary>
        private const int MaxRetryWaitTime = 100;

        /// <summary>
        /// ロックに利用できる最大ファイル数
        /// </summary>
        private const int MaxFileCount = 512;

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="targetImages">ターゲットフォルダにある全画像ファイル名</param>
        /// <param name="targetDirectoryPath">監視するフォルダへのパス</param>
        /// <param name="dispatcher">UI スレッドのディスパッチャー</param>
        public DatasetImageAdapterWatcher(IReadOnlyList<DatasetImageAdapter> targetImages, string targetDirectoryPath, Dispatcher dispatcher)
        {
            _images = targetImages ?? throw new ArgumentNullException("Datasetフォルダ内の全画像ファイル名一覧がNULLです。");
            _dispatcher = dispatcher ?? throw new ArgumentNullException("UI スレッドのディスパッチャーがNULLです。");
            _directoryPath = targetDirectoryPath ?? throw new ArgumentNullException("監視フォルダのパスがNULLです。");

            // An empty image list leaves the lock-file path null; this is the only place it is
            // assigned.
            if (_images.Any())
            {
                _lockFilePath = Path.Combine(_directoryPath, LockFileName);
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// 監視開始。条件が揃っていない場合は実施しない
        /// </summary>
        public void Start()
        {
            // Start runs a fixed sequence: claim a cancel slot, make sure the lock file exists,
            // claim an updated-file slot, then watch. It returns quietly at the first step that
            // fails, before any new watcher is created.
            if (string.IsNullOrEmpty(_directoryPath))
            {
                return;
            }

            if (!Directory.Exists(_directoryPath))
            {
                try
                {
                    Directory.CreateDirectory(_directoryPath);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("ロック情報フォルダのの作成に失敗しました。", ex);

                    // A creation error is tolerated as long as the folder exists afterwards.
                    if (!Directory.Exists(_directoryPath))
                    {
                        return;
                    }
                }
            }

            // 在板情報ファイルの初期化
            _lockCancelFile?.Dispose();
            // On a repeated Start the previous cancel file is closed and deleted before a slot is
            // claimed again, so one instance does not hold two.
            _lockCancelFile = null;

            if (File.Exists(_lockCancelFilePath))
            {
                try
                {
                    File.Delete(_lockCancelFilePath);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("ロック解除ファイルの削除に失敗しました。", ex);
                }
            }

            // Claims the first free cancel slot. FileShare.None makes the open fail while another
            // process keeps that file open, so the loop moves on to the next index. For i = 7 the
            // name is EditCancel_007.meicl; with 512 slots the index runs from 000 to 511.
            for (int i = 0; i < MaxFileCount; i++)
            {
                try
                {
                    _lockCancelFilePath = Path.Combine(_directoryPath, "EditCancel_" + i.ToString("000", System.Globalization.CultureInfo.CurrentCulture) + ".meicl");
                    // The stream stays open until Dispose or the next Start; holding it is what
                    // GetCurrentEditorNum detects.
                    _lockCancelFile = new FileStream(_lockCancelFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                }
                catch (Exception)
                {
                    _lockCancelFilePath = null;
                    continue;
                }

                break;
            }

            // No slot could be opened, so the instance does not watch at all.
            if (_lockCancelFile == null)
            {
                return;
            }

            // 在板ファイルがなければ作る
            if (!File.Exists(_lockFilePath))
            {
                try
                {
                    // Seeds the lock file with an empty items list so later readers find a list to
                    // parse; a failure here is only logged.
                    using var fs = new FileStream(_lockFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                    using var sw = new StreamWriter(fs, Encoding.UTF8);
                    var lockInfoList = new DatasetImageAdapterUpdateInfoList();
                    sw.Write(JsonSerializer.ToJsonString(lockInfoList));
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("ロック情報フォルダのの作成に失敗しました。", ex);
                }
            }

            // A slot from an earlier Start is released before a new one is claimed.
            if (!string.IsNullOrEmpty(_workingFilePath))
            {
                try
                {
                    if (File.Exists(_workingFilePath))
                    {
                        File.Delete(_workingFilePath);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("編集終了ファイルの削除に失敗しました。", ex);
                }
            }

            // Unlike the cancel slot, an updated-file slot counts as taken as soon as the file
            // exists, because the file is closed right after creation; an existing file from
            // another instance makes the loop skip that index.
            for (int i = 0; i < MaxFileCount; i++)
            {
                try
                {
                    _workingFilePath = Path.Combine(_directoryPath, UpdatedFilePrefix + i.ToString("000", System.Globalization.CultureInfo.CurrentCulture) + UpdatedFileExtension);

                    if (File.Exists(_workingFilePath))
                    {
                        continue;
                    }

                    // The empty file is closed at the end of this block; its name alone marks the
                    // slot.
                    using var _ = new FileStream(_workingFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                }
                catch (Exception)
                {
                    _workingFilePath = null;
                    continue;
                }

                break;
            }

            if (_workingFilePath == null)
            {
                return;
            }

            // Filter limits events to the lock file's name and NotifyFilter to write-time changes;
            // Changed is raised off the UI thread, which is why the handler path goes through the
            // dispatcher.
            _lockInfoUpdateWatcher?.Dispose();
            _lockInfoUpdateWatcher = new FileSystemWatcher(_directoryPath);
            _lockInfoUpdateWatcher.Filter = Path.GetFileName(_lockFilePath);
            _lockInfoUpdateWatcher.NotifyFilter = NotifyFilters.LastWrite;
            _lockInfoUpdateWatcher.Changed += OnLockInfoUpdate;
            _lockInfoUpdateWatcher.EnableRaisingEvents = true;

            // The first sync applies image state directly on the calling thread rather than
            // through the dispatcher, so the lock flags are current when Start returns.
            UpdateLockInfo(false);

            _workingInfoUpdateWatcher?.Dispose();
            _workingInfoUpdateWatcher = new FileSystemWatcher(_directoryPath);
            // Only this instance's own updated-file is watched; other instances write into it
            // through NotifyUpdated.
            _workingInfoUpdateWatcher.Filter = Path.GetFileName(_workingFilePath);
            _workingInfoUpdateWatcher.NotifyFilter = NotifyFilters.LastWrite;
            _workingInfoUpdateWatcher.Changed += OnUpdateInfoUpdate;
            _workingInfoUpdateWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// 監視停止
        /// </summary>
        public void Stop()
        {
            // Only pauses events. The held cancel file, the claimed updated-file and the lock
            // entries stay in place, and a later Start claims slots again from the beginning.
            if (_lockInfoUpdateWatcher != null)
            {
                _lockInfoUpdateWatcher.EnableRaisingEvents = false;
            }

            if (_workingInfoUpdateWatcher != null)
            {
                _workingInfoUpdateWatcher.EnableRaisingEvents = false;
            }
        }

        /// <summary>
        /// 編集ロック
        /// </summary>
        /// <param name="image">編集する画像</param>
        /// <returns>ロックの成功・失敗</returns>
        public bool Lock(DatasetImageAdapter image)
        {
            // A null image is reported as locked successfully without touching the lock file.
            if (image == null)
            {
                return true;
            }

            // Returns false both when another process holds this image and when the lock file
            // could not be opened within all retries.
            return UpdateLockInfo(image, true);
        }

        public void Unlock(DatasetImageAdapter image)
        {
            if (image == null)
            {
                return;
            }

            // Unlocking removes every entry of this process, not only the given image, and then
            // tells the other instances to reload this image.
            UpdateLockInfo(image, false);
            NotifyUpdated(new List<string>() { image.FileName });
        }

        /// <summary>
        /// 現在の編集数（ロック数）の取得
        /// </summary>
        /// <param name="targetDirectoryPath">テンポラリフォルダのパス</param>
        /// <returns>現在のフォルダにある在板ファイルの数</returns>
        public static int GetCurrentEditorNum(string targetDirectoryPath)
        {
            if (string.IsNullOrEmpty(targetDirectoryPath))
            {
                throw new ArgumentNullException("ロック情報を保存するディレクトリパスが指定されていません。");
            }

            int updateNum = 0;

            // A missing folder yields 0.
            if (Directory.Exists(targetDirectoryPath))
            {
                var editFiles = Directory.GetFiles(targetDirectoryPath, "EditCancel_*.meicl", SearchOption.TopDirectoryOnly);

                foreach (var editFile in editFiles)
                {
                    try
                    {
                        // Deletion doubles as a liveness test: a cancel file still held open by a
                        // running watcher cannot be deleted and is counted, while one left behind
                        // by an ended process is removed. With three files, two of them held open,
                        // the result is 2 and the third file is gone. A caller whose own watcher
                        // has started is counted too.
                        File.Delete(editFile);
                    }
                    catch (Exception)
                    {
                        updateNum++;
                    }
                }
            }

            return updateNum;
        }

        /// <summary>
        /// ロック情報ファイルの破棄
        /// </summary>
        /// <param name="targetDirectoryPath">削除するディレクトリ</param>
        public static void Cleanup(string targetDirectoryPath)
        {
            // Clears the folder's coordination files regardless of owner: the lock file, every
            // .meie and .meiup file, and subdirectories matching the pattern. A file that cannot
            // be deleted stays in place, and failures on .meie files are not logged.
            if (Directory.Exists(targetDirectoryPath))
            {
                var editFiles = Directory.GetFiles(targetDirectoryPath, "*" + EditingFileExtension, SearchOption.TopDirectoryOnly);

                foreach (var editFile in editFiles)
                {
                    try
                    {
                        File.Delete(editFile);
                    }
                    catch (Exception)
                    {
                    }
                }

                var updatedFiles = Directory.GetFiles(targetDirectoryPath, "*" + UpdatedFileExtension, SearchOption.TopDirectoryOnly);

                foreach (var updatedFile in updatedFiles)
                {
                    try
                    {
                        File.Delete(updatedFile);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("編集終了ファイルの破棄に失敗しました。", ex);
                    }
                }

                var lockFilePath = Path.Combine(targetDirectoryPath, LockFileName);

                if (File.Exists(lockFilePath))
                {
                    try
                    {
                        File.Delete(lockFilePath);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("編集終了ファイルの破棄に失敗しました。", ex);
                    }
                }

                // Subdirectories whose names match the ".**" pattern are deleted together with
                // their contents.
                var temporayaries = Directory.GetDirectories(targetDirectoryPath, ".**", SearchOption.TopDirectoryOnly);

                foreach (var tempDir in temporayaries)
                {
                    try
                    {
                        Directory.Delete(tempDir, true);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("テンポラリフォルダの破棄に失敗しました。", ex);
                    }
                }
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// 指定された画像の編集ロックまたは解除
        /// </summary>
        /// <param name="image">対象画像</param>
        /// <param name="isLock">ロックする場合は「true」。解除する場合は「false」</param>
        /// <returns>ロックの成功・失敗</returns>
        private bool UpdateLockInfo(DatasetImageAdapter image, bool isLock)
        {
            // Up to 10 attempts with 100 ms sleeps, so a contended lock file gets about one second
            // before the method returns false.
            for (int i = 0; i < MaxRetryCount; i++)
            {
                try
                {
                    // FileShare.None makes the whole read-modify-write exclusive across processes;
                    // a concurrent opener fails and retries.
                    using var fs = new FileStream(_lockFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    DatasetImageAdapterUpdateInfoList lockInfos = null;

                    // leaveOpen true keeps fs usable for the truncate and write below after the
                    // reader is disposed.
                    using (var sr = new StreamReader(fs, Encoding.UTF8, true, -1, true))
                    {
                        lockInfos = JsonSerializer.FromJsonString<DatasetImageAdapterUpdateInfoList>(sr.ReadToEnd());
                    }

                    // This process's entries are dropped first. In a file written by this method a
                    // process therefore holds at most one image lock, and relocking its own image
                    // does not conflict with itself.
                    lockInfos.Items.RemoveAll((item) =>
                        item.Editor == Environment.UserName &&
                        item.MachineName == Environment.MachineName &&
                        item.ProcessId == Process.GetCurrentProcess().Id);

                    var existingLockInfo = lockInfos.Items.FirstOrDefault((item) => item.ImageFileName == image.FileName);

                    // This return leaves the using block without writing, so the removal above is
                    // discarded and the file keeps its old content.
                    if (isLock && existingLockInfo != null)
                    {
                        return false;
                    }

                    if (isLock)
                    {
                        var lockInfo = new DatasetImageAdapterUpdateInfo()
                        {
                            ImageFileName = image.FileName,
                            Editor = Environment.UserName,
                            MachineName = Environment.MachineName,
                            ProcessId = Process.GetCurrentProcess().Id,
                        };

                        lockInfos.Items.Add(lockInfo);
                    }

                    // The new JSON can be shorter than the old, so the file is truncated first;
                    // SetLength(0) also moves the position back to the start, where the writer
                    // begins.
                    fs.SetLength(0);

                    using (var sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        sw.Write(JsonSerializer.ToJsonString(lockInfos));
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(MaxRetryWaitTime);
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 自身の在板情報だけ削除
        /// </summary>
        private void CleanupAlone()
        {
            // Without a lock-file path there is nothing to clean; a missing file also ends the
            // loop at once.
            if (string.IsNullOrEmpty(_lockFilePath))
            {
                return;
            }

            for (int i = 0; i < MaxRetryCount; i++)
            {
                try
                {
                    if (!File.Exists(_lockFilePath))
                    {
                        return;
                    }

                    using var fs = new FileStream(_lockFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    DatasetImageAdapterUpdateInfoList lockInfos = null;

                    using (var sr = new StreamReader(fs, Encoding.UTF8, true, -1, true))
                    {
                        lockInfos = JsonSerializer.FromJsonString<DatasetImageAdapterUpdateInfoList>(sr.ReadToEnd());
                    }

                    // Same removal as in the locking method, written back even when nothing
                    // matched.
                    lockInfos.Items.RemoveAll((item) =>
                        item.Editor == Environment.UserName &&
                        item.MachineName == Environment.MachineName &&
                        item.ProcessId == Process.GetCurrentProcess().Id);

                    fs.SetLength(0);

                    using var sw = new StreamWriter(fs, Encoding.UTF8);
                    sw.Write(JsonSerializer.ToJsonString(lockInfos));
                }
                catch (Exception)
                {
                    Thread.Sleep(MaxRetryWaitTime);
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// テンポラリフォルダのロック情報ファイルを読み込んで、全ロック状態を再現
        /// </summary>
        /// <param name="isAsyncInvoke">非同期でInvokeするかの設定</param>
        private void UpdateLockInfo(bool isAsyncInvoke)
        {
            // Rebuilds the lock view of every image from the file: first clear all images, then
            // mark the images held by other processes. Reads use FileShare.Read, so they fail and
            // retry while a writer holds the file exclusively.
            for (int i = 0; i < MaxRetryCount; i++)
            {
                try
                {
                    using var fs = new FileStream(_lockFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                    // Events stay off during the read; the finally block turns them back on after
                    // every attempt, failed ones included.
                    if (_lockInfoUpdateWatcher != null)
                    {
                        _lockInfoUpdateWatcher.EnableRaisingEvents = false;
                    }

                    using var sr = new StreamReader(fs, Encoding.UTF8);
                    var lockInfos = JsonSerializer.FromJsonString<DatasetImageAdapterUpdateInfoList>(sr.ReadToEnd());

                    // A null list or a null items collection ends the loop and leaves image state
                    // untouched.
                    if (lockInfos == null)
                    {
                        break;
                    }

                    if (lockInfos.Items == null)
                    {
                        break;
                    }

                    // The clear is queued before any mark, and the dispatcher runs work of the
                    // same priority in order, so the reset never overwrites a mark from the same
                    // pass.
                    Action notifyUnlock = () =>
                    {
                        if (_images == null)
                        {
                            return;
                        }

                        foreach (var image in _images)
                        {
                            image.IsLocked = false;
                            image.Editor = "";
                            image.EditorMachineName = "";
                            image.EditorProcessId = 0;
                        }
                    };

                    if (isAsyncInvoke)
                    {
                        _dispatcher.BeginInvoke(() => notifyUnlock());
                    }
                    else
                    {
                        notifyUnlock();
                    }

                    // Entries from this process are skipped, so its own locks never show as locked
                    // in its own view, and entries for files not in the list are ignored. For
                    // example, another user's entry for an image in the list sets IsLocked to true
                    // with that user's name, machine and process id.
                    foreach (var lockInfo in lockInfos.Items)
                    {
                        if (
                            lockInfo.Editor == Environment.UserName &&
                            lockInfo.MachineName == Environment.MachineName &&
                            lockInfo.ProcessId == Process.GetCurrentProcess().Id)
                        {
                            continue;
                        }

                        var targetImage = _images.FirstOrDefault((image) => image.FileName == lockInfo.ImageFileName);

                        if (targetImage == null)
                        {
                            continue;
                        }

                        // targetImage and lockInfo are new variables in each iteration, so each
                        // queued action updates its own image.
                        Action notifyLock = () =>
                        {
                            targetImage.IsLocked = true;
                            targetImage.Editor = lockInfo.Editor;
                            targetImage.EditorMachineName = lockInfo.MachineName;
                            targetImage.EditorProcessId = lockInfo.ProcessId;
                        };

                        if (isAsyncInvoke)
                        {
                            _dispatcher.BeginInvoke(() => notifyLock());
                        }
                        else
                        {
                            notifyLock();
                        }
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(MaxRetryWaitTime);
                    continue;
                }
                finally
                {
                    if (_lockInfoUpdateWatcher != null)
                    {
                        _lockInfoUpdateWatcher.EnableRaisingEvents = true;
                    }
                }

                break;
            }
        }

        /// <summary>
        /// ロック情報が更新されたときに呼ばれる
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnLockInfoUpdate(object sender, FileSystemEventArgs e)
        {
            // Runs on a watcher thread, so the resync passes true and applies its changes through
            // the dispatcher.
            if (_images == null)
            {
                return;
            }

            UpdateLockInfo(true);
        }

        /// <summary>
        /// 編集終了ファイルを通じて編集後に確定した画像名を通知する
        /// </summary>
        /// <param name="targetImageFileNames">編集終了ファイルに追記する画像一覧</param>
        public void NotifyUpdated(IReadOnlyList<string> targetImageFileNames)
        {
            // Null input throws; an empty list does nothing.
            if (targetImageFileNames == null)
            {
                throw new ArgumentNullException("編集終了の通知対象の画像名リストがnullです。");
            }

            if (!targetImageFileNames.Any())
            {
                return;
            }

            // Every .meiup file other than this instance's own belongs to another instance. Names
            // are appended there, and that instance's watcher then reloads the images.
            var otherEditorFiles = Directory.GetFiles(_directoryPath, "*" + UpdatedFileExtension, SearchOption.TopDirectoryOnly);

            foreach (var otherEditorFile in otherEditorFiles)
            {
                // Paths are compared in lower case; when this instance has no slot, no file is
                // skipped.
                if (otherEditorFile.ToLower(System.Globalization.CultureInfo.CurrentCulture) == _workingFilePath?.ToLower(System.Globalization.CultureInfo.CurrentCulture))
                {
                    continue;
                }

                for (int i = 0; i < MaxRetryCount; i++)
                {
                    // A file deleted in the meantime, such as by its owner's Dispose, is skipped.
                    if (!File.Exists(otherEditorFile))
                    {
                        break;
                    }

                    try
                    {
                        using var fs = new FileStream(otherEditorFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        using var sr = new StreamReader(fs, Encoding.UTF8);
                        var jsonString = sr.ReadToEnd();
                        var updateList = new List<string>();
                        // An empty file, as left after its owner consumed it, reads as an empty
                        // list.
                        if (!string.IsNullOrEmpty(jsonString))
                        {
                            updateList = JsonSerializer.FromJsonString<List<string>>(jsonString);
                        }

                        // Names are merged without duplicates: a file holding [a.png] plus targets
                        // [a.png, b.png] becomes [a.png, b.png].
                        foreach (var updatedImageFileName in targetImageFileNames)
                        {
                            if (!updateList.Contains(updatedImageFileName))
                            {
                                updateList.Add(updatedImageFileName);
                            }
                        }

                        //　ファイルを丸ごとリサイズして、更新後のリストを上書きする
                        fs.SetLength(0);

                        using (var sw = new StreamWriter(fs, Encoding.UTF8))
                        {
                            sw.Write(JsonSerializer.ToJsonString(updateList));
                        }
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(MaxRetryWaitTime);
                        continue;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// 編集終了ファイルが更新されたときに呼ばれる
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnUpdateInfoUpdate(object sender, FileSystemEventArgs e)
        {
            // Consumes this instance's updated-file: read the names, queue their reload on the UI
            // thread, then empty the file so the same names are not handled again.
            if (_images == null)
            {
                return;
            }

            try
            {
                // Events stay off while the file is read and truncated, and the finally block
                // turns them back on.
                if (_workingInfoUpdateWatcher != null)
                {
                    _workingInfoUpdateWatcher.EnableRaisingEvents = false;
                }

                for (int i = 0; i < MaxRetryCount; i++)
                {
                    try
                    {
                        // The exclusive open keeps a concurrent NotifyUpdated out until the file
                        // is emptied; whichever side fails to open retries.
                        using var fs = new FileStream(_workingFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        using var sr = new StreamReader(fs, Encoding.UTF8, true, -1, true);
                        var updateFileJsonString = sr.ReadToEnd();
                        var updateList = new List<string>();
                        if (!string.IsNullOrEmpty(updateFileJsonString))
                        {
                            updateList = JsonSerializer.FromJsonString<List<string>>(updateFileJsonString);
                        }

                        // The queued action works on the list already read, so truncating the file
                        // below does not affect it. Each listed image that is in the list is
                        // reloaded, and its annotation is refreshed when it has annotation data.
                        _dispatcher.BeginInvoke(() =>
                        {
                            if (_images == null)
                            {
                                return;
                            }

                            foreach (var updateImageFileName in updateList)
                            {
                                var targetImage = _images.FirstOrDefault((image) => image.FileName == updateImageFileName);

                                if (targetImage == null)
                                {
                                    continue;
                                }

                                targetImage.Reload(true);

                                if (targetImage.AnnotationData != null)
                                {
                                    targetImage.UpdateAnnotation();
                                }
                            }
                        });

                        // Emptying the file marks the names as consumed; the reader was created
                        // with leaveOpen, so fs is still valid here.
                        fs.SetLength(0);
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(MaxRetryWaitTime);
                        continue;
                    }

                    break;
                }
            }
            finally
            {
                if (_workingInfoUpdateWatcher != null)
                {
                    _workingInfoUpdateWatcher.EnableRaisingEvents = true;
                }
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// IDisposable デフォルト実装
        /// </summary>
        /// <param name="disposing">すべてのマネージ オブジェクトのプロパティに対するアクセスをアンマネージ リソースの解放プロセスに含めるかどうかを判断します。true（マネージとアンマネージの両方のリソースを解放） または false（アンマネージ リソースを解放）</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Closing and deleting the cancel file removes this instance from
                // GetCurrentEditorNum's count.
                _lockCancelFile?.Dispose();

                if (File.Exists(_lockCancelFilePath))
                {
                    try
                    {
                        File.Delete(_lockCancelFilePath);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("在板情報ファイルの削除に失敗しました。", ex);
                    }
                }

                // The watchers are disposed before this process's lock entries are removed, so
                // that rewrite reaches no handler of this instance.
                _lockInfoUpdateWatcher?.Dispose();
                _lockInfoUpdateWatcher = null;
                _workingInfoUpdateWatcher?.Dispose();
                _workingInfoUpdateWatcher = null;
                CleanupAlone();

                // Deletion of the instance's own updated-file is tried up to 10 times; a
                // concurrent NotifyUpdated holding the file open makes a delete fail and retry.
                for (int i = 0; i < MaxRetryCount; i++)
                {
                    if (!File.Exists(_workingFilePath))
                    {
                        continue;
                    }

                    try
                    {
                        File.Delete(_workingFilePath);
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(MaxRetryWaitTime);
                        continue;
                    }

                    break;
                }

                _workingFilePath = null;
            }

            // The instance is marked disposed even when called with false, although nothing is
            // released then.
            _disposed = true;
        }

        /// <summary>
        /// IDisposable デフォルト実装
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
