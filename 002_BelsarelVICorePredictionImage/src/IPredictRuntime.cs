/*
 * Declares a disposable runtime that exposes its processing tasks and predicts one image into a
 * single prediction output. It can optionally take preprocessed buffer lists keyed by string.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image;

public interface IPredictRuntime : IDisposable
{
	IReadOnlyList<ImageProcessingTask> Tasks { get; }

	IPredictOutput Predict(IImage image, Dictionary<string, List<ProcessingImageBuffer>> preprocessingImageDictionary = null);
}
