/*
 * Declares an inspector with a default result and an ordered list of inspection items that can be
 * appended, removed or moved. It evaluates a task output into one inspection output.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.Core.Prediction.Image.Inspection;

public interface ITaskInspector
{
	/// <summary>
	/// Nullable, so the enabled state can be left unset.
	/// </summary>
	bool? IsEnabled { get; set; }

	string DefaultResult { get; set; }

	IReadOnlyList<ITaskInspectionItem> Items { get; }

	ITaskInspectionOutput Evaluate(ITaskOutput taskOutput);

	void AppendItem(ITaskInspectionItem item);

	void RemoveItem(ITaskInspectionItem item);

	void UpItem(ITaskInspectionItem item);

	void DownItem(ITaskInspectionItem item);
}
