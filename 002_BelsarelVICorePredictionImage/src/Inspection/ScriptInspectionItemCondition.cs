/*
 * Turns the script result that a ScriptTaskOutput already holds into a condition output for this
 * condition. It reads the first condition of the first item in the nested inspection output. Its
 * boolean result and its blob, point-pair and line-pair dictionaries go into a new output stamped
 * with this condition's Id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.Inspection
{
    /// <summary>
    /// スクリプトタスクの検査項目条件を表します。
    /// </summary>
    [DataContract]
    public class ScriptInspectionItemCondition : TaskInspectionItemCondition
    {
        /// <summary>
        /// 指定の予測出力を評価し、指定の検査項目条件への判定を返します。
        /// </summary>
        /// <param name="taskOutput">予測出力。</param>
        public override Output.ITaskInspectionItemConditionOutput Evaluate(Output.ITaskOutput taskOutput)
        {
            if (taskOutput is null)
            {
                throw new ArgumentNullException(nameof(taskOutput));
            }

            // Other output types are rejected, since only this one carries a stored script
            // verdict.
            if (!(taskOutput is Output.ScriptTaskOutput scriptOutput))
            {
                throw new InvalidOperationException($"適用対象がScriptTaskOutputのみです。");
            }

            // These defaults, false and no dictionaries, are returned when the stored first
            // condition output is not a script condition output.
            bool result = false;
            Dictionary<string, List<IBlob>> blobsParameters = null;
            Dictionary<string, List<PointPair>> pointsPairsParameters = null;
            Dictionary<string, List<LinePair>> linesPairsParameters = null;

            // Indexes without null checks, so a missing inspection output or an empty item or
            // condition list throws here.
            var output = scriptOutput.InspectionOutput.ItemOutputs[0].ConditionOutputs[0] as Output.ScriptInspectionItemConditionOutput;
            if (output != null)
            {
                result = output.Result;
                blobsParameters = output.BlobsDictionary;
                pointsPairsParameters = output.PointPairsDictionary;
                linesPairsParameters = output.LinePairsDictionary;
            }

            // The Id comes from this condition, not from the stored output.
            return new Output.ScriptInspectionItemConditionOutput(result, blobsParameters, pointsPairsParameters, linesPairsParameters) { Id = this.Id };
        }
    }
}
