/*
 * Adds, for one segmentation task, the target class names and per-class options keyed by class
 * name.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Options;

public interface ISegmentationTaskOutputProcessOption : ITaskOutputProcessOption
{
	IReadOnlyList<string> TargetClassNames { get; }

	IReadOnlyDictionary<string, ISegmentationClassOutputProcessOption> Classes { get; }
}
