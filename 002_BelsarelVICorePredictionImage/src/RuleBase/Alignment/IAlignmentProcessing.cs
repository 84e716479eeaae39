/*
 * Declares an alignment step that takes an image and returns an image.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;

public interface IAlignmentProcessing
{
	IImage Process(IImage image);
}
