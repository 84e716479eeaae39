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
	ContourFixedRect,
	// ROI shapes the ROI editor of the components (015) switches on; no processor here stands for them.
	BoundingBox = 100,
	Padding = 101,
	Stretch = 102,
	ImageSize = 103,
	WithoutCrop = 104,
	Crop = 105,
	// Names the task editors of the components (015) use for the processor crop types above.
	ManualRect = FixedRect,
	NextLayerRect = SegmentedRect,
	NextLayerAutoRect = SegmentedAutoRect,
	CropContourSquareImage = ContourFixedRect,
	Segmentation = SegmentedRect,
	Classification = SegmentedAutoRect,
	Specified = None,
	Contour = ContourFixedRect,
}
