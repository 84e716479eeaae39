/*
 * Top-level result of a detection task, holding the region outputs. The constructor fixes
 * TaskType, and KnownType(DetectionRegionOutput) lets the interface-typed region entries be
 * deserialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// 検出タスクの結果を保持するクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(DetectionRegionOutput))]
    public class DetectionTaskOutput : TaskOutput, IDetectionTaskOutput
    {
        /// <summary>
        /// 検出結果リージョンリストを取得します。
        /// </summary>
        public IList<IDetectionRegionOutput> Regions
        {
            get
            {
                return _Regions;
            }
        }

        [DataMember(Name = "regions")]
        private List<IDetectionRegionOutput> _Regions = new List<IDetectionRegionOutput>();

        /// <summary>
        /// <see cref="DetectionTaskOutput"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DetectionTaskOutput()
            : base()
        {
            // Assigned after the base constructor runs, so every new instance reports Detection as
            // its task type.
            this.TaskType = TaskType.Detection;
        }
    }
}
