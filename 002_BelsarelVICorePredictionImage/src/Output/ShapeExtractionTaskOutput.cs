/*
 * Shape-extraction task result: the constructor sets TaskType.ShapeExtraction, and per-region
 * outputs go into a list that starts empty and is filled in place through Regions. Width and
 * Height are serialized alongside the regions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(ShapeExtractionRegionOutput))]
    public class ShapeExtractionTaskOutput : TaskOutput, IShapeExtractionTaskOutput
    {
        [DataMember(Name = "regions")]
        private List<IShapeExtractionRegionOutput> _Regions = new List<IShapeExtractionRegionOutput>();
        [DataMember(Name = "width")]
        public int Width { get; set; }
        [DataMember(Name = "height")]
        public int Height { get; set; }

        public IList<IShapeExtractionRegionOutput> Regions { get => this._Regions; }

        public ShapeExtractionTaskOutput()
        {
            TaskType = TaskType.ShapeExtraction;
        }
    }
}
