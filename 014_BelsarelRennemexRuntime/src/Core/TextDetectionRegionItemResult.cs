/*
 * Builds a runtime view of one scored text box from the core prediction output. The constructor
 * turns the box geometry into a runtime BoundingBox and takes the text, original text and score as
 * they are. The setters are private, and only the constructor assigns them.
 */
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Output;
using System;
using CorePrediction = Belsarel.VI.Core.Prediction;
using RuntimeImageInspection = Belsarel.Rennemex.Runtime;

namespace Belsarel.Rennemex.Runtime.Core
{
    /// <summary>
    /// 文字検出領域項目結果クラス
    /// </summary>
    internal class TextDetectionRegionItemResult : RuntimeImageInspection.ITextDetectionRegionItemResult
    {
        #region プロパティー

        /// <summary>
        /// バウンディングボックス
        /// </summary>
        public RuntimeImageInspection.IBoundingBox BoundingBox { get; private set; }

        /// <summary>
        /// 文字（検査用）
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// 文字（現物）
        /// </summary>
        public string OriginalText { get; private set; }

        /// <summary>
        /// スコア
        /// </summary>
        public double Score { get; private set; }

        #endregion

        #region コンストラクター

        /// <summary>
        /// インスタンスを生成する。
        /// </summary>
        /// <param name="scoredTextBoundingBox">文字単位の領域出力</param>
        public TextDetectionRegionItemResult(IScoredTextBoundingBox scoredTextBoundingBox)
        {
            // The source is required because every property below is read from it.
            if (scoredTextBoundingBox is null) { throw new ArgumentNullException(nameof(scoredTextBoundingBox)); }

            // The box geometry, the text and the score all come from the same scored box, so they
            // always describe one detection.
            this.BoundingBox = new BoundingBox(scoredTextBoundingBox);
            this.Text = scoredTextBoundingBox.Text;
            this.OriginalText = scoredTextBoundingBox.OriginalText;
            this.Score = scoredTextBoundingBox.Score;
        }

        #endregion
    }
}
