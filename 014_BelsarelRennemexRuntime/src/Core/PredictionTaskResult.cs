/*
 * Base for the per-task result wrappers. It holds the task names, the task type and the underlying
 * task output, and it lets a subclass rebuild its inspection view when that output is
 * re-evaluated. The constructor requires a non-null output.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal abstract class PredictionTaskResult : IPredictionTaskResult
    {
        #region public プロパティ

        public string TaskName { get; set; }

        public string ParentTaskName { get; set; }

        public IEnumerable<string> ChildTaskNames { get; set; }

        public TaskType TaskType { get; set; }

        #endregion

        #region protected プロパティ

        protected ITaskOutput TaskOutput { get; set; }

        #endregion

        #region 構築・破棄

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="taskType">タスク種別</param>
        /// <param name="taskOutput">タスク出力</param>
        public PredictionTaskResult(TaskType taskType, ITaskOutput taskOutput)
        {
            this.TaskType = taskType;
            this.TaskOutput = taskOutput ?? throw new ArgumentNullException(nameof(taskOutput));
        }

        #endregion

        #region メソッド

        protected abstract void ApplyTaskInspectionOutput(ITaskInspectionOutput taskInspectionOutput);

        #endregion

        #region イベント

        public event EventHandler Revaluated;


        /// <summary>
        /// Does nothing unless the output has an inspection output with a task inspector. Otherwise
        /// it re-evaluates the output first, then lets the subclass reread the fresh inspection
        /// output, and only then raises Revaluated, so handlers see the updated values.
        /// </summary>
        public void Revaluate()
        {
            if (this.TaskOutput?.InspectionOutput?.TaskInspector != null)
            {
                this.TaskOutput.Revaluate();
                this.ApplyTaskInspectionOutput(this.TaskOutput.InspectionOutput);
                Revaluated?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
