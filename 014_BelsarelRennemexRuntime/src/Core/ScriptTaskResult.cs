/*
 * Builds the result for a script task. It copies the task names from the output and turns the
 * blob, point-pair and line-pair dictionaries of the script condition output into runtime wrapper
 * collections. It also derives the inspection value and item results from the inspection output.
 * ApplyTaskInspectionOutput runs at the end of the constructor and again whenever the base class
 * re-evaluates the task. The three dictionaries are built only once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ScriptTaskResult : PredictionTaskResult, IScriptTaskResult
    {
        #region public プロパティ

        public Dictionary<string, IReadOnlyCollection<IBlob>> BlobsDictionary { get; set; }

        public Dictionary<string, IReadOnlyCollection<IPointPair>> PointPairsDictionary { get; set; }

        public Dictionary<string, IReadOnlyCollection<ILinePair>> LinePairsDictionary { get; set; }

        /// <summary>
        /// 判定値
        /// </summary>
        public string InspectionValue { get; private set; }

        /// <summary>
        /// タスク判定
        /// </summary>
        private IReadOnlyCollection< ITaskInspectionItemResult> TaskInspectionItemResults { get; set; }

        #endregion

        #region 構築・破棄

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scriptTaskOutput"></param>
        public ScriptTaskResult(IScriptTaskOutput scriptTaskOutput) : base(TaskType.Script, scriptTaskOutput)
        {
            if (scriptTaskOutput == null)
                throw new ArgumentNullException(nameof(scriptTaskOutput));

            this.TaskName = scriptTaskOutput.Name;
            this.ParentTaskName = scriptTaskOutput.ParentTaskName;
            this.ChildTaskNames = scriptTaskOutput.ChildTaskNames;

            // Only the first condition of the first item output is read. If that condition is
            // missing or is not a ScriptInspectionItemConditionOutput, the three dictionaries stay
            // null.
            var scriptInspectionItemConditionOutput = scriptTaskOutput.InspectionOutput?.ItemOutputs?.FirstOrDefault()?.ConditionOutputs?.FirstOrDefault()
                as ScriptInspectionItemConditionOutput;

                if (scriptInspectionItemConditionOutput != null)
                {
                    // Each dictionary keeps the source keys and maps every element to a new
                    // wrapper, materialized with ToList so the Select does not run again on each
                    // enumeration.
                    this.BlobsDictionary = scriptInspectionItemConditionOutput.BlobsDictionary.ToDictionary(
                        nameBlobs => nameBlobs.Key, nameBlobs =>
                        (IReadOnlyCollection<IBlob>)nameBlobs.Value.Select(blob => new Blob(blob)).Cast<IBlob>().ToList());

                    this.PointPairsDictionary = scriptInspectionItemConditionOutput.PointPairsDictionary.ToDictionary(
                        pair => pair.Key,
                        namePair => (IReadOnlyCollection<IPointPair>)namePair.Value.Select(pointPair => new PointPair(pointPair)).Cast<IPointPair>().ToList());

                    this.LinePairsDictionary = scriptInspectionItemConditionOutput.LinePairsDictionary.ToDictionary(
                        pair => pair.Key,
                        namePair => (IReadOnlyCollection<ILinePair>)namePair.Value.Select(linePair => new LinePair(linePair)).Cast<ILinePair>().ToList());
                }

            // Fills InspectionValue and the item results from the same inspection output the
            // dictionaries were read from.
            this.ApplyTaskInspectionOutput(scriptTaskOutput.InspectionOutput);
        }
        #endregion

        #region メソッド

        protected sealed override void ApplyTaskInspectionOutput(ITaskInspectionOutput taskInspectionOutput)
        {
            // A null inspection output clears both the value and the item results, so a
            // re-evaluation that loses its output does not leave stale values behind.
            if (taskInspectionOutput != null)
            {
                this.InspectionValue = taskInspectionOutput.TotalResult;

                // A null or empty item list gives null, not an empty collection.
                if (taskInspectionOutput.ItemOutputs?.Any() == true)
                    this.TaskInspectionItemResults = taskInspectionOutput.ItemOutputs
                        .Select(itemOutput => new TaskInspectionItemResult(itemOutput)).Cast<ITaskInspectionItemResult>()
                        .ToList();
                else
                {
                    this.TaskInspectionItemResults = null;
                }
            }
            else
            {
                this.InspectionValue = null;
                TaskInspectionItemResults = null;
            }
        }



        #endregion
    }
}
