/*
 * One region of a segmentation result, with a per-class output list that starts empty and is
 * filled in place through Classes; SegmentationClassOutput is a known type for serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(SegmentationClassOutput))]
    public class SegmentationRegionOutput : RegionOutput, ISegmentationRegionOutput
    {
        [DataMember(Name = "classes")]
        private List<ISegmentationClassOutput> _Classes = new List<ISegmentationClassOutput>();
        public IList<ISegmentationClassOutput> Classes { get => _Classes; }
    }
}
