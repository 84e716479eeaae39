using System;
using System.Collections.Generic;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// データセットの画像一枚: its files, its task, and its annotation and prediction.
    /// </summary>
    public interface IDatasetImage : IDisposable
    {
        string FileName { get; }
        string Comment { get; }
        bool HasComment { get; }
        string ImageFilePath { get; }
        string ThumbnailImageFilePath { get; }
        string SubImageFilePath { get; }
        BoundingBox SubImagePosition { get; }
        event EventHandler SubImageUpdated;
        TaskData TaskData { get; }
        TaskType TaskType { get; }
        IAnnotationData AnnotationData { get; }
        IPredictionData PredictionData { get; }
        IReadOnlyList<IBoundingBox> ROIs { get; }
        Masker Masker { get; }
        IImage LoadImage();
        IImage CreateMaskImage();
        IImage CreateProcessedImage();
        List<ProcessingImageBuffer> CreateInputImageBuffers(bool excludeSelfPreprocess = false, bool excludeSelfProcessing = false);
    }
}
