/*
 * Base for every task output. It carries a name, a settable parent task name, child task names,
 * the task type, an inspection output and start and end times, plus a Revaluate call that takes no
 * arguments.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface ITaskOutput
{
	string Name { get; }

	string ParentTaskName { get; set; }

	IEnumerable<string> ChildTaskNames { get; }

	TaskType TaskType { get; }

	ITaskInspectionOutput InspectionOutput { get; }

	DateTime StartTime { get; }

	DateTime EndTime { get; }

	void Revaluate();
}
