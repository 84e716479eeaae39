/*
 * Top-level result of a classification task: a list of region outputs, each carrying its per-class
 * scores. The constructor tags the inherited TaskType, and KnownType(ClassificationRegionOutput)
 * lets the region entries be deserialized from their interface type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// クラス分類タスクの結果を保持するクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ClassificationRegionOutput))]
    public class ClassificationTaskOutput : TaskOutput, IClassificationTaskOutput
    {
        /// <summary>
        /// クラス分類結果リージョンリストを取得します。
        /// </summary>
        public IList<IClassificationRegionOutput> Regions
        {
            get
            {
                return _Regions;
            }
        }

        /// <summary>
        /// Serialized under "regions". Regions exposes this same instance with no setter, so
        /// regions are added to this list directly.
        /// </summary>
        [DataMember(Name = "regions")]
        private List<IClassificationRegionOutput> _Regions = new List<IClassificationRegionOutput>();

        /// <summary>
        /// <see cref="ClassificationTaskOutput"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ClassificationTaskOutput()
            : base()
        {
            // Set after the base constructor has run, so every new instance reports
            // Classification.
            this.TaskType = TaskType.Classification;
        }
    }
}
