/*
 * Holds the inspector that an inspection belongs to, its total result string, and the output of
 * each item.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.Inspection;
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface ITaskInspectionOutput
{
	ITaskInspector TaskInspector { get; }

	string TotalResult { get; }

	IReadOnlyList<ITaskInspectionItemOutput> ItemOutputs { get; }
}
