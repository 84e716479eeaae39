/*
 * Converts a core text-detection task output into the runtime ITextDetectionTaskResult. The base
 * PredictionTaskResult receives the TextDetection task type and the output. This constructor then
 * copies the task names, maps each region through TextDetectionRegionResult, and finally applies
 * the inspection output. The inspection is reduced to one string, the total result, which is null
 * when the output carries no inspection.
 */
using Belsarel.VI.Core.Prediction.Image.Output;
using System;
using System.Linq;
using RuntimeImageInspection = Belsarel.Rennemex.Runtime;

namespace Belsarel.Rennemex.Runtime.Core
{
    /// <summary>
    /// 文字検出タスク出力クラス
    /// </summary>
    internal class TextDetectionTaskResult : PredictionTaskResult, RuntimeImageInspection.ITextDetectionTaskResult
    {
        #region プロパティー

        /// <summary>
        /// 文字検出領域
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<RuntimeImageInspection.ITextDetectionRegionResult> Regions { get; private set; }

        /// <summary>
        /// 検査値
        /// </summary>
        public string InspectionValue { get; private set; }

        #endregion

        #region コンストラクター

        /// <summary>
        /// インスタンスを生成する。
        /// </summary>
        /// <param name="textDetectionTaskOutput">文字検出タスク出力</param>
        public TextDetectionTaskResult(ITextDetectionTaskOutput textDetectionTaskOutput)
            : base(RuntimeImageInspection.TaskType.TextDetection, textDetectionTaskOutput)
        {
            if (textDetectionTaskOutput is null) { throw new ArgumentNullException(nameof(textDetectionTaskOutput)); }

            // These names are assigned from the output here, after the base constructor has run.
            this.TaskName = textDetectionTaskOutput.Name;
            this.ParentTaskName = textDetectionTaskOutput.ParentTaskName;
            this.ChildTaskNames = textDetectionTaskOutput.ChildTaskNames;

            // A null Regions stays null rather than becoming an empty list. Otherwise each region
            // is converted once by ToList.
            this.Regions = textDetectionTaskOutput.Regions?.Select((region) => 
            {
                return new TextDetectionRegionResult(region);
            }).ToList();

            // This call comes last, so InspectionValue is set after the names and regions, and it
            // is the override below that runs.
            this.ApplyTaskInspectionOutput(textDetectionTaskOutput.InspectionOutput);
        }

        #endregion

        #region メソッド（内部）

        /// <summary>
        /// タスク検査出力を適用する。
        /// </summary>
        /// <param name="taskInspectionOutput">タスク検査出力</param>
        protected override void ApplyTaskInspectionOutput(ITaskInspectionOutput taskInspectionOutput)
        {
            // A missing inspection output sets InspectionValue to null. Otherwise InspectionValue
            // takes TotalResult as it is, which may itself be null.
            if (taskInspectionOutput is null == false)
            {
                this.InspectionValue = taskInspectionOutput.TotalResult;
            }
            else 
            {
                this.InspectionValue = null;
            }
            
        }

        #endregion
    }
}
