/*
 * Keeps an ordered list of tasks linked into a tree by each task's parent name, together with
 * script tasks and per-device runtime configurations, all serialized as a data contract.
 * AppendTask, InsertTask, RemoveTask and RenameTask change the list. They keep each
 * RuntimeDeviceConfig's task entries matched by name, and they attach or detach this set's
 * handlers on the task's change events. Those forwarded events and each change raise TasksUpdated,
 * so one handler sees every change. Query methods walk the tree by name: up through
 * GetParentTasks, down through GetChildTasks, or layer by layer from the root. After loading,
 * OnDeserialized reattaches the handlers, because events are not stored.
 */
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// タスクデータ行列セットクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    public class TaskDataSet
    {
        /// <summary>
        /// Backing list for Tasks, changed only by the task methods below so that event
        /// subscriptions and runtime configs stay in step with it.
        /// </summary>
        [DataMember(Name = "tasks")]
        private List<TaskData> _Tasks = new List<TaskData>();

        [DataMember(Name = "scriptTask")]
        private ScriptTask _ScriptTask = new ScriptTask();

        /// <summary>
        /// Not a data member itself; it is written and read through the FixedScriptTasks property,
        /// whose setter replaces the whole list.
        /// </summary>
        private IList<FixedScriptTask> _FixedScriptTasks = new List<FixedScriptTask>();

        /// <summary>
        /// Each device config holds one task entry per task, matched by task name, except for None
        /// and InputImage tasks; the task methods below add, place, rename and drop these entries.
        /// </summary>
        [DataMember(Name = "runtimeDeviceConfigs")]
        public IList<RuntimeDeviceConfig> RuntimeDeviceConfigs { get; private set; } = new List<RuntimeDeviceConfig>();

        [IgnoreDataMember]
        public const string TaskDataSetParameter = "TaskDataSet";

        [IgnoreDataMember]
        public const string ScriptInspectionFileName = "ScriptInspection.cs";

        /// <summary>
        /// Read-only view of the backing list, so callers add or remove tasks through AppendTask,
        /// InsertTask and RemoveTask.
        /// </summary>
        public IReadOnlyList<TaskData> Tasks { get { return this._Tasks; } }

        /// <summary>
        /// データ行列を識別するための名前を取得または設定します。
        /// </summary>
        [DataMember(Name = "name")]
        public string TaskDataSetName { get; set; }

        /// <summary>
        /// スクリプトタスクを取得します。
        /// </summary>
        public ScriptTask ScriptTask
        {
            get
            {
                return this._ScriptTask;
            }
        }

        /// <summary>
        /// 固定化スクリプトタスク集合を取得または設定します。
        /// </summary>
        [DataMember(Name = "fixedScriptTasks")]
        public IList<FixedScriptTask> FixedScriptTasks
        {
            get { return this._FixedScriptTasks; }
            set { this._FixedScriptTasks = value; }
        }

        /// <summary>
        /// 固定化スクリプトディレクトリ名を取得または設定します。
        /// </summary>
        [DataMember(Name = "fixedScriptDirectory")]
        public string FixedScriptDirectory { get; set; }

        /// <summary>
        /// ランタイム設定を取得または設定します。
        /// </summary>
        [DataMember(Name = "useRuntimeDeviceConfigName")]
        public string UseRuntimeDeviceConfigName { get; set; }

        /// <summary>
        /// モデル出力先を設定します。
        /// </summary>
        [DataMember(Name = "exportRuntimeFilePath")]
        public string ExportRuntimeFilePath { get; set; }

        /// <summary>
        /// True as soon as one task reports training; false for an empty task list.
        /// </summary>
        public bool IsTraining
        {
            get
            {
                foreach (var task in this.Tasks)
                {
                    if (task.IsTraining)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// A settable delegate property, not an event: assigning replaces any earlier handler,
        /// while += adds to it. It is raised by the mutating methods and by forwarded task events.
        /// </summary>
        public EventHandler<UpdateTaskEventArgs> TasksUpdated { get; set; }

        /// <summary>
        /// タスク名一覧を取得する
        /// </summary>
        /// <returns></returns>
        public static List<string> GetTaskNames(IReadOnlyList<TaskData> taskDatas)
        {
            if (taskDatas == null)
            {
                throw new ArgumentNullException(nameof(taskDatas));
            }

            // Names come back in list order, duplicates and null names included.
            var taskNames = new List<string>();

            foreach (var taskData in taskDatas)
            {
                taskNames.Add(taskData.Name);
            }

            return taskNames;
        }

        /// <summary>
        /// 有効度の高いタスク辞書を取得する
        /// </summary>
        public Dictionary<int, IList<TaskData>> GetHierarchyTaskDictionary()
        {
            // Keys are layer numbers starting at 0, where the tasks without a parent sit; each
            // value holds that layer's tasks sorted by name.
            var result = new Dictionary<int, IList<TaskData>>();
            var targetTasks = this.Tasks.ToList();
            var before = new List<string>
            {
                null // 親なし
            };

            // Each pass places only tasks whose parent was placed in the previous pass, starting
            // from tasks with a null parent. Every parent chain must end at such a task, or later
            // passes place nothing and the remaining tasks are left out.
            for (int layer = 0; targetTasks.Any(); layer++)
            {
                var layerTasks = new List<TaskData>();
                foreach (var task in targetTasks)
                {
                    if (before.Contains(task.ParentTaskName))
                    {
                        if (!layerTasks.Any())
                        {
                            layerTasks.Add(task);
                            continue;
                        }

                        var beforeIndex = before.IndexOf(task.ParentTaskName);
                        for (int i = 0; i < layerTasks.Count; i++)
                        {
                            var layerTask = layerTasks[i];
                            var layerBeforeIndex = before.IndexOf(layerTask.ParentTaskName);
                            // A task goes before the first placed task whose parent comes no
                            // earlier in before, so the layer is grouped by parent order and a
                            // later task with the same parent goes ahead of earlier ones. Example:
                            // before = [A, B], tasks X (parent B), Y (parent A), Z (parent B) in
                            // that order give [X], then [Y, X], then [Y, Z, X].
                            if (beforeIndex <= layerBeforeIndex)
                            {
                                layerTasks.Insert(i, task);
                                break;
                            }

                            // Reached when the task's parent comes after every placed task's
                            // parent, so it goes at the end.
                            if (i == layerTasks.Count - 1)
                            {
                                layerTasks.Add(task);
                                break;
                            }
                        }
                    }
                }

                // Tasks remain but none has a parent in the last layer; without this break the
                // loop would never end, since targetTasks would never shrink.
                if (!layerTasks.Any())
                {
                    break;
                }

                // before takes the layer in parent order, read before the sort below, so the next
                // layer is grouped by this order rather than by name.
                before = new List<string>();
                foreach (var layerTask in layerTasks)
                {
                    before.Add(layerTask.Name);
                    targetTasks.Remove(layerTask);
                }

                // Only the stored layer is sorted by name; in the example above, [Y, Z, X] is
                // stored as [X, Y, Z].
                layerTasks.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCulture));
                result.Add(layer, layerTasks);
            }

            return result;
        }

        public static List<TaskData> GetChildTasks(TaskData targetTaskData, IList<TaskData> taskDatas)
        {
            if (taskDatas == null)
            {
                throw new ArgumentNullException(nameof(taskDatas));
            }

            // Breadth-first: each round collects the tasks whose parent name matches a task found
            // in the previous round, so results run generation by generation and leave out
            // targetTaskData itself.
            var results = new List<TaskData>();
            var targets = new List<TaskData>() {targetTaskData};
            while (targets.Count > 0)
            {
                var nextTargets = new List<TaskData>();
                foreach (var taskData in taskDatas)
                {
                    foreach (var target in targets)
                    {
                        // A task matching several targets that share a name is added once per
                        // match.
                        if (taskData.ParentTaskName == target.Name)
                        {
                            results.Add(taskData);
                            nextTargets.Add(taskData);
                        }
                    }
                }

                targets = nextTargets;
            }

            return results;
        }

        public List<TaskData> GetParentTasks(TaskData targetTaskData)
        {
            var results = new List<TaskData>();

            // Walks up by parent name; GetTask returns null for a null or unknown name, which ends
            // the walk.
            for (var task = targetTaskData; task != null; task = this.GetTask(task.ParentTaskName))
            {
                // Stops at a task not in this set, so a target from elsewhere yields an empty
                // list.
                if (!this.Tasks.Contains(task))
                {
                    break;
                }

                // Inserting at the front leaves the root first and targetTaskData last, for
                // example [Input, Segmentation, target].
                results.Insert(0, task);
            }

            return results;
        }

        public TaskData GetTask(string taskName)
        {
            // Linear scan; with duplicate names the first task in list order wins, and null comes
            // back when none matches.
            foreach (var task in this.Tasks)
            {
                if (task.Name == taskName)
                {
                    return task;
                }
            }

            return null;
        }

        public void AppendTask(TaskData taskData)
        {
            if (taskData == null)
            {
                throw new ArgumentNullException(nameof(taskData));
            }

            switch (taskData.TaskType)
            {
                // A score-map processing task is attached under the first task in list order whose
                // type returns a score map; it keeps its own parent only when no such task exists.
                case TaskType.ScoreMapProcessing:
                    // 最初に追加されているスコアマップを返却する機能を持つタスクがある場合は、それを親とする
                    var parentTaskData = this.Tasks.FirstOrDefault(task => task.TaskType.HasScoreMap())?.Name ??
                                         taskData.ParentTaskName;

                    // 親名設定
                    taskData.ParentTaskName = parentTaskData;
                    break;
            }

            // タスクリスト追加
            this._Tasks.Add(taskData);

            // Subscribing here makes changes inside the task surface through TasksUpdated;
            // RemoveTask detaches the same three handlers.
            taskData.ClassUpdated += this.Update;
            taskData.ProcessingParametersValueUpdated += this.Update;
            taskData.TrainingStatusUpdated += this.TaskDataTrainingStatusUpdated;

            // ランタイム設定で 入力画像タスク は対象外
            if (taskData.TaskType != TaskType.None && taskData.TaskType != TaskType.InputImage)
            {
                // New entries go at the end of each device's list, matching the task's place at
                // the end of the task list.
                foreach (var runtimeDeviceConfig in this.RuntimeDeviceConfigs)
                {
                    var newConfig = new RuntimeDeviceTaskConfig {TaskName = taskData.Name};
                    runtimeDeviceConfig.TaskConfigs.Add(newConfig);
                }
            }

            TasksUpdated?.Invoke(this, new UpdateTaskEventArgs(UpdateTaskEventArgs.UpdateTypes.Append, taskData));
        }

        public void InsertTask(int index, TaskData taskData)
        {
            if (taskData == null)
            {
                throw new ArgumentNullException(nameof(taskData));
            }

            this._Tasks.Insert(index, taskData);

            taskData.ClassUpdated += this.Update;
            taskData.ProcessingParametersValueUpdated += this.Update;
            taskData.TrainingStatusUpdated += this.TaskDataTrainingStatusUpdated;

            // ランタイム設定で 入力画像タスク は対象外
            if (taskData.TaskType != TaskType.None && taskData.TaskType != TaskType.InputImage)
            {
                foreach (var runtimeDeviceConfig in this.RuntimeDeviceConfigs)
                {
                    var newConfig = new RuntimeDeviceTaskConfig {TaskName = taskData.Name};
                    // The entry goes in after the entries of the runtime tasks that precede it in the task list.
                    var configIndex = this._Tasks.Take(index).Count(task => task.TaskType != TaskType.None && task.TaskType != TaskType.InputImage);
                    // Example: with tasks [Input, A, new] and index 2, Take(2) yields Input and A,
                    // and only A counts, so the entry goes at 1; Math.Min keeps the index within a
                    // shorter config list.
                    runtimeDeviceConfig.TaskConfigs.Insert(Math.Min(configIndex, runtimeDeviceConfig.TaskConfigs.Count), newConfig);
                }
            }

            TasksUpdated?.Invoke(this, new UpdateTaskEventArgs(UpdateTaskEventArgs.UpdateTypes.Append, taskData));
        }

        public void RemoveTask(TaskData taskData)
        {
            if (taskData == null)
            {
                throw new ArgumentNullException(nameof(taskData));
            }

            this._Tasks.Remove(taskData);

            // Detaching stops the removed task from raising TasksUpdated on this set.
            taskData.ClassUpdated -= this.Update;
            taskData.ProcessingParametersValueUpdated -= this.Update;
            taskData.TrainingStatusUpdated -= this.TaskDataTrainingStatusUpdated;

            // ランタイム設定からタスクを削除
            foreach (var runtimeDeviceConfig in this.RuntimeDeviceConfigs)
            {
                // Only the first entry with the task's name is removed from each device config.
                var taskConfig = runtimeDeviceConfig.TaskConfigs.FirstOrDefault(target => target.TaskName == taskData.Name);
                if (taskConfig != null)
                {
                    runtimeDeviceConfig.TaskConfigs.Remove(taskConfig);
                }
            }

            TasksUpdated?.Invoke(this, new UpdateTaskEventArgs(UpdateTaskEventArgs.UpdateTypes.Remove, taskData));
        }

        public void RenameTask(string taskName, string newTaskName)
        {
            // Null and empty names both throw ArgumentNullException.
            if (string.IsNullOrEmpty(taskName))
            {
                throw new ArgumentNullException(nameof(taskName));
            }

            if (string.IsNullOrEmpty(newTaskName))
            {
                throw new ArgumentNullException(nameof(newTaskName));
            }

            // Every task with the old name is renamed, not just the first; if none matches,
            // nothing changes and no event is raised.
            var targetTaskDatas = this.Tasks.Where(task => task.Name == taskName).ToList();
            if (!targetTaskDatas.Any())
            {
                return;
            }

            foreach (var taskData in targetTaskDatas)
            {
                taskData.Name = newTaskName;
            }

            // Children are repointed by the old name so that their parent links still resolve
            // after the rename.
            foreach (var taskData in this.Tasks.Where(task => task.ParentTaskName == taskName))
            {
                taskData.ParentTaskName = newTaskName;
            }

            // ランタイム設定のタスク名を更新
            foreach (var runtimeDeviceConfig in this.RuntimeDeviceConfigs)
            {
                // In each device config only the first entry with the old name is renamed.
                var taskConfig = runtimeDeviceConfig.TaskConfigs.FirstOrDefault(target => target.TaskName == taskName);
                if (taskConfig != null)
                {
                    taskConfig.TaskName = newTaskName;
                }
            }

            // The event carries the first renamed task and the old name.
            TasksUpdated?.Invoke(this, new RenameTaskEventArgs(targetTaskDatas.First(), taskName));
        }

        /// <summary>
        /// スコアマップ加工処理タスクがすべてスコアマップを返却する親タスクを持っているかを返します．
        /// </summary>
        public bool CheckScoreMapProcessingTasks()
        {
            // All on an empty selection is true, so a set without score-map processing tasks
            // passes.
            return this._Tasks
                .Where(task => task.TaskType == TaskType.ScoreMapProcessing)
                .Select(task => this.CheckHasScoreMapTaskData(task))
                .All(result => result);
        }

        /// <summary>
        /// 指定したタスクの親タスクにスコアマップを返却するタスクがあるかを返します．
        /// </summary>
        public bool CheckHasScoreMapTaskData(TaskData taskData)
        {
            if (taskData == null)
            {
                throw new ArgumentNullException(nameof(taskData));
            }

            if (!taskData.HasParent())
            {
                return false;
            }

            // GetParentTasks includes the task itself, so a task whose own type returns a score
            // map also counts here.
            return this.GetParentTasks(taskData).Any(data => data.TaskType.HasScoreMap());
        }

        /// <summary>
        /// スコアマップを返却するタスクが存在するかを返します．
        /// </summary>
        public bool CheckHasScoreMapTasks()
        {
            // Looks at task types only, not at parent links.
            return this._Tasks
                .Any(task => task.TaskType.HasScoreMap());
        }

        /// <summary>
        /// 親タスクの中で、ImageProcessing以外の最寄りを返します
        /// </summary>
        public TaskData GetParentOutputTaskData(TaskData taskData)
        {
            if (taskData == null)
            {
                throw new ArgumentNullException(nameof(taskData));
            }

            var parentTasks = this.GetParentTasks(taskData);
            parentTasks.Reverse();
            // Reversing puts the task first and the root last, and Skip(1) drops the task itself,
            // so the nearest other ancestor wins. Example: for Input → ImageProcessing → task the
            // result is Input; it is null when every ancestor is ImageProcessing.
            return parentTasks.Skip(1).FirstOrDefault(task => task.TaskType != TaskType.ImageProcessing);
        }

        /// <summary>
        /// DataContractSerializer creates the object without running constructors or field
        /// initializers, so these fields would stay null when absent from the data; this resets all
        /// four to empty before members are read.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext sc)
        {
            // TasksはDeserializingの中で上書きされてしまう
            _Tasks = new List<TaskData>();
            // RuntimeDeviceConfigs もDeserializingの中で上書きされてしまう
            RuntimeDeviceConfigs = new List<RuntimeDeviceConfig>();
            _ScriptTask = new ScriptTask();
            _FixedScriptTasks = new List<FixedScriptTask>();
        }


        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            // deserialize 対象の class は event を保存できないので、以下で復元しておきます
            foreach (var taskData in this.Tasks)
            {
                // The same three handlers as in AppendTask, so a loaded set forwards task changes
                // the way a built one does.
                taskData.ClassUpdated += this.Update;
                taskData.ProcessingParametersValueUpdated += this.Update;
                taskData.TrainingStatusUpdated += this.TaskDataTrainingStatusUpdated;
            }

            // ToList で List に変換
            RuntimeDeviceConfigs = RuntimeDeviceConfigs.ToList();
        }

        private void Update(object sender, UpdateTaskEventArgs args)
        {
            // Re-raises with this set as sender, passing the task's args unchanged.
            this.TasksUpdated?.Invoke(this, args);
        }

        private void TaskDataTrainingStatusUpdated(object sender, UpdateTaskEventArgs args)
        {
            try
            {
                this.TasksUpdated?.Invoke(this, args);
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so the code that raised the training
                // status event still sees it.
                LogManager.Logger.Error("Update on Training Status Updated has Exception.", e);
                throw;
            }
        }
    }
}
