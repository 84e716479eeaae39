/*
 * Condition result for a shape-extraction inspection item, holding blobs and contour outputs. The
 * setters copy input into new lists and keep null as null, and Count is zero for a null or empty
 * blob list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [DataContract]
    [KnownType(typeof(Blob))]
    public class ShapeExtractionInspectionItemConditionOutput : TaskInspectionItemConditionOutput
    {
        [DataMember(Name = "blobs")]
        private List<IBlob> _Blobs;
        [DataMember(Name = "contourOutputs")]
        private List<ContourOutput> _ContourOutputs;
        public int Count => this.Blobs?.Any() ?? false ? this.Blobs.Count : 0;
        public IReadOnlyCollection<IBlob> Blobs
        {
            get => _Blobs;
            set => _Blobs = value?.ToList();
        }
        public IReadOnlyCollection<ContourOutput> ContourOutputs
        {
            get => _ContourOutputs;
            set => _ContourOutputs = value?.ToList();
        }
    }
}
