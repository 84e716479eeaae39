/*
 * Groups the names of target tasks with the output processing options for each task.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Options;

public interface IOutputProcessOption
{
	IReadOnlyList<string> TargetTaskNames { get; }

	IReadOnlyList<ITaskOutputProcessOption> TaskOutputOptions { get; }
}
