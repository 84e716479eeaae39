/*
 * Bundles the region that text detection ran over (an IBoundingBox) with the scored text boxes
 * found there; it only carries data and performs no work.
 */
using System.Collections.Generic;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.App.Common
{
    public class TextDetectionRegionPredictionData
    {
        /// <summary>
        /// テキスト検出実施領域を取得または設定します。
        /// </summary>
        public IBoundingBox ROI { get; set; }

        /// <summary>
        /// 検出したテキスト領域を取得または設定します。
        /// </summary>
        public IReadOnlyList<IScoredTextBoundingBox> Items { get; set; }
    }
}
