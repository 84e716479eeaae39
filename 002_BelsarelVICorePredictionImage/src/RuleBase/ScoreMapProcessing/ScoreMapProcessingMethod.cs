namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;

/// <summary>
/// Resize is 17 here but 9 in ImageProcessingMethod.
/// </summary>
public enum ScoreMapProcessingMethod
{
	Input,
	Gaussian,
	Median,
	Mean,
	Bilateral,
	Sobel,
	Laplacian,
	Prewitt,
	Dilate,
	Erode,
	Opening,
	Closing,
	Binarization,
	BinarizationAdaptive,
	WaterShed,
	Blob,
	Fill,
	Resize,
	None = Input
}
