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
	ShapeExtract = ShapeExtraction
}
