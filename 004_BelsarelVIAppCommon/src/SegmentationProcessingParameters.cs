/*
 * Serializable settings for segmentation post-processing: a score threshold, 0.5 by default, and a
 * minimum blob area, 0 by default, which makes GetBlobs skip its area filter. The constructor
 * fixes TaskType to Segmentation.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    [DataContract()]
    public class SegmentationProcessingParameters : IProcessingParameters
    {
        [DataMember(Name = "taskType")]
        public TaskType TaskType { get; private set; }

        [DataMember(Name = "threshold")]
        public double Threshold { get; set; } = 0.5;

        [DataMember(Name = "minAreaThreshold")]
        public int MinAreaThreshold { get; set; }



        public SegmentationProcessingParameters()
        {
            TaskType = TaskType.Segmentation;
        }
    }
}
