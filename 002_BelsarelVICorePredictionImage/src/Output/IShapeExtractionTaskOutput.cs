/*
 * Holds a shape extraction task's region outputs together with its width and height.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IShapeExtractionTaskOutput : ITaskOutput
{
	IList<IShapeExtractionRegionOutput> Regions { get; }

	int Width { get; }

	int Height { get; }
}
