/*
 * Adds a score and an optional score map to the inherited class name for one classification
 * result. KnownType(ScoreMap) lets the data contract serializer handle the interface-typed
 * ScoreMap member as a concrete ScoreMap when writing and reading.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// クラス分類の結果を保持するクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ScoreMap))]
    public class ClassificationClassOutput : ClassOutput, IClassificationClassOutput
    {
        /// <summary>
        /// 推論結果のスコアを取得または設定します。
        /// </summary>
        [DataMember(Name ="score")]
        public double Score
        {
            // Starts at 0, and ScoreMap below starts as null, so a consumer must allow for a
            // result with no map.
            get;
            set;
        } = default;

        /// <summary>
        /// 根拠マップを取得または設定します。
        /// </summary>
        [DataMember(Name = "scoreMap")]
        public IScoreMap ScoreMap
        {
            get;
            set;
        } = null;

        /// <summary>
        /// <see cref="ClassificationClassOutput"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ClassificationClassOutput()
            : base()
        {
        }
    }
}
