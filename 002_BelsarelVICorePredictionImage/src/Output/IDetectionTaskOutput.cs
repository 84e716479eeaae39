/*
 * Holds a detection task's output as a list of region outputs.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IDetectionTaskOutput : ITaskOutput
{
	IList<IDetectionRegionOutput> Regions { get; }
}
