/*
 * Gives the optional settings for processing one segmentation class: process type, threshold
 * bounds and labels, minimum total area and size, and line connection range and angle.
 */
namespace Belsarel.VI.Core.Prediction.Image.Options;

public interface ISegmentationClassOutputProcessOption : IClassOutputProcessOption
{
	SegmentationTaskOutputProcessType? Type { get; }

	IThreshold Threshold { get; }

	IThresholdLabel ThresholdLabel { get; }

	int? MinimumTotalArea { get; }

	int? MinimumSize { get; set; }

	int? ConnectLineRange { get; }

	int? ConnectLineAngle { get; }
}
