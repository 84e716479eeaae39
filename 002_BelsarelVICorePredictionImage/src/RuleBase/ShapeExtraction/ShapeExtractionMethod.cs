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
	None = InputContour,
	// Other names the components (015) use for the same methods.
	Polygon = PolygonApproximation,
	// Methods the components (015) name in their method texts; no processing here stands for them.
	BeadShape = 100,
	BlobExtraction = 101,
	ContourExtraction = 102,
	DiagonalShape = 103,
	FillExtraction = 104,
	IncresedLengthShape = 105,
	LineShape = 106,
	Noise = 107,
	NormalShape = 108,
	ParticleShape = 109,
	ReducedLengthShape = 110,
	ReinforcedShape = 111,
	Original = 112,
}
