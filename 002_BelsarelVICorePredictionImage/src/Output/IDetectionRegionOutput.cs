/*
 * Holds the detection output of each class for one region.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IDetectionRegionOutput : IRegionOutput
{
	IList<IDetectionClassOutput> Classes { get; }
}
