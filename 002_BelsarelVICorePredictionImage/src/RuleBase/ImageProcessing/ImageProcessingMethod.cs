namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

/// <summary>
/// Sobel is 12 here but 5 in ScoreMapProcessingMethod, so never cast between the two enums.
/// </summary>
public enum ImageProcessingMethod
{
	Input,
	Gaussian,
	Median,
	Mean,
	Bilateral,
	Sharpness,
	ContrastSmoothing,
	Binarization,
	BinarizationAdaptive,
	Resize,
	Grayscale,
	Gamma,
	Sobel,
	Laplacian,
	Prewitt,
	Dilate,
	Erode,
	Opening,
	Closing,
	Blob,
	Fill,
	BrightnessAndContrast,
	None = Input
}
