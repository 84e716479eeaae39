/*
 * Holds a segmentation task's region outputs, its width and height, and a read-only list of merged
 * class outputs.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface ISegmentationTaskOutput : ITaskOutput
{
	IList<ISegmentationRegionOutput> Regions { get; }

	int Width { get; }

	int Height { get; }

	IReadOnlyList<ISegmentationClassOutput> MergedOutputs { get; }
}
