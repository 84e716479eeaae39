/*
 * Holds upper, lower and middle label strings that pair with a threshold.
 */
namespace Belsarel.VI.Core.Prediction.Image.Options;

public interface IThresholdLabel
{
	string Upper { get; }

	string Lower { get; }

	string Middle { get; }
}
