/*
 * Holds the extracted blobs and contour outputs for one region as mutable lists.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Data;
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IShapeExtractionRegionOutput : IRegionOutput
{
	List<IBlob> Blobs { get; }

	List<ContourOutput> ContourOutputs { get; }
}
