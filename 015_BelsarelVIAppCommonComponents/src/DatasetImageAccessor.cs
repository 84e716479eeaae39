/*
 * Wraps an IDatasetImage for display and forwards most properties to it. The ?. operators let
 * these properties return null, false or default when no image is wrapped. That happens when the
 * file-name constructor is used, and then only FileName gives real data. The thumbnail is decoded
 * once and cached. Training prediction data is stored separately, with a flag that records that it
 * was supplied.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common.Components;

public class DatasetImageAccessor
{
    private BitmapSource _thumbnail;

    private string _fileName;

    private readonly IDatasetImage _datasetImage;

    public string ImageFilePath => _datasetImage?.ImageFilePath;

    public Size ImageSize
    {
        get
        {
            // The file is reopened on every read of this property. FileShare.Read lets other
            // readers keep the file open at the same time.
            using var fileStream = new FileStream(ImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // Passing false for validateImageData lets GDI+ read the dimensions without checking
            // the full image data.
            return Image.FromStream(fileStream, false, false).Size;
        }
    }

    /// <summary>
    /// File.Exists returns false for a null path, so an accessor with no wrapped image reports
    /// false.
    /// </summary>
    public bool LoadableImage => File.Exists(ImageFilePath);

    public string ThumbnailImageFilePath => _datasetImage?.ThumbnailImageFilePath;

    public BitmapSource ThumbnailImage
    {
        get
        {
            try
            {
                // A cached thumbnail is returned at once. When the file check fails, the result is
                // null unless a thumbnail was cached earlier.
                if (_thumbnail != null || !LoadableImage)
                {
                    return _thumbnail;
                }

                using var image = new OpenCvImage(ThumbnailImageFilePath);
                _thumbnail = BitmapSourceConverter.ToBitmapSource(image);
            }
            catch (Exception ex)
            {
                // A decode failure is logged rather than thrown, so the caller gets null and the
                // next read tries again.
                LogManager.Logger.Error(nameof(ThumbnailImage), ex);
            }

            return _thumbnail;
        }
    }

    /// <summary>
    /// A non-empty name given to the constructor takes precedence over the wrapped image's file
    /// name.
    /// </summary>
    public string FileName => string.IsNullOrEmpty(_fileName) ? _datasetImage?.FileName : _fileName;

    public string Comment => _datasetImage?.Comment;

    public bool HasComment => _datasetImage?.HasComment ?? false;

    public IReadOnlyList<IBoundingBox> ROIs => _datasetImage?.ROIs;

    public TaskData TaskData => _datasetImage?.TaskData;

    public TaskType TaskType => _datasetImage?.TaskType ?? default(TaskType);

    public IAnnotationData AnnotationData => _datasetImage?.AnnotationData;

    public bool IsUpdatedTrainingPredictionData { get; private set; }

    public IPredictionData TrainingPredictionData { get; private set; }

    public IPredictionData PredictionData => _datasetImage?.PredictionData;

    public DatasetImageAccessor(IDatasetImage datasetImage)
    {
        _datasetImage = datasetImage ?? throw new ArgumentNullException(nameof(datasetImage));
    }

    public void UpdateTrainingPredictionData(IPredictionData predictionData)
    {
        // The flag is set even when predictionData is null. This lets callers tell an explicit
        // update apart from no update.
        IsUpdatedTrainingPredictionData = true;
        TrainingPredictionData = predictionData;
    }

    public DatasetImageAccessor(string fileName)
    {
        _fileName = fileName;
    }
}
