/*
 * Gives one classification class its score and a score map.
 */
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IClassificationClassOutput : IClassOutput
{
	double Score { get; }

	IScoreMap ScoreMap { get; }
}
