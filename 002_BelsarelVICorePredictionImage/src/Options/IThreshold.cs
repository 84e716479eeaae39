/*
 * Holds an upper and a lower numeric bound for thresholding.
 */
namespace Belsarel.VI.Core.Prediction.Image.Options;

public interface IThreshold
{
	double Upper { get; }

	double Lower { get; }
}
