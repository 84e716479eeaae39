/*
 * Keeps the training histories of each machine-learning task and runs, stops and restores training
 * against them. The constructor loads histories from per-task folders under the training
 * directory. The private list histories holds them, with new runs put first.
 * UpdateTrainingHistories rebuilds the per-task Histories view from that list after it is loaded,
 * extended, renamed or pruned of a single history, and the lookups read that view. A training run
 * calls PrepareTraining first: it exports the dataset, stores a new history and sets the batch
 * size. StartTrainingAsync then registers the running task in currentTasks, where
 * StopTrainingAsync finds it by name. AssignRuntimeModel and RestoreHistory decide which history's
 * model is used at runtime.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.ViewModels;
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    ///     トレーニング管理。
    /// </summary>
    public class TrainingManager
    {
        #region フィールド

        /// <summary>
        ///     トレーニングファイルパス。
        /// </summary>
        private string trainingDirectoryPath;

        /// <summary>
        ///     EPOCH最大値。
        /// </summary>
        private const int MaxEpochCount = 10000;

        /// <summary>
        ///     バッチサイズ最小値。
        /// </summary>
        public const int MinTrainableBatchSize = 2;

        /// <summary>
        ///     物体検出の基準画像サイズ。
        /// </summary>
        private const int ObjectDetectionBaseSize = 728;

        /// <summary>
        ///     物体検出のメモリ計算用除数。
        /// </summary>
        private const int ObjectDetectionMemoryDivisor = 12;

        /// <summary>
        ///     パターン検出の基準画像サイズ。
        /// </summary>
        private const int PatternBaseSize = 256;

        /// <summary>
        ///     パターン検出のメモリ計算用除数。
        /// </summary>
        private const int PatternMemoryDivisor = 12;

        #endregion フィールド

        #region プロパティ

        /// <summary>
        ///     現在実行中タスク内容。
        /// </summary>
        public IReadOnlyList<TrainingTask> CurrentTasks => currentTasks;

        /// <summary>
        ///     過去履歴内容。
        /// </summary>
        public IReadOnlyDictionary<string, IReadOnlyList<TrainingHistory>> Histories { get; private set; }

        #endregion プロパティ

        /// <summary>
        ///     履歴リスト。
        /// </summary>
        private List<TrainingHistory> histories = new List<TrainingHistory>();

        /// <summary>
        ///     現在実行しているトレーニングタスク一覧。
        /// </summary>
        private List<TrainingTask> currentTasks = new List<TrainingTask>();

        #region コンストラクタ

        /// <summary>
        ///     モデルトレーニング処理クラスの新しいインスタンスを生成する。
        /// </summary>
        /// <param name="trainingDirectoryPath">トレーニングディレクトリパス</param>
        /// <param name="tasks">タスク一覧</param>
        public TrainingManager(string trainingDirectoryPath, IReadOnlyList<TaskData> tasks)
        {
            // Root folder of all histories: each machine-learning task has a subfolder named by
            // FileUtils.ToValidFileName of its name, and the subdirectories of that folder hold
            // the history files read by LoadTasks.
            this.trainingDirectoryPath = trainingDirectoryPath ?? throw new ArgumentNullException(nameof(trainingDirectoryPath));

            // LoadTasks throws on a null list, creates missing task folders as a side effect, and
            // fills histories and Histories; until it has handled at least one machine-learning
            // task, Histories stays unset.
            LoadTasks(tasks);
        }

        #endregion コンストラクタ

        #region 公開メソッド

        /// <summary>
        ///     学習の前処理を実施する。
        /// </summary>
        /// <param name="images">画像一覧</param>
        /// <param name="dataSetProvider">教師データ抽出クラス</param>
        /// <returns>作成したトレーニング履歴</returns>
        public TrainingHistory PrepareTraining(IReadOnlyList<DatasetImageAdapter> images, TrainingDataSetProvider dataSetProvider)
        {
            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            if (dataSetProvider == null)
            {
                throw new ArgumentNullException(nameof(dataSetProvider));
            }

            try
            {
                LogManager.Logger.Information("学習の前処理を実行しています。", null);

                var history = TrainingHistory.Create(dataSetProvider.TrainingDirectoryPath, dataSetProvider.TaskData.Name);
                history.TrainingImageCount = images.Count;
                // Index 0 makes the new history the first entry of its task, and the view is
                // rebuilt before the export, so GetLastHistory already returns it while the export
                // runs.
                histories.Insert(0, history);
                UpdateTrainingHistories();

                LogManager.Logger.Information("教師データを抽出しています。", null);
                // Export returns the TrainingInformation that GetTrainingBatchSize reads, so it
                // must finish before DefineTrainingHistory; the history is saved right after so
                // the file holds that information.
                history.TrainingInformation = dataSetProvider.Export(images);
                history.Save();
                LogManager.Logger.Information("教師データを抽出終了しました。", null);

                DefineTrainingHistory(dataSetProvider.TaskData, history);

                return history;
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown unchanged; a history already inserted at the
                // front of the list stays there.
                LogManager.Logger.Error("学習の前処理に失敗しました。", ex);
                throw;
            }
        }

        /// <summary>
        ///     可能ならばデータ数に応じてバッチサイズを増やす。
        /// </summary>
        /// <param name="taskData">タスクデータ</param>
        /// <param name="history">トレーニング履歴</param>
        private static void DefineTrainingHistory(TaskData taskData, TrainingHistory history)
        {
            // Overwrites the batch size in the task's TrainingParameters, so the value chosen from
            // this history's exported data is what the next training run uses.
            int batchSize = GetTrainingBatchSize(taskData, history);
            taskData.TrainingParameters.BatchSize = batchSize;
        }

        /// <summary>
        ///     トレーニングタスクを開始する。
        /// </summary>
        /// <param name="dataSetProvider">教師データ抽出クラス</param>
        /// <param name="history">トレーニング履歴</param>
        /// <param name="pythonPath">Pythonパス</param>
        /// <returns></returns>
        public async Task StartTrainingAsync(TrainingDataSetProvider dataSetProvider, TrainingHistory history, string pythonPath)
        {
            if (history == null)
            {
                throw new ArgumentNullException(nameof(history));
            }

            TrainingTask currentTask = null;

            try
            {
                // currentTask is set only after the constructor returns, so if the constructor
                // throws, the finally block skips all cleanup; once set, the task is listed in
                // currentTasks, where StopTrainingAsync looks it up by name.
                var task = new TrainingTask(dataSetProvider, history, pythonPath);
                currentTask = task;
                currentTasks.Add(currentTask);

                // The history currently marked UseRuntime for this task, or null, is looked up
                // before the flags change and handed to StartAsync.
                var runtimeHistory = FindHistoryForRuntime(task.TaskData.Name);

                // StartTime is also the value AssignRuntimeModel compares to tell runs of one task
                // apart, and LoadTasks sorts by it.
                history.TrainingInformation.StartTime = DateTime.Now;
                history.IsTraining = true;
                task.TaskData.IsTraining = true;

                await task.StartAsync(runtimeHistory).ConfigureAwait(false);
                // EndTime is set only when StartAsync completes without throwing; otherwise the
                // finally block still runs but EndTime keeps its previous value.
                history.TrainingInformation.EndTime = DateTime.Now;

                switch (task.TaskData.TaskType)
                {
                    // These three types export the model and are marked finished whenever
                    // StartAsync returns; types with no case here get neither an export nor a
                    // change to IsTrainFinished.
                    case TaskType.Detection:
                    case TaskType.Classification:
                    case TaskType.Segmentation:
                        await task.ExportModelFileAsync(true, true).ConfigureAwait(false);
                        history.IsTrainFinished = true;
                        break;

                    case TaskType.AnomalyDetection:
                        var progress = history.GetTrainingProgress();

                        // An anomaly-detection model is exported and marked finished only when the
                        // last progress status reports completion. A stopped run leaves
                        // IsTrainFinished unchanged.
                        if (progress?.LastTrainingProgressStatus?.IsCompleted == true)
                        {
                            await task.ExportModelFileAsync(true, true).ConfigureAwait(false);
                            history.IsTrainFinished = true;
                        }
                        break;

                    default:
                        break;
                }
            }
            finally
            {
                // Runs on success, exception or cancellation: the dataset data is deleted, both
                // IsTraining flags are cleared, the history is saved with its final flags and
                // times, and the task leaves currentTasks so StopTrainingAsync no longer finds it.
                if (currentTask != null)
                {
                    currentTask.DeleteDatasetData();

                    history.IsTraining = false;
                    history.Save();

                    currentTask.TaskData.IsTraining = false;

                    if (currentTasks.Contains(currentTask))
                    {
                        currentTasks.Remove(currentTask);
                    }
                }
            }
        }

        /// <summary>
        ///     トレーニングを停止する。
        /// </summary>
        /// <returns></returns>
        public async Task StopTrainingAsync(string taskName)
        {
            // Matches by exact task name; only the first matching running task is stopped, and
            // when none matches nothing happens. Only StopAsync is awaited here; the cleanup
            // belongs to the finally block of StartTrainingAsync.
            var targets = currentTasks.Where(task => task.TaskData.Name == taskName);

            if (targets.FirstOrDefault() is TrainingTask targetTask)
            {
                await targetTask.StopAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     実行時タスクの履歴の抽出する。
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public TrainingHistory FindHistoryForRuntime(string taskName)
        {
            // An empty name is rejected with ArgumentNullException, just like null.
            if (string.IsNullOrEmpty(taskName))
            {
                throw new ArgumentNullException(nameof(taskName));
            }

            if (!Histories.ContainsKey(taskName))
            {
                return null;
            }

            // Each task's list follows the order of histories, where new runs come first, so the
            // first entry with UseRuntime set is returned; a task with none returns null.
            foreach (var history in Histories[taskName])
            {
                if (history.UseRuntime)
                {
                    return history;
                }
            }

            return null;
        }

        /// <summary>
        ///     実行時タスクのトレーニング履歴の取得をする。
        /// </summary>
        /// <param name="taskDataSet"></param>
        /// <returns></returns>
        public Dictionary<TaskData, TrainingHistory> FindTrainingHistoriesForRuntime(TaskDataSet taskDataSet)
        {
            if (taskDataSet is null)
            {
                throw new ArgumentNullException(nameof(taskDataSet));
            }

            var result = new Dictionary<TaskData, TrainingHistory>();
            // continueTrain becomes true if the set contains a TextDetection or
            // LuminanceClassification task; it only decides whether an empty result comes back as
            // null.
            var continueTrain = false;

            foreach (var taskData in taskDataSet.Tasks)
            {
                // モデルが必要ないタスクは登録しない
                switch (taskData.TaskType)
                {
                    // OCRsは学習フェーズがないが学習前と後のコードが似ているため、削除しないようにする。
                    case TaskType.TextDetection:
                    case TaskType.LuminanceClassification:
                        continueTrain = true;
                        break;
                }

                // Tasks outside the MachineLearning category need no trained model and add no
                // entry.
                if (taskData.TaskType.GetCategory() != TaskCategory.MachineLearning)
                {
                    continue;
                }

                var history = FindHistoryForRuntime(taskData.Name);

                // A single machine-learning task without a runtime history makes the whole result
                // null, even if other tasks already matched.
                if (history == null)
                {
                    return null;
                }

                result.Add(taskData, history);
            }

            // A result with no entries is null unless continueTrain was set, in which case an
            // empty dictionary comes back instead.
            if (result.Keys.Count() == 0 && continueTrain==false)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        ///     対象のタスクの最新の履歴を返す
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public TrainingHistory GetLastHistory(string taskName)
        {
            if (string.IsNullOrEmpty(taskName))
            {
                throw new ArgumentNullException(nameof(taskName));
            }
            if (!Histories.ContainsKey(taskName))
            {
                return null;
            }

            // Index 0 is the first entry in histories order, which PrepareTraining and LoadTasks
            // keep newest first.
            if (Histories[taskName].Count > 0)
            {
                return Histories[taskName][0];
            }
            return null;
        }

        /// <summary>
        ///     トレーニング履歴で指定したもの以外の物は廃止、指定したものは積極採用をする。
        /// </summary>
        /// <param name="targetHistory"></param>
        public void AssignRuntimeModel(TrainingHistory targetHistory)
        {
            if (targetHistory == null)
            {
                throw new ArgumentNullException(nameof(targetHistory));
            }

            // 教師データを抽出していない場合
            if (targetHistory.TrainingInformation == null)
            {
                throw new ApplicationException("トレーニング詳細情報なし。");
            }

            // Only a finished run can become the runtime model.
            if (!targetHistory.IsTrainFinished)
            {
                throw new ApplicationException("対象トレーニングがまだ終了してないものを採用にチェックができませんでした。");
            }

            // Walks the full list, not Histories, and touches only histories of the target's task
            // that have TrainingInformation. Example: with runs started at t1, t2, t3 and target
            // t2, t2 is marked UseRuntime and saved, while t1 and t3 are cleared and saved only if
            // they were marked.
            foreach (var history in histories)
            {
                if (history.TaskName == targetHistory.TaskName)
                {
                    if (history.TrainingInformation != null)
                    {
                        // タスクが旧いのであれば切る
                        if (history.TrainingInformation.StartTime != targetHistory.TrainingInformation.StartTime)
                        {
                            if (history.UseRuntime)
                            {
                                history.UseRuntime = false;
                                history.Save();
                            }
                        }
                        // タスクが最新であれば起動用のトレーニング履歴に指定する
                        else
                        {
                            // Every history of the task whose StartTime equals the target's is
                            // marked and saved, even one already marked, so the flag always
                            // reaches its file.
                            history.UseRuntime = true;
                            history.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     履歴データから元に戻す
        /// </summary>
        /// <param name="targetHistory">戻したい情報</param>
        /// <param name="dataSetProvider">教師データ抽出クラス</param>
        /// <param name="pythonPath">Python環境用フォルダパス</param>
        /// <returns></returns>
        public async Task<bool> RestoreHistory(TrainingHistory targetHistory, TrainingDataSetProvider dataSetProvider, string pythonPath)
        {
            if (targetHistory == null)
            {
                throw new ArgumentNullException(nameof(targetHistory));
            }

            if (targetHistory.TrainingInformation == null)
            {
                throw new ApplicationException("トレーニング詳細情報なし。");
            }

            foreach (var history in histories)
            {
                // The target history itself is the one exported. The method returns false when this
                // manager does not hold it.
                if (history == targetHistory)
                {
                    // トレーニング履歴と対象情報が一致したらモデルファイルを本体に移し戻す
                    var task = new TrainingTask(dataSetProvider, history, pythonPath);
                    task.UpdateTrainer();
                    // ConfigureAwait(true) makes the code after the export resume on the captured
                    // context, unlike the other awaits in this class.
                    await task.ExportModelFileAsync(false, true).ConfigureAwait(true);

                    // 状態を終了しているで置く。
                    history.IsTrainFinished = true;
                    history.IsTraining = false;
                    // 起動時にトレーニング履歴を利用するが切られるわけではないので元の状態に戻す
                    history.Save();

                    // 元に戻したら起動時教師情報はもういらないので捨てる
                    dataSetProvider.DeleteDatasetData();

                    // Returns true right after the first match; the provider's dataset data is
                    // deleted only in this branch.
                    return true;
                }
            }

            // False means targetHistory is not an object held in histories, since the comparison
            // is by reference, and nothing was exported, saved or deleted.
            return false;
        }

        /// <summary>
        ///     対象のタスクの履歴情報を消す
        /// </summary>
        /// <param name="taskName"></param>
        public void RemoveTaskHistory(string taskName)
        {
            // 対象のトレーニングファイルを取得 
            histories.RemoveAll(history => history.TaskName == taskName);

            // 対象のトレーニングファイルパス
            var taskHistoryPath = Path.Combine(trainingDirectoryPath, FileUtils.ToValidFileName(taskName));

            // Deletes the task folder recursively with all its run subdirectories; a missing
            // folder is skipped.
            if (Directory.Exists(taskHistoryPath))
            {
                Directory.Delete(taskHistoryPath, true);
            }
        }

        /// <summary>
        ///     トレーニング履歴上のタスク名を修正する。
        /// </summary>
        /// <param name="prevTaskName"></param>
        /// <param name="taskName"></param>
        public void RenameTaskHistory(string prevTaskName, string taskName)
        {
            // 古いトレーニングファイルパス
            var oldHistoryPath = Path.Combine(trainingDirectoryPath, FileUtils.ToValidFileName(prevTaskName));

            // 新しいトレーニングファイルパス
            var newHistoryPath = Path.Combine(trainingDirectoryPath, FileUtils.ToValidFileName(taskName));

            // The folder is copied to the new name and then the old one is deleted; when no old
            // folder exists, only the in-memory histories are renamed.
            if (Directory.Exists(oldHistoryPath))
            {
                // ディレクトリコピー
                FileUtils.CopyDirectory(oldHistoryPath, newHistoryPath, true);

                // 旧ディレクトリ削除
                Directory.Delete(oldHistoryPath, true);
            }

            foreach (var history in histories)
            {
                // Example: renaming A to B turns a Location under the folder built from A into the
                // same path under the folder built from B, matched case-insensitively; the
                // TaskData inside TrainingInformation is renamed too, and each changed history is
                // saved.
                if (history.TaskName == prevTaskName)
                {
                    history.TaskName = taskName;
                    history.Location = history.Location.Replace(oldHistoryPath, newHistoryPath, StringComparison.OrdinalIgnoreCase);

                    if (history.TrainingInformation != null)
                    {
                        history.TrainingInformation.TaskData.Name = taskName;
                    }

                    history.Save();
                }
            }

            // Rebuilds Histories so the task's entries appear under the new key and no longer
            // under the old one.
            UpdateTrainingHistories();
        }

        /// <summary>
        ///     トレーニング履歴を削除する
        /// </summary>
        /// <param name="history"></param>
        public void RemoveTrainingHistory(TrainingHistory history)
        {
            if (history == null)
            {
                throw new ArgumentNullException(nameof(history));
            }

            // Only a history held by this manager is affected; history.Remove is called before it
            // leaves the list, and an unknown history is ignored.
            var existsHistory = histories.Contains(history);

            if (existsHistory)
            {
                history.Remove();

                histories.Remove(history);

                UpdateTrainingHistories();
            }
        }

        #endregion 公開メソッド

        #region プライベートメソッド

        /// <summary>
        ///     現在保持しているタスクに存在するトレーニング履歴のみを読み込む。
        /// </summary>
        /// <param name="tasks"></param>
        private void LoadTasks(IReadOnlyList<TaskData> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            foreach (var task in tasks)
            {
                // 閾値学習はモデル学習が発生しないので読み取りを実施しない。
                if (task.TaskType.GetCategory() != TaskCategory.MachineLearning)
                {
                    continue;
                }

                // 実行上存在するタスクファイルパスを生成。
                var historyPath = Path.Combine(trainingDirectoryPath, FileUtils.ToValidFileName(task.Name));

                // A machine-learning task without a folder gets an empty one, so the scan below
                // finds no history for it.
                if (!Directory.Exists(historyPath))
                {
                    Directory.CreateDirectory(historyPath);
                }

                // 直下にタスクディレクトリ
                var directories = Directory.GetDirectories(historyPath);

                // Each direct subdirectory of the task folder is searched for files with
                // TrainingHistory.TrainingHistoryFileExtension; the break after the first file
                // loads at most one history per subdirectory.
                foreach (var directory in directories)
                {
                    // 存在するタスクディレクトリ、履歴ファイルを走査
                    var historyFiles = Directory.GetFiles(directory, "*" + TrainingHistory.TrainingHistoryFileExtension);
                    for (int i = 0; i < historyFiles.Length; i++)
                    {
                        // 履歴を設定ファイルから取り出す。
                        var history = TrainingHistory.Load(historyFiles[i]);

                        // 現在実行しているタスクに存在するかの確認用にファイル上から指しているタスク名に戻す。
                        history.TaskName = task.Name;

                        // 指定タスク名によって履歴が異なる可能性があるためタスクデータ及び結果を修正。
                        if (history.TrainingInformation != null)
                        {
                            // The loaded TrainingInformation is pointed at the TaskData object
                            // from the list passed to the constructor, so both share one object.
                            history.TrainingInformation.TaskData = task;
                        }

                        // トレーニング中の電源切断の場合中止フラグを採用、学習直後は検出を押せる形にするを採用で未学習扱いとする。
                        // そうしないとタスク選択時にエラーを出したり学習ボタンの抑止が行われてしまう。
                        history.IsTraining = false;

                        // 履歴リストに追加。
                        histories.Add(history);

                        // タスクごとに1つの履歴リストしか利用しないため最新の履歴が見つかった時点で打ち切る。
                        break;
                    }
                }

                // 抽出した履歴を起動時間の新しいもの順に並び変え。
                histories = histories.OrderByDescending(history => history.TrainingInformation?.StartTime).ToList();

                // The whole list gathered so far is sorted by StartTime descending before the
                // rebuild; histories without TrainingInformation have a null key and go to the
                // end. Example: starts 09:00, none, 11:00 become 11:00, 09:00, none.
                UpdateTrainingHistories();
            }
        }

        /// <summary>
        ///     トレーニング履歴を更新する。
        /// </summary>
        private void UpdateTrainingHistories()
        {
            // コレクションを更新する。
            var dictionary = new Dictionary<string, List<TrainingHistory>>();

            // Grouping keeps the order of histories inside each task's list, which makes index 0
            // the newest entry for GetLastHistory.
            foreach (var history in histories)
            {
                if (!dictionary.ContainsKey(history.TaskName))
                {
                    dictionary.Add(history.TaskName, new List<TrainingHistory>());
                }

                dictionary[history.TaskName].Add(history);
            }

            // Each call replaces Histories with a new dictionary, so a reference taken earlier
            // keeps the old grouping.
            Histories = dictionary.ToDictionary(kv => kv.Key, kv => kv.Value as IReadOnlyList<TrainingHistory>);
        }

        /// <summary>
        ///     学習バッチサイズを取得する。
        /// </summary>
        /// <param name="taskData">タスクデータ</param>
        /// <param name="history">トレーニング履歴</param>
        /// <returns>学習時に指定するバッチサイズ</returns>
        private static int GetTrainingBatchSize(TaskData taskData, TrainingHistory history)
        {
            DeviceType type = taskData.TrainingParameters.TrainingDeviceType;
            // CPU training always gets 2, whatever the data or memory.
            if (type == DeviceType.CPU) 
            {
                return MinTrainableBatchSize;
            }
            else if (type == DeviceType.GPU)
            {
                var detectCropSize = taskData.TrainingParameters.DetectCropSize;
                // area is the crop's pixel count; the memory estimates below grow linearly with
                // it.
                var area = detectCropSize.Width * detectCropSize.Height;
                var freeMemory = GPUDeviceInformation.GetFreeMemory(taskData.TrainingParameters.TrainingDeviceIndex);
                LogManager.Logger.Information("GPU 0 空きメモリ容量 : " + freeMemory.ToString(System.Globalization.CultureInfo.CurrentCulture), null);

                // 利用するGPUデバイスのGPUストレージ容量が存在するかどうかを確認
                if (freeMemory > 0)
                {
                    // 利用可能なGPUストレージ容量が存在するならば計算を行う。
                    switch (taskData.TaskType)
                    {
                        case TaskType.Detection:
                            {
                                // Estimated memory per batch item is 10000 / 12 / 728² × area.
                                // Example: a 728×728 crop gives about 833.3, so 6000 free units
                                // give a batch size of 7; with 100 samples, 100 % 7 = 2, so the
                                // loop tries 7 (remainder 2), 6 (4), then 5 (0) and returns 5.
                                var memory = (double)MaxEpochCount / ObjectDetectionMemoryDivisor / Math.Pow(ObjectDetectionBaseSize, 2) * area;

                                // 計算上の使用バッチサイズを確認
                                // バッチサイズ2未満はトレーニングできない
                                var batchSize = (int)(freeMemory / memory);

                                // When fewer than 2 items fit, 1 is returned at once, without
                                // looking at the data count.
                                if (batchSize < 2)
                                {
                                    return 1;
                                }

                                // The data count is the sum of all values of
                                // TrainingDataInformations.
                                var trainCount = history.TrainingInformation.TrainingDataInformations.Values.Sum();

                                // トレーニングが自動的に最大化されて余りが存在しないので直接指定可能。
                                if (trainCount % batchSize == 0)
                                {
                                    // A count that divides evenly, including 0, keeps the
                                    // memory-based size.
                                    return batchSize;
                                }

                                // データ数がバッチサイズに足りなかった場合
                                if (trainCount < batchSize)
                                {
                                    // With fewer samples than the size, the batch shrinks to the
                                    // sample count; for example, 4 samples with a size of 7 give
                                    // 4.
                                    batchSize = trainCount;
                                    return batchSize;
                                }

                                // ひとまずエラーになる最小はないので最大値を代入。
                                int minError = int.MaxValue;
                                int? bestSize = 0;

                                // 最悪バッチサイズ初期化が落ちる可能性があるので余りなしを見つけられなかったら適当にバッチ指定を行う。
                                for (int testBatch = batchSize; testBatch > 1; testBatch--)
                                {
                                    // Counts down from the memory-based size to 2 and stops at the
                                    // first exact divisor; otherwise it keeps the size with the
                                    // smallest remainder, the larger one on ties because of the
                                    // strict comparison. Example: 13 samples and size 7 give
                                    // remainders 6, 1, 3, 1, 1, 1, so 6 is returned.
                                    int error = trainCount % testBatch;

                                    if (error == 0L)
                                    {
                                        bestSize = testBatch;
                                        break;
                                    }

                                    if (minError > error)
                                    {
                                        minError = error;
                                        bestSize = testBatch;
                                    }
                                }

                                if (bestSize == null)
                                {
                                    LogManager.Logger.Error("最適なバッチサイズが見つかりませんでした。", null);
                                    // 見つからなかったのでもらった時点で2未満はないので、バッチサイズを1にする
                                    bestSize = 1;
                                }

                                batchSize = (int)bestSize;
                                return batchSize;
                            }

                        // パターン検出(ResNet)だけ計算の形式が違う。
                        case TaskType.Classification:
                            {
                                // 計算上の使用バッチサイズを確認
                                // バッチサイズ2未満はトレーニングできない。
                                var batchSize = (int)(freeMemory / ((double)MaxEpochCount / PatternMemoryDivisor / Math.Pow(PatternBaseSize, 2) * area));
                                // Same estimate as detection but with base size 256, 10000 / 12 /
                                // 256² × area, so a 256×256 crop also costs about 833.3 per item;
                                // the steps after this mirror the detection case.
                                if (batchSize < 2)
                                {
                                    return 1;
                                }

                                // Unlike detection, only the value of the last entry of
                                // TrainingDataInformations is used as the count.
                                var trainCount = history.TrainingInformation.TrainingDataInformations.Last().Value;

                                // データがバッチサイズを含めて余りが存在しなかったら教師データの数の最大値で終了。
                                if (trainCount % batchSize == 0)
                                {
                                    return batchSize;
                                }

                                // データ数がバッチサイズに足りなかった場合
                                if (trainCount < batchSize)
                                {
                                    batchSize = trainCount;
                                    return batchSize;
                                }

                                // ひとまずエラーになる最小はないので最大値を代入。
                                int minError = int.MaxValue;
                                int? bestSize = 0;

                                // 最悪バッチサイズ初期化が落ちる可能性があるので余りなしを見つけられなかったら適当にバッチ指定を行う。
                                for (int testBatch = batchSize; testBatch > 1; testBatch--)
                                {
                                    int error = trainCount % testBatch;

                                    if (error == 0L)
                                    {
                                        bestSize = testBatch;
                                        break;
                                    }

                                    if (minError > error)
                                    {
                                        minError = error;
                                        bestSize = testBatch;
                                    }
                                }

                                if (bestSize == null)
                                {
                                    LogManager.Logger.Error("最適なバッチサイズが見つかりませんでした。", null);
                                    // 見つからなかったのでもらった時点で2未満はないので、バッチサイズを1にする
                                    bestSize = 1;
                                }

                                batchSize = (int)bestSize;
                                return batchSize;
                            }

                        case TaskType.AnomalyDetection:
                            {
                                const int maxBatchSize = 5;

                                var batchSize = (int)(freeMemory / ((double)MaxEpochCount / PatternMemoryDivisor / Math.Pow(PatternBaseSize, 2) * area));

                                if (batchSize < 2)
                                {
                                    batchSize = 1;
                                }

                                // 他のアプリケーションの教師データ作成が5枚から行われるので
                                // 指定したバッジサイズが最大値の5以下ならそちらを採用する。
                                batchSize = maxBatchSize;
                                // The returned size is maxBatchSize, lowered to TrainingImageCount
                                // when fewer images were prepared: 3 images give 3, 40 give 5, 0
                                // gives 0.
                                if (history.TrainingImageCount < batchSize)
                                {
                                    batchSize = history.TrainingImageCount;
                                }

                                return batchSize;
                            }
                        // Segmentation and any other type without a case leave the switch and
                        // reach the final minimum.
                        default:
                            break;
                    }
                }
                else
                {
                    // GPUメモリ不足で動かない。
                    if (freeMemory < 0)
                    {
                        // This branch runs only when free memory is not positive. A negative value
                        // returns 2, while exactly zero falls through to the minimum below.
                        return 2;
                    }
                }
            }

            // Any device other than CPU or GPU, task types without a case (object measurement) and
            // zero free memory get the trainable minimum, as the CPU does; 0 cannot train.
            return MinTrainableBatchSize;
        }

        #endregion プライベートメソッド
    }
}
