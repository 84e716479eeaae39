namespace Belsarel.VI.Core.Prediction.Image.RuleBase;

/// <summary>
/// None is value 0, so unset entries read as None.
/// </summary>
public enum RuleBaseType
{
	None,
	ImageProcessing,
	ScoreMapProcessing,
	ShapeExtraction,
	Alignment,
	LuminanceClassification,
	ShapeExtract = ShapeExtraction,
	// A kind the components (015) name; no rule base here stands for it.
	ColorTransformation = 100,
}
