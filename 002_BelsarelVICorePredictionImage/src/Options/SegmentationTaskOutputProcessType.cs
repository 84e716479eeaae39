/*
 * Lists how a segmentation class output is processed: default or linearization.
 */
namespace Belsarel.VI.Core.Prediction.Image.Options;

public enum SegmentationTaskOutputProcessType
{
	Default,
	Linearization
}
