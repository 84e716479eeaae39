/*
 * Holds a classification task's output as a list of region outputs.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IClassificationTaskOutput : ITaskOutput
{
	IList<IClassificationRegionOutput> Regions { get; }
}
