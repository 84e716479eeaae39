/*
 * Declares a luminance classification for one class name, run on an image with a classifier
 * histogram and an optional mask image.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;

public interface ILuminanceClassification
{
	string ClassName { get; }

	void Process(IImage image, ClassifierHistogram classifierHistogram, IImage maskImage = null);
}
