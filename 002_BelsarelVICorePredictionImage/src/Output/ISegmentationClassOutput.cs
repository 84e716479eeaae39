/*
 * Holds the score map produced for one segmentation class.
 */
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface ISegmentationClassOutput : IClassOutput
{
	IScoreMap ScoreMap { get; }
}
