/*
 * Segmentation result for one class that adds a score map; ScoreMap is a known type so the
 * interface-typed member can serialize.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(ScoreMap))]
    public class SegmentationClassOutput : ClassOutput, ISegmentationClassOutput
    {
        [DataMember(Name = "scoreMap")]
        public IScoreMap ScoreMap { get; set; }
    }
}
