/*
 * Base for region outputs; it gives the region of interest as a bounding box.
 */
using Belsarel.VI.Core.Data;
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IRegionOutput
{
	IBoundingBox ROI { get; }
}
