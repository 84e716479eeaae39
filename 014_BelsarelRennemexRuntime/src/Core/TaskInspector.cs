/*
 * Wraps a core task inspector so that it can be used through the runtime ITaskInspector interface.
 * The constructor stores the task name, works out the enabled flag once, and takes a snapshot of
 * the core inspection items as runtime TaskInspectionItem wrappers. DefaultResult and Revaluate
 * pass straight through to the wrapped inspector each time they are used.
 */
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Output;
using System;
using System.Collections.Generic;
using System.Linq;
using CoreImageInspection = Belsarel.VI.Core.Prediction.Image.Inspection;
using RuntimeImageInspection = Belsarel.Rennemex.Runtime;

namespace Belsarel.Rennemex.Runtime.Core
{
    /// <summary>
    /// タスク検査クラス
    /// </summary>
    internal class TaskInspector : RuntimeImageInspection.ITaskInspector
    {
        /// <summary>
        /// タスク名
        /// </summary>
        public string TaskName { get; private set; }

        /// <summary>
        /// 既定の結果値
        /// </summary>
        public string DefaultResult
        {
            // No copy is kept here: reading returns the wrapped inspector's value, and setting
            // stores the value on the wrapped inspector.
            get => this.InnerTaskInspector.DefaultResult;
            set => this.InnerTaskInspector.DefaultResult = value;
        }

        /// <summary>
        /// 有効フラグ
        /// </summary>
        public bool IsEnabld { get; private set; }

        /// <summary>
        /// 検査項目の一覧を取得する。
        /// </summary>
        public IReadOnlyList<ITaskInspectionItem> Items { get; private set; }

        /// <summary>
        /// 内部のタスク検査
        /// </summary>
        internal CoreImageInspection.ITaskInspector InnerTaskInspector { get; private set; }

        /// <summary>
        /// インスタンスを生成する。
        /// </summary>
        /// <param name="taskName">タスク名</param>
        /// <param name="taskInspector">タスク検査</param>
        public TaskInspector(string taskName, CoreImageInspection.ITaskInspector taskInspector)
        {
            // Both arguments are required, and both checks run before any state is assigned.
            if (taskName is null) { throw new ArgumentNullException(nameof(taskName)); }
            if (taskInspector is null) { throw new ArgumentNullException(nameof(taskInspector)); }

            this.TaskName = taskName;
            this.InnerTaskInspector = taskInspector;

            // 有効フラグ
            if ((taskInspector.IsEnabled ?? true) == true)
            {
                // A null IsEnabled counts as enabled. Null or true gives true, and only an
                // explicit false reaches the else branch.
                this.IsEnabld = true;
            }
            else 
            {
                this.IsEnabld = false;
            }

            // 検査項目
            var runtimeInspectionItems = taskInspector.Items?.Select((data) =>
            {
                return new TaskInspectionItem(data);
            });

            // ToList runs the projection once, so Items is a fixed snapshot of the inner items
            // taken at construction. When the inner Items is null, Items stays null rather than
            // becoming an empty list.
            this.Items = runtimeInspectionItems?.ToList();
        }

        /// <summary>
        /// 検査を実行する。
        /// </summary>
        /// <param name="taskOutput">タスクの出力結果</param>
        /// <returns>検査出力結果</returns>
        public ITaskInspectionOutput Revaluate(ITaskOutput taskOutput)
        {
            // The wrapped inspector does the evaluation on every call. Nothing is cached, and
            // IsEnabld is not checked before evaluating.
            return this.InnerTaskInspector.Evaluate(taskOutput);
        }
    }
}
