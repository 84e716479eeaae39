/*
 * Declares an image processing step that works on one image and returns nothing.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

public interface IImageProcessing
{
	void Process(IImage image);
}
