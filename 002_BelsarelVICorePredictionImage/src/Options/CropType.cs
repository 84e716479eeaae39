/*
 * Lists the two crop kinds for output options: fixed or thresholded rectangle.
 */
namespace Belsarel.VI.Core.Prediction.Image.Options;

public enum CropType
{
	FixedRect,
	ThresholdedRect
}
