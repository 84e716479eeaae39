/*
 * Result of one inspection item, listing its condition outputs. The five known types let the
 * serializer write the interface-typed list with each concrete condition class. The setter copies
 * input into a new list, so later changes to the source are not seen, and null stays null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [DataContract]
    [KnownType(typeof(SegmentationInspectionItemConditionOutput))]
    [KnownType(typeof(ClassificationInspectionItemConditionOutput))]
    [KnownType(typeof(ShapeExtractionInspectionItemConditionOutput))]
    [KnownType(typeof(ScriptInspectionItemConditionOutput))]
    [KnownType(typeof(TextDetectionInspectionItemConditionOutput))]
    public class TaskInspectionItemOutput : ITaskInspectionItemOutput
    {
        [DataMember(Name = "conditionOutputs")]
        private List<ITaskInspectionItemConditionOutput> _ConditionOutputs;
        [DataMember(Name = "id")]
        public int Id { get; set; }
        [DataMember(Name = "result")]
        public string Result { get; set; }
        public IReadOnlyList<ITaskInspectionItemConditionOutput> ConditionOutputs
        {
            get => _ConditionOutputs;
            set => _ConditionOutputs = value?.ToList();
        }
    }
}
