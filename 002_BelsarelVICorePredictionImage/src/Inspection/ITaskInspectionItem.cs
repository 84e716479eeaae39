/*
 * Declares one inspection rule with an id, an enabled flag and a matched value. It holds an
 * ordered list of conditions that can be appended, removed, or moved up or down.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Output;
namespace Belsarel.VI.Core.Prediction.Image.Inspection;

public interface ITaskInspectionItem
{
	int Id { get; set; }

	bool IsEnabled { get; set; }

	string MatchedValue { get; set; }

	IReadOnlyList<ITaskInspectionItemCondition> Conditions { get; }

	/// <summary>
	/// Takes a default result string along with the task output it evaluates.
	/// </summary>
	ITaskInspectionItemOutput Evaluate(ITaskOutput taskOutput, string defaultResult);

	void AppendCondition(ITaskInspectionItemCondition condition);

	void RemoveCondition(ITaskInspectionItemCondition condition);

	void UpCondition(ITaskInspectionItemCondition condition);

	void DownCondition(ITaskInspectionItemCondition condition);
}
