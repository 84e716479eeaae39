/*
 * Declares a disposable processing task that has a name and child tasks. It is initialized from a
 * runtime file path and warmed up by channel count. It then turns image buffers into a list of new
 * buffers, given the original image and a list for task outputs.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Data;
namespace Belsarel.VI.Core.Prediction.Image;

public interface IImageProcessingTask : System.IDisposable
{
	string Name { get; }

	IList<ImageProcessingTask> Children { get; }

	void Initialize(string runtimeFilePath, string device = "", string pythonPath = null);

	/// <summary>
	/// The preprocessed buffers are optional and default to null.
	/// </summary>
	IList<ProcessingImageBuffer> Process(IImage originalImage, IReadOnlyList<ProcessingImageBuffer> imageBuffers, IList<ITaskOutput> taskOutputs, List<ProcessingImageBuffer> preprocessingImageBuffers = null);

	void Warmup(int imageChannelNum);
}
