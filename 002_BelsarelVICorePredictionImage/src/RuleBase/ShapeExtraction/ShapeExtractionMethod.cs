namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;

/// <summary>
/// InputContour is value 0; LineSlope, the last member, is 11.
/// </summary>
public enum ShapeExtractionMethod
{
	InputContour,
	Area,
	ContourLength,
	Holes,
	Roundness,
	Circularity,
	Linearity,
	ConvexHull,
	LineLength,
	PolygonApproximation,
	FarthestDistance,
	LineSlope,
	None = InputContour
}
