/*
 * Builds the runtime view of a whole prediction from an IPredictOutput. The constructor copies the
 * start and end times and keeps the output itself for PredictionResultConvertor to serialize. It
 * also wraps each task output in the matching task result type. Task outputs are converted in
 * parallel, and the wrappers are gathered into one list under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.Rennemex.Runtime.Core
{
    /// <summary>
    /// StartTime and EndTime are plain copies taken once at construction, and setting them does not
    /// write back into PredictOutput.
    /// </summary>
    internal class PredictionResult : IPredictionResult
    {
        #region public プロパティ

        /// <summary>
        /// 予測開始日時
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 予測終了日時
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// タスク結果
        /// </summary>
        public IReadOnlyCollection<IPredictionTaskResult> Tasks { get; private set; }

        #endregion

        #region internal プロパティ

        /// <summary>
        /// 予測出力
        /// </summary>
        internal IPredictOutput PredictOutput { get; private set; }

        #endregion

        #region 構築・破棄

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="output">予測結果</param>
        public PredictionResult(IPredictOutput output)
        {
            if (output == null) throw new ArgumentNullException(nameof(output));

            // The convertor serializes this object, not the wrapper properties, so edits to
            // StartTime or EndTime are not saved.
            this.PredictOutput = output;
            this.StartTime = output.StartTime;
            this.EndTime = output.EndTime;

            List<IPredictionTaskResult> tasks = new List<IPredictionTaskResult>();
            // A null or empty TaskOutputs leaves Tasks as an empty list, never null.
            if (output.TaskOutputs?.Any() == true)
            {
                object lockObj = new object();
                // Parallel.ForEach gives no ordering, so Tasks may hold results in a different
                // order from TaskOutputs, and that order may change from run to run.
                Parallel.ForEach(output.TaskOutputs,
                    (taskOutput) =>
                    {
                        IPredictionTaskResult result = null;
                        // The type tests run in this order, and an output that matches none of the
                        // five interfaces leaves result null and is dropped without error.
                        if (taskOutput is ISegmentationTaskOutput segmentaionTaskOutput)
                            result = new SegmentationTaskResult(segmentaionTaskOutput);
                        else if (taskOutput is IClassificationTaskOutput classificationTaskOutput)
                            result = new ClassificationTaskResult(classificationTaskOutput);
                        else if (taskOutput is ITextDetectionTaskOutput textDetectionTaskOutput)
                            result = new TextDetectionTaskResult(textDetectionTaskOutput);
                        else if (taskOutput is IShapeExtractionTaskOutput shapeExtractionTaskOutput)
                            result = new ShapeExtractionTaskResult(shapeExtractionTaskOutput);
                        else if (taskOutput is IScriptTaskOutput scriptTaskOutput)
                            result = new ScriptTaskResult(scriptTaskOutput);

                        if (result != null)
                        {
                            // List<T> is not thread safe, so the concurrent Add calls from the
                            // parallel body are serialized on this lock.
                            lock (lockObj)
                            {
                                tasks.Add(result);
                            }
                        }
                    });
            }
            this.Tasks = tasks;
        }

        #endregion
    }
}
