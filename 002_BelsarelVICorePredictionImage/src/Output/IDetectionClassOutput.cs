/*
 * Holds the scored bounding boxes detected for one class.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Data;
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IDetectionClassOutput : IClassOutput
{
	IList<IScoredBoundingBox> BoundingBoxes { get; }
}
