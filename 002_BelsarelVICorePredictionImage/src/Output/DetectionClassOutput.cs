/*
 * Holds one class's detection result: the inherited class name plus a list of scored bounding
 * boxes. KnownType(ScoredBoundingBox) lets the interface-typed box entries be deserialized as that
 * concrete type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// 検出タスクのクラス出力結果を表すクラスです
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ScoredBoundingBox))]
    public class DetectionClassOutput : ClassOutput, IDetectionClassOutput
    {
        /// <summary>
        /// スコア付きBoundingBoxのリストを取得します。
        /// </summary>
        public IList<IScoredBoundingBox> BoundingBoxes
        {
            get
            {
                return _BoundingBoxes;
            }
        }

        /// <summary>
        /// Serialized under "boundingBoxes". The getter-only BoundingBoxes property returns this
        /// same list, so boxes are added here and the list is never replaced.
        /// </summary>
        [DataMember(Name = "boundingBoxes")]
        private List<IScoredBoundingBox> _BoundingBoxes = new List<IScoredBoundingBox>();

        /// <summary>
        /// <see cref="DetectionClassOutput"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DetectionClassOutput()
            : base()
        {
        }
    }
}
