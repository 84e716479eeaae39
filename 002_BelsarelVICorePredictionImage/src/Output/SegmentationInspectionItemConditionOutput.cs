/*
 * Condition result for a segmentation inspection item, holding the matched blobs, all blobs and
 * the blobs counted toward the total, plus an overall flag. Data-contract serialization writes the
 * private lists. The public setters copy any collection given into a new list, so later edits to
 * the source do not leak in, and null stays null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [DataContract]
    [KnownType(typeof(Blob))]
    public class SegmentationInspectionItemConditionOutput : TaskInspectionItemConditionOutput
    {
        [DataMember(Name = "blobs")]
        private List<IBlob> _Blobs;
        [DataMember(Name = "allBlobs")]
        private List<IBlob> _AllBlobs;
        [DataMember(Name = "totalResult")]
        private bool _TotalResult;

        /// <summary>
        /// Zero when Blobs is null or empty, otherwise the number of matched blobs.
        /// </summary>
        public int Count => this.Blobs?.Any() ?? false ? Blobs.Count : 0;
        public IReadOnlyCollection<IBlob> Blobs
        {
            get => _Blobs;
            set => _Blobs = value?.ToList();
        }
        [DataMember(Name = "totalConditionBlobs")]
        private List<IBlob> _TotalConditionBlobs = new List<IBlob>();
        public IReadOnlyCollection<IBlob> TotalConditionBlobs
        {
            get => _TotalConditionBlobs;
            set => _TotalConditionBlobs = value?.ToList();
        }
        public IReadOnlyCollection<IBlob> AllBlobs
        {
            get => _AllBlobs;
            set => _AllBlobs = value?.ToList();
        }
        public bool TotalResult
        {
            get => _TotalResult;
            set => _TotalResult = value;
        }
    }
}
