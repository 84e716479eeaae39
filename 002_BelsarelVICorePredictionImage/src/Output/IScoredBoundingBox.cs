/*
 * Extends a bounding box with a numeric score.
 */
using Belsarel.VI.Core.Data;
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IScoredBoundingBox : IBoundingBox
{
	double Score { get; }
}
