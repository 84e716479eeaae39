/*
 * One region of a shape-extraction result, with blob and contour lists that stay null until set;
 * the contours serialize under the name contourOutput.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(Blob))]
    public class ShapeExtractionRegionOutput : RegionOutput, IShapeExtractionRegionOutput
    {
        [DataMember(Name = "blobs")]
        public List<IBlob> Blobs { get; set; }
        [DataMember(Name = "contourOutput")]
        public List<ContourOutput> ContourOutputs { get; set; }
    }
}
