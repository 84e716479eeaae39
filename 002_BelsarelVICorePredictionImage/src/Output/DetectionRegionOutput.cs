/*
 * Groups the detection results for one region: the inherited ROI plus per-class outputs.
 * KnownType(DetectionClassOutput) lets the interface-typed class entries round-trip through the
 * data contract serializer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// 検出タスクのリージョンの結果を保持するクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(DetectionClassOutput))]
    public class DetectionRegionOutput : RegionOutput, IDetectionRegionOutput
    {
        /// <summary>
        /// 検出結果クラスリストを取得します。
        /// </summary>
        public IList<IDetectionClassOutput> Classes
        {
            get
            {
                return _Classes;
            }
        }

        /// <summary>
        /// The private field is the serialized member under "classes", and Classes exposes it
        /// directly, so callers add entries to this list.
        /// </summary>
        [DataMember(Name = "classes")]
        private List<IDetectionClassOutput> _Classes = new List<IDetectionClassOutput>();

        /// <summary>
        /// <see cref="DetectionRegionOutput"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DetectionRegionOutput()
            : base()
        {
        }
    }
}
