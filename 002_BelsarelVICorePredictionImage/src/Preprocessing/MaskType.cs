namespace Belsarel.VI.Core.Prediction.Image.Preprocessing;

/// <summary>
/// Segmented is the default value 0; Fixed is 2.
/// </summary>
public enum MaskType
{
	Segmented,
	SegmentedInverse,
	Fixed,
	AddFixedMask = Fixed,
	// The task graph (015) keeps this mask behind raw and classification inputs, where the editor offers only Fixed.
	MaskClassifiedRect = Fixed
}
