/*
 * Declares one condition of an inspection item: an id, a logical operator, and an evaluation of a
 * task output into a condition output.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.Core.Prediction.Image.Inspection;

public interface ITaskInspectionItemCondition
{
	int Id { get; set; }

	LogicalOperator LogicalOperator { get; set; }

	ITaskInspectionItemConditionOutput Evaluate(ITaskOutput taskOutput);
}
