/*
 * Adds one score, serialized as "score" and starting at 0, to the base bounding box. It is used as
 * a detection box and as a possible ROI type.
 */
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// スコア付きのBoundingBoxです。
    /// </summary>
    [DataContract]
    public class ScoredBoundingBox : BoundingBox, IScoredBoundingBox
    {
        /// <summary>
        /// スコアを取得または設定します。
        /// </summary>
        [DataMember(Name = "score")]
        public double Score
        {
            get;
            set;
        } = default;

        /// <summary>
        /// <see cref="ScoredBoundingBox"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ScoredBoundingBox() : base()
        {

        }
    }
}
