/*
 * Turns one core text-detection region output into its runtime form. The region's ROI becomes a
 * runtime BoundingBox. Each scored text box in the region becomes a TextDetectionRegionItemResult,
 * kept in source order.
 */
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Output;
using System;
using System.Collections.Generic;
using System.Linq;
using CorePrediction = Belsarel.VI.Core.Prediction;
using RuntimeImageInspection = Belsarel.Rennemex.Runtime;

namespace Belsarel.Rennemex.Runtime.Core
{
    /// <summary>
    /// 文字検出領域結果クラス
    /// </summary>
    internal class TextDetectionRegionResult : RuntimeImageInspection.ITextDetectionRegionResult
    {
        #region プロパティー

        /// <summary>
        /// バウンディングボックス
        /// </summary>
        public RuntimeImageInspection.IBoundingBox BoundingBox { get; private set; }

        /// <summary>
        /// 項目
        /// </summary>
        public IReadOnlyCollection<RuntimeImageInspection.ITextDetectionRegionItemResult> Items { get; private set; }

        #endregion

        #region コンストラクター

        /// <summary>
        /// インスタンスを生成する。
        /// </summary>
        /// <param name="textDetectionRegionOutput">文字検出領域出力</param>
        public TextDetectionRegionResult(ITextDetectionRegionOutput textDetectionRegionOutput)
        {
            // The output is required because its ROI and Items are both read right after this
            // check.
            if (textDetectionRegionOutput is null) { throw new ArgumentNullException(nameof(textDetectionRegionOutput)); }

            // The region's bounding box comes from the ROI, not from the boxes of its items.
            this.BoundingBox = new BoundingBox(textDetectionRegionOutput.ROI);

            // There is no null-conditional here, so the output's Items must be non-null or Select
            // throws ArgumentNullException. ToList builds the item results once at construction.
            this.Items = textDetectionRegionOutput.Items.Select((item) => 
            {
                return new TextDetectionRegionItemResult(item);
            }).ToList();
        }

        #endregion
    }
}
