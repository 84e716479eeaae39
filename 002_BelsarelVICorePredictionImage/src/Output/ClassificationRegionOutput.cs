/*
 * Groups the classification results for one region: the inherited ROI plus a list of per-class
 * outputs. KnownType(ClassificationClassOutput) lets the interface-typed list entries round-trip
 * through the data contract serializer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// クラス分類のリージョンの結果を保持するクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ClassificationClassOutput))]
    public class ClassificationRegionOutput : RegionOutput, IClassificationRegionOutput
    {
        /// <summary>
        /// クラス分類結果クラスリストを取得します。
        /// </summary>
        public IList<IClassificationClassOutput> Classes
        {
            get
            {
                return _Classes;
            }
        }

        /// <summary>
        /// The private list is the serialized member under "classes". The getter-only Classes
        /// property returns this same list, so callers fill it in place rather than replace it.
        /// </summary>
        [DataMember(Name = "classes")]
        private List<IClassificationClassOutput> _Classes = new List<IClassificationClassOutput>();

        /// <summary>
        /// <see cref="ClassificationRegionOutput"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ClassificationRegionOutput()
            : base()
        {
        }
    }
}
