/*
 * Declares a crop step of a given crop type with an optional maximum area crop size. It turns one
 * buffer into a list of buffers, also using the original image.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Data;
namespace Belsarel.VI.Core.Prediction.Image.Preprocessing;

public interface ICropProcessor
{
	CropType CropType { get; }

	System.Drawing.Size? MaxAreaCropSize { get; }

	IList<ProcessingImageBuffer> Process(IImage originalImage, ProcessingImageBuffer imageBuffer);
}
