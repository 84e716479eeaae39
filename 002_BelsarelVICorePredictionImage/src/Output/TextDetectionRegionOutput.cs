/*
 * One region of a text-detection result, with scored text boxes in a list that starts empty and is
 * filled in place through Items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(ScoredTextBoundingBox))]
    public class TextDetectionRegionOutput : RegionOutput, ITextDetectionRegionOutput
    {
        [DataMember(Name = "items")]
        private List<IScoredTextBoundingBox> _Items = new List<IScoredTextBoundingBox>();
        public IList<IScoredTextBoundingBox> Items { get => _Items; }
    }
}
