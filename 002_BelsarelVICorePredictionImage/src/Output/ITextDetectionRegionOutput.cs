/*
 * Holds the scored text boxes for one region.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface ITextDetectionRegionOutput : IRegionOutput
{
	IList<IScoredTextBoundingBox> Items { get; }
}
