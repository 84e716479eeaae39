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
	None = Input,
	// Methods the components (015) name in their method texts; no processing here stands for them.
	Normalize = 100,
	Threshold = 101,
	Blur = 102,
	Scharr = 103,
	MorphologyEx = 104,
	AdaptiveThreshold = 105,
	CannyEdgeDetection = 106,
	Hatch = 107,
	Negaposi = 108,
	Adaptive4 = 109,
	Adaptive8 = 110,
	K_Means = 111,
}
