/*
 * Base for per-region results: a single ROI box, serialized as "roi". KnownType lists BoundingBox
 * and ScoredBoundingBox so the interface-typed ROI can be deserialized as either.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// 画像の領域への処理の結果を保持するクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(BoundingBox))]
    [KnownType(typeof(ScoredBoundingBox))]
    public class RegionOutput : IRegionOutput
    {
        /// <summary>
        /// 根拠マップに対して領域を設定する場合の領域の位置・サイズを取得または設定します。
        /// </summary>
        [DataMember(Name = "roi")]
        public IBoundingBox ROI
        {
            // No default value is given, so ROI is null until a caller or the deserializer sets
            // it.
            get;
            set;
        }

        /// <summary>
        /// <see cref="RegionOutput"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public RegionOutput()
        {
        }
    }
}
