namespace Belsarel.VI.Core.Prediction.Image.Preprocessing;

/// <summary>
/// None is value 4, not 0, so a default CropType is FixedRect.
/// </summary>
public enum CropType
{
	FixedRect,
	SegmentedRect,
	ClassifiedRect,
	SegmentedAutoRect,
	None,
	ContourFixedRect
}
