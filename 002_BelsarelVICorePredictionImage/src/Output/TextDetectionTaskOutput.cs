/*
 * Text-detection task result: the constructor sets TaskType.TextDetection, and per-region outputs
 * go into a list that starts empty and is filled in place through Regions.
 * TextDetectionRegionOutput is a known type so the interface list can serialize.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(TextDetectionRegionOutput))]
    public class TextDetectionTaskOutput : TaskOutput, ITextDetectionTaskOutput
    {
        [DataMember(Name = "regions")]
        private List<ITextDetectionRegionOutput> _Regions = new List<ITextDetectionRegionOutput>();

        public IList<ITextDetectionRegionOutput> Regions { get => _Regions; }

        public TextDetectionTaskOutput()
        {
            this.TaskType = TaskType.TextDetection;
        }
    }
}
