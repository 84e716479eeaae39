/*
 * Holds one inspection item's id, its string result, and the output of each condition.
 */
using System.Collections.Generic;
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface ITaskInspectionItemOutput
{
	int Id { get; }

	string Result { get; }

	IReadOnlyList<ITaskInspectionItemConditionOutput> ConditionOutputs { get; }
}
