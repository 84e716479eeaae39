/*
 * Holds the classification output of each class for one region.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IClassificationRegionOutput : IRegionOutput
{
	IList<IClassificationClassOutput> Classes { get; }
}
