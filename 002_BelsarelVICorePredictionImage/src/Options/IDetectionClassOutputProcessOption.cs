/*
 * Adds an optional threshold and minimum size to a detection class option; null leaves each unset.
 */
namespace Belsarel.VI.Core.Prediction.Image.Options;

public interface IDetectionClassOutputProcessOption : IClassOutputProcessOption
{
	double? Threshold { get; }

	int? MinimumSize { get; }
}
