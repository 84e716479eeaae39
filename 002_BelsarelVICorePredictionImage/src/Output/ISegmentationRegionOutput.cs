/*
 * Holds the segmentation output of each class for one region.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface ISegmentationRegionOutput : IRegionOutput
{
	IList<ISegmentationClassOutput> Classes { get; }
}
