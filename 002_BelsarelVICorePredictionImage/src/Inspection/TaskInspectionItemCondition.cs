/*
 * Base for inspection conditions: it holds the serialized id and the logical operator that
 * TaskInspectionItem reads when combining results, while subclasses supply Evaluate.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Output;

using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Inspection
{
    [DataContract]
    public abstract class TaskInspectionItemCondition : ITaskInspectionItemCondition
    {
        [DataMember(Name = "id")]
        public int Id { get; set; } = -1;

        [DataMember(Name = "logicalOperator")]
        public LogicalOperator LogicalOperator { get; set; }

        public abstract ITaskInspectionItemConditionOutput Evaluate(ITaskOutput taskOutput);
    }
}
