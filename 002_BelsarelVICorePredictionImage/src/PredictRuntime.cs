/*
 * Loads, initializes, runs and saves an image-inspection runtime built from trees of processing
 * tasks plus optional script tasks. Load unpacks a password-protected zip into a temporary folder,
 * checks the runtime license found there or falls back to LicenseManager, deserializes the JSON
 * runtime and calls Initialize, which initializes and warms each task tree depth-first and then
 * the script tasks; the folder is deleted whether or not this succeeds. Predict wraps the input
 * image in a full-frame buffer, runs each root task tree and hands each task's output buffers to
 * its children. It gathers every tree's outputs into one list, then appends script results.
 * Save(location, exportFilePath) produces the archive Load reads back, and Dispose releases the
 * task trees children first.
 */
using Ionic.Zip;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Licensing;
using Belsarel.VI.Core.Licensing.Legacy;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image
{
    /// <summary>
    /// パターンマッチング実行
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ImageProcessingTask))]
    [KnownType(typeof(PredictTask))]
    [KnownType(typeof(RuleBaseTask))]
    [KnownType(typeof(List<ImageProcessingTask>))]
    public class PredictRuntime : IPredictRuntime, IDisposable
    {
        /// <summary>
        /// Root tasks of the task trees; each may hold Children that receive its processed buffers
        /// during Predict.
        /// </summary>
        [DataMember(Name = "tasks")]
        private List<ImageProcessingTask> _Tasks;
        public const string Extension = ".mtrun";
        private const string FileName = "PredictRuntime.json";
        /// <summary>
        /// Shared by Load and Save(location, exportFilePath), so an archive only opens with the
        /// same constant it was written with.
        /// </summary>
        private static readonly string RuntimeFilePass = "RUNTIME_FILE_PASSWORD";
        private bool disposedValue;
        [IgnoreDataMember]
        public IReadOnlyList<ImageProcessingTask> Tasks { get => _Tasks; set => _Tasks = value?.ToList(); }
        [DataMember(Name = "scriptTask")]
        public ScriptTask ScriptTask { get; set; }
        [DataMember(Name = "fixedScriptTasks")]
        public List<FixedScriptTask> FixedScriptTasks { get; set; }
        [DataMember(Name = "version")]
        public Version Version { get; set; }
        [DataMember(Name = "imageChannelNum")]
        public int? ImageChannelNum { get; set; }
        [DataMember(Name = "isParallelPredictTasks")]
        public bool IsParallelPredictTasks { get; set; }
        /// <summary>
        /// Load rejects any deserialized runtime whose Version compares below this.
        /// </summary>
        [IgnoreDataMember]
        public static Version MinimumVersion { get; } = new Version(1, 0, 0, 0);

        /// <summary>
        /// ロード
        /// </summary>
        /// <param name="filePath"></param>
        public static IPredictRuntime Load(string filePath, string device = "", string runtimeLicenseDirectory = null, string pythonPath = null, Type scriptParameterType = null)
        {
            // ライセンス確認
            LogManager.Logger.Information("Runtimeロード開始 Path=" + filePath);


            // Declared outside the try so the finally block can delete the folder and the catch
            // block can dispose a half-initialized runtime.
            string tempDirectoryPath = null;
            PredictRuntime predictRuntime = null;

            try
            {
                // A random name under the system temp path gives each Load its own extraction
                // folder.
                tempDirectoryPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempDirectoryPath);

                using (var zipFile = new ZipFile(filePath))
                {
                    // UTF-8 is used for entry names only when needed, matching how Save writes
                    // them.
                    zipFile.AlternateEncodingUsage = ZipOption.AsNecessary;
                    zipFile.AlternateEncoding = Encoding.UTF8;
                    zipFile.Password = RuntimeFilePass;
                    zipFile.ExtractAll(tempDirectoryPath);
                }

                var licenceFlag = true;
                // The expiration date is read from the license file inside the extracted archive;
                // a missing date or one earlier than now both send the check to LicenseManager.
                var expirationDate = LicenseInfo.GetLicenseExpirationDate(LicenseInfo.GetRuntimeLicenseFilePath(tempDirectoryPath), false);
                if (!expirationDate.HasValue)
                {
                    licenceFlag = false;
                    LogManager.Logger.Information("runtimeLicense.licに期限切れが記載されていないのでライセンスキー認証判定");
                }
                else if (expirationDate < DateTime.Now)
                {
                    licenceFlag = false;
                    LogManager.Logger.Information("runtimeLicense.licの期限が切れているのでライセンスキー認証判定");
                }

                // LicenseManager is consulted only when the embedded license did not pass; Warning
                // and Error both abort the load by throwing, and Valid or any other status
                // continues to deserialization.
                if (!licenceFlag)
                {
                    LicenseManager.LoadFile(runtimeLicenseDirectory);
                    var licenseStatus = LicenseManager.Validate();
                    if (licenseStatus == FileStatuses.Valid)
                    {
                        LogManager.Logger.Information("ライセンスキー内に認証可能なものが存在");
                    }
                    else if (licenseStatus == FileStatuses.Warning)
                    {
                        LogManager.Logger.Information("ライセンスキーは認証可能ですが有効期限が切れます");
                        throw new Exception("ライセンスキーは認証可能ですが有効期限が切れます");
                    }
                    else if (licenseStatus == FileStatuses.Error)
                    {
                        LogManager.Logger.Information("ライセンスキーが認証できないので起動できません");
                        throw new Exception("ライセンスキーが認証できないので起動できません");
                    }
                }

                // The JSON sits at the root of the extracted folder because Save adds the folder's
                // contents with an empty archive path.
                var savedPath = Path.Combine(tempDirectoryPath, FileName);
                predictRuntime = JsonSerializer.Deserialize<PredictRuntime>(savedPath);

                if (predictRuntime.Version < MinimumVersion)
                {
                    throw new NotSupportedException($"runtimeのバージョンが{predictRuntime.Version?.ToString()}です。VisionOne version{MinimumVersion?.ToString()}以上で作成してください");
                }

                // The extracted folder is passed as the location so tasks can read their model
                // files before the finally block deletes it.
                predictRuntime.Initialize(savedPath, device, pythonPath, scriptParameterType);

                return predictRuntime;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("Runtimeロードでエラー発生", e);
                predictRuntime?.Dispose();
                // The exception is rethrown after logging and disposing, so callers still see the
                // original failure.
                throw;
            }
            finally
            {
                // Deletion failures are only logged so they cannot hide the result or exception of
                // the load itself.
                if (Directory.Exists(tempDirectoryPath))
                {
                    try { ForceDeleteTempFolder(tempDirectoryPath); }
                    catch (Exception e)
                    {
                        LogManager.Logger.Error("一時フォルダ削除でエラー発生", e);
                    }
                }
            }
        }

        /// <summary>
        /// 初期化。
        /// TensorFlowよりモデルをロードして何回か回して暖気しておく。
        /// </summary>
        /// <param name="location"></param>
        public void Initialize(string location, string device = "", string pythonPath = null, Type scriptParameterType = null)
        {
            // Depth-first: a parent is initialized and warmed before its children, for example
            // root, then child A, then A's children, then child B.
            void TaskInitialize(IImageProcessingTask task)
            {
                LogManager.Logger.Information("タスク初期化開始。Name=" + task.Name);
                task.Initialize(location, device, pythonPath);
                LogManager.Logger.Information("タスク初期化ロード終了。");

                // Warmup needs a channel count, so tasks are only initialized, not warmed, when
                // ImageChannelNum is null.
                if (ImageChannelNum != null)
                {
                    LogManager.Logger.Information("タスク暖気推論処理開始。Name=" + task.Name);
                    task.Warmup(ImageChannelNum.Value);
                    LogManager.Logger.Information("タスク暖気推論処理終了。Name=" + task.Name);
                }

                if (task.Children != null)
                {
                    foreach (var child in task.Children)
                    {
                        TaskInitialize(child);
                    }
                }
            }

            foreach (var task in Tasks)
            {
                TaskInitialize(task);
            }

            // Create and Warmup run only when IsCreatable reports true; otherwise the script task
            // stays initialized but not created.
            if (ScriptTask != null)
            {
                ScriptTask.Initialize(location, scriptParameterType);
                if (ScriptTask.IsCreatable())
                {
                    ScriptTask.Create();
                    ScriptTask.Warmup();
                }
            }

            if (FixedScriptTasks != null)
            {
                foreach (var fixedScriptTask in FixedScriptTasks)
                {
                    fixedScriptTask.Initialize(location, scriptParameterType);
                    if (fixedScriptTask.IsCreatable())
                    {
                        fixedScriptTask.Create();
                        fixedScriptTask.Warmup();
                    }
                }
            }
        }

        /// <summary>
        /// シリアライズして保存
        /// </summary>
        /// <param name="filePath"></param>
        public void Save(string filePath)
        {
            // Writes the whole object with BinarySerializer rather than the JSON-in-zip format
            // that Load reads.
            BinarySerializer.Serialize(this, filePath);
        }

        /// <summary>
        /// ファイルを保存
        /// </summary>
        /// <param name="location"></param>
        /// <param name="exportFilePath"></param>
        public void Save(string location, string exportFilePath)
        {
            using (var zipFile = new ZipFile())
            {
                zipFile.AlternateEncodingUsage = ZipOption.AsNecessary;
                zipFile.AlternateEncoding = Encoding.UTF8;
                zipFile.Password = RuntimeFilePass;
                zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                zipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;

                // The JSON is written into the folder first so the following AddSelectedFiles
                // picks it up together with every other file there.
                var savedPath = Path.Combine(location, FileName);
                JsonSerializer.Serialize(this, savedPath);

                // 学習データ含め全部入れる
                zipFile.AddSelectedFiles("*", location, "", true);
                zipFile.Save(exportFilePath);
            }
        }

        /// <summary>
        /// 検査、パターンマッチング実施
        /// </summary>
        /// <param name="image"></param>
        public IPredictOutput Predict(IImage image, Dictionary<string, List<ProcessingImageBuffer>> preprocessingImageDictionary = null)
        {
            // タスク実行
            void TaskRun(IImageProcessingTask task, IReadOnlyList<ProcessingImageBuffer> imageBuffers, List<ITaskOutput> taskOutputs)
            {
                LogManager.Logger.Information("タスク処理開始。Name=" + task.Name);

                // Declared before the try so the finally block can dispose whatever buffers
                // Process returned, even if a child fails.
                IList<ProcessingImageBuffer> processedImageBuffers = null;
                try
                {
                    if (preprocessingImageDictionary == null)
                    {
                        processedImageBuffers = task.Process(image, imageBuffers, taskOutputs);
                    }
                    else
                    {
                        // Each task gets its own list, stored under its Name; Dictionary.Add
                        // throws if two tasks share a name.
                        var preprocessingImages = new List<ProcessingImageBuffer>();
                        processedImageBuffers = task.Process(image, imageBuffers, taskOutputs, preprocessingImages);
                        // Locked because sibling or root tasks may run on other threads and add to
                        // the same dictionary.
                        lock (preprocessingImageDictionary)
                        {
                            preprocessingImageDictionary.Add(task.Name, preprocessingImages);
                        }
                    }

                    LogManager.Logger.Information("タスク処理終了。Name=" + task.Name);

                    // Children run only on buffers their parent produced; a null result skips the
                    // whole subtree.
                    if (task.Children != null && processedImageBuffers != null)
                    {
                        LogManager.Logger.Information("下位タスク処理開始。Name=" + task.Name);

                        // タスクを作ろう
                        List<Task> childTasks = new List<Task>();

                        var childTaskOutputsLock = new object();
                        foreach (var child in task.Children)
                        {
                            // Tasks are started through Task.Run even in serial mode, where each
                            // is waited on right after it starts.
                            var childTask = Task.Run(() =>
                            {
                                List<ITaskOutput> childTaskOutputs = new List<ITaskOutput>();
                                // ProcessingImageBuffer.Clone()で作成していたが混乱するのでやめた
                                // process()内部で管理すること
                                TaskRun(child, processedImageBuffers.ToList(), childTaskOutputs);

                                // ParentTaskNameをセットする
                                lock (childTaskOutputsLock)
                                {
                                    // Only outputs still without a parent name are stamped, so a
                                    // grandchild's output keeps the child's name set one level
                                    // down instead of being overwritten with the root's.
                                    childTaskOutputs.Where(data => string.IsNullOrEmpty(data.ParentTaskName)).ToList().ForEach(data => data.ParentTaskName = task.Name);
                                    taskOutputs.AddRange(childTaskOutputs);
                                }
                            });

                            // タスクを並列化するかの判定
                            if (!this.IsParallelPredictTasks)
                            {
                                // 通常は_predictRuntimeのツリーを直列化する
                                childTask.Wait();
                            }
                            // In serial mode the task is already complete here, so the following
                            // WaitAll returns at once.
                            childTasks.Add(childTask);
                        }
                        // Waiting here keeps the finally block from disposing the parent's buffers
                        // while a child still reads them.
                        Task.WaitAll(childTasks.ToArray());// ネストされたタスクが終わるまで待機
                        LogManager.Logger.Information("下位タスク処理終了。Name=" + task.Name);

                    }
                }
                finally
                {
                    // Each task disposes the buffers it produced once its subtree is done; the
                    // input buffers belong to the caller of TaskRun.
                    if (processedImageBuffers != null)
                    {
                        foreach (var processedImageBuffer in processedImageBuffers)
                        {
                            processedImageBuffer.Dispose();
                        }
                    }
                }
            }

            // Checked before any work because the full-frame bounding box below reads the image's
            // width and height.
            if (image == null) { throw new ArgumentNullException("image"); }
            var predictStartTime = DateTime.Now;

            List<ProcessingImageBuffer> orgImageBuffers = null;
            var processedTaskOutputs = new List<ITaskOutput>();
            try
            {
                // The root input is the whole image: one buffer with a zero-angle bounding box
                // from (0,0) to (Width, Height), for example 0,0,640,480 for a 640 by 480 image.
                orgImageBuffers = new List<ProcessingImageBuffer>
                {
                    new ProcessingImageBuffer(image, true)
                    {
                        BoundingBox = new BoundingBox
                        {
                            Angle = 0,
                            Rect = new System.Drawing.Rectangle(0, 0, image.Width, image.Height)
                        }
                    }
                };

                // ROIのツリー先頭ごとに並列化する。同一ROIのタスクは依存関係があるので並列化しない
                // 基本、Tasksに並列化するタスクを追加する（ツリーにするまでもないかもしれない）
                List<Task> tasks = new List<Task>();

                var rootTaskOutputsLock = new object();
                // Each root tree is one unit of parallel work; tasks within a tree depend on their
                // parent's buffers.
                foreach (var rootTask in Tasks)
                {
                    // タスクの起動タイミングを工夫する
                    if (this.IsParallelPredictTasks)
                    {
                        LogManager.Logger.Information("タスクを並列実行チェック。ならタスクで開始");
                    }

                    // タスクを作成
                    var task = Task.Run(() =>
                    {
                        List<ITaskOutput> rootTaskOutputs = new List<ITaskOutput>();
                        // Each root collects into its own list and merges under the lock, so with
                        // parallel execution the order of outputs follows completion order rather
                        // than the order of Tasks.
                        TaskRun(rootTask, orgImageBuffers, rootTaskOutputs); // 明示的に処理するので第3引数を渡してOK
                        lock (rootTaskOutputsLock)
                        {
                            processedTaskOutputs.AddRange(rootTaskOutputs);
                        }
                    });

                    // タスクを並列化するかの判定
                    if (!this.IsParallelPredictTasks)
                    {
                        // 通常は_predictRuntimeのツリーごとにを直列化する
                        task.Wait();
                    }
                    // Tasks already waited on are still added; WaitAll still waits on any that run
                    // in parallel and rethrows their exceptions wrapped in an AggregateException.
                    tasks.Add(task);
                }
                // ネストされたタスクが終わるまで待機
                Task.WaitAll(tasks.ToArray());


                // The script task runs only after all trees finish, so it sees every task output;
                // a null score is not added.
                if (this.ScriptTask  != null && this.ScriptTask.IsExecutable())
                {
                    var score = ScriptTask.Process(processedTaskOutputs);
                    if (score != null)
                    {
                        processedTaskOutputs.Add(score);
                    }
                }

                // ScriptTask以降は境界ボックスもなにもない処理しかしない
                if (this.FixedScriptTasks != null)
                {
                    // The query is lazy: Process is called for one fixed task, its result is
                    // added, then the next one runs, so each later fixed task receives the list
                    // already holding earlier results, including the script score.
                    foreach (var fixedTaskOutput in FixedScriptTasks.Where(fixedScriptTask => fixedScriptTask?.IsExecutable() == true).Select(fixedScriptTask => fixedScriptTask.Process(processedTaskOutputs)).Where(fixedScriptTaskOutput => fixedScriptTaskOutput != null))
                    {
                        processedTaskOutputs.Add(fixedTaskOutput);
                    }
                }
                // 結果を返して終了
                return new PredictOutput
                {
                    InputHeight = image.Height,
                    InputWidth = image.Width,
                    TaskOutputs = processedTaskOutputs,
                    StartTime = predictStartTime,
                    EndTime = DateTime.Now
                    
                };
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("Predictでエラー発生", e);
                // On failure the preprocessing images already collected are disposed, since no
                // result will be returned for the caller to use them.
                if (preprocessingImageDictionary != null)
                {
                    foreach (var preprocessingImage in preprocessingImageDictionary.Values.SelectMany(preprocessingImages => preprocessingImages))
                    {
                        preprocessingImage?.Dispose();
                    }

                    preprocessingImageDictionary = null;
                }
                throw;
            }
        }

        /// <summary>
        /// ディレクトリ削除
        /// </summary>
        /// <param name="path"></param>
        private static void ForceDeleteTempFolder(string path)
        {
            // A missing folder is a no-op, so calling this twice or on an already deleted path
            // does not throw.
            if (!Directory.Exists(path))
                return;
            var di = new DirectoryInfo(path);
            FileInfo[] files = di.GetFiles();

            foreach (var fi in files)
            {
                // Clearing the read-only flag first lets FileInfo.Delete remove files that were
                // extracted as read-only.
                fi.IsReadOnly = false;
                fi.Delete();
            }

            var cDirs = di.GetDirectories();
            foreach (var d in cDirs)
            {
                // Subfolders are emptied recursively first because DirectoryInfo.Delete without
                // recursion only removes an empty directory.
                ForceDeleteTempFolder(d.FullName);
            }

            di.Delete();
        }

        ~PredictRuntime()
        {
            // With disposing false no tasks are touched; only the disposed flag is set.
            Dispose(false);
        }

        #region IImageProcessingTask

        protected virtual void Dispose(bool disposing)
        {
            // Post-order: each task's children are disposed before the task itself, all the way
            // down.
            void RecursiveDispose(IEnumerable<IImageProcessingTask> tasks)
            {
                if (tasks == null)
                {
                    return;
                }
                foreach (var task in tasks)
                {
                    RecursiveDispose(task.Children);
                    task.Dispose();
                }
            }

            // The flag makes repeated Dispose calls no-ops.
            if (!disposedValue)
            {
                if (disposing)
                {
                    //マネージのオブジェクト
                    if (Tasks != null)
                    {
                        foreach (var task in Tasks)
                        {
                            RecursiveDispose(task.Children);
                            task.Dispose();
                        }
                        // Goes through the Tasks setter, which turns null into a null list, so a
                        // later Dispose finds nothing to release.
                        Tasks = null;
                    }
                }

                // アンマネージリソースの開放

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the task trees have already been released.
            GC.SuppressFinalize(this);
        }

    

        #endregion

    }
}
