/*
 * Declares a step that processes a score map, optionally together with an image.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;

public interface IScoreMapProcessing
{
	void Process(IImage scoreMap, IImage image = null);
}
