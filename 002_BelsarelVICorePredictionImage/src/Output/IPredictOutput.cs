/*
 * Holds one prediction's input height and width, the output of each task, and its start and end
 * times.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IPredictOutput
{
	int InputHeight { get; }

	int InputWidth { get; }

	IReadOnlyList<ITaskOutput> TaskOutputs { get; }

	DateTime StartTime { get; }

	DateTime EndTime { get; }
}
