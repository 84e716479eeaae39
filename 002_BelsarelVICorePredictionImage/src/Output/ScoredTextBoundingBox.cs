/*
 * Adds the recognized text and an "originalText" string to a scored bounding box, for text
 * detection results. Both strings start as null.
 */
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// テキスト付きのスコア付きBoundingBoxです。
    /// </summary>
    [DataContract]
    public class ScoredTextBoundingBox : ScoredBoundingBox, IScoredTextBoundingBox
    {
        /// <summary>
        /// テキストを取得または設定します。
        /// </summary>
        [DataMember(Name = "text")]
        public string Text
        {
            // Serialized as "text". Both string members have no default and read null until set.
            get;
            set;
        }

        /// <summary>
        /// テキストの元にした文字スコアを取得または設定します。
        /// </summary>
        [DataMember(Name = "originalText")]
        public string OriginalText
        {
            get;
            set;
        }

        /// <summary>
        /// <see cref="ScoredTextBoundingBox"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ScoredTextBoundingBox() : base()
        {
        }
    }
}
