/*
 * Wraps a core segmentation condition output as a result. Id and Result are forwarded to the
 * wrapped output. The extracted blobs are copied once, at construction, into runtime Blob
 * wrappers, and Count is taken from that list.
 */
using Belsarel.VI.Core.Prediction.Image.Output;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class SegmentationInspectionItemConditionResult : ISegmentationInspectionItemConditionResult
    {
        #region public プロパティ

        /// <summary>
        /// 判定条件Id
        /// </summary>
        public int Id
        {
            get { return this.InnerSegmentationInspectionItemConditionResult .Id; }
        }

        /// <summary>
        /// 判定結果
        /// </summary>
        public bool Result
        {
            get { return this.InnerSegmentationInspectionItemConditionResult .Result; }
        }

        /// <summary>
        /// 集合カウント
        /// </summary>
        public int Count
        {
            // Counts the wrapped blob list, and a null or empty list gives 0; for example, three
            // blobs give 3.
            get { return Blobs?.Any() == true ? Blobs.Count : 0; }
        }

        /// <summary>
        /// 抽出Blob
        /// </summary>
        public IReadOnlyCollection<IBlob> Blobs { get; private set; }

        #endregion

        #region 内部プロパティ

        private SegmentationInspectionItemConditionOutput InnerSegmentationInspectionItemConditionResult { get; set; }

        #endregion

        #region 構築・破棄

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="segmentationInspectionItemConditionOutput"></param>
        public SegmentationInspectionItemConditionResult(SegmentationInspectionItemConditionOutput segmentationInspectionItemConditionOutput)
        {
            this.InnerSegmentationInspectionItemConditionResult = segmentationInspectionItemConditionOutput ?? throw new ArgumentNullException(nameof(segmentationInspectionItemConditionOutput));

            // A null TotalConditionBlobs leaves Blobs null rather than empty, which Count handles.
            // Later changes to the core output do not show here, because the list is built only
            // once.
            Blobs = segmentationInspectionItemConditionOutput.TotalConditionBlobs?.Select(blob => new Blob(blob)).ToList();
        }
        #endregion
    }
}
