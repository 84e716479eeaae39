/*
 * Event data naming which kind of task or class change happened, the task it touched, and whether
 * the change lets the result be used, which stays false unless the caller passes true.
 */
using System;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 更新を表すイベント引数
    /// </summary>
    public class UpdateTaskEventArgs : EventArgs
    {
        /// <summary>
        /// 判定結果として利用可能か否か (true:可能, false:不可能)
        /// 利用可能の場合には、次の画面遷移を許容する。
        /// </summary>
        public bool AffectResult { get; private set; }

        /// <summary>
        /// 更新を伴う操作の種類
        /// </summary>
        public UpdateTaskEventArgs.UpdateTypes UpdateType { get; private set; }

        /// <summary>
        /// 更新を伴うタスクデータ
        /// </summary>
        public TaskData TaskData { get; private set; }

        /// <summary>
        /// 更新を伴う操作の種類
        /// </summary>
        public enum UpdateTypes
        {
            Append,
            Remove,
            Rename,
            AppendClass,
            RemoveClass,
            RenameClass,
            TrainingStatus,
            ProcessingParameters,
            AnnotationColor,
            ClassColors,
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="updateType">更新種類</param>
        /// <param name="taskData">更新を伴うタスクデータ</param>
        /// <param name="affectResult">判定結果として利用可能か否か</param>
        public UpdateTaskEventArgs(UpdateTypes updateType, TaskData? taskData, bool affectResult = false)
        {
            this.UpdateType = updateType;
            // A null taskData throws here, so TaskData is never null on a constructed instance,
            // including UpdateClassEventArgs, which passes its taskData through this constructor.
            this.TaskData = taskData ?? throw new ArgumentNullException("更新されたタスクデータがnullです");
            this.AffectResult = affectResult;
        }
    }
}
