namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;

/// <summary>
/// Image is value 0 and the default; ScoreMap is 1.
/// </summary>
public enum InputContourType
{
	Image,
	ScoreMap,
	OriginalImage = Image,
	Binary = Image,
	// Other names the components (015) use.
	External = Image,
	Edge = ScoreMap,
}
