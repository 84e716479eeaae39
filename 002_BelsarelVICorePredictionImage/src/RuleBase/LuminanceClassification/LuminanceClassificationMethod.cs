namespace Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;

/// <summary>
/// Input is value 0 and the default; Grayscale is 1.
/// </summary>
public enum LuminanceClassificationMethod
{
	Input,
	Grayscale,
	RGB,
	HSV,
	None = Input,
	// Other names the components (015) use.
	GrayScale = Grayscale,
	Non = None,
}
