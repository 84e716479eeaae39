using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common.Components;

/// <summary>
/// Links one bounding-box region to its dataset image and computes statistics lazily, caching each
/// result in a nullable field. Score comes from segmentation or classification prediction data. The
/// area statistics and RegionCount come from MatchBlobs, the blobs larger than a threshold.
/// SetBlobs stores new blobs and clears the area caches, so the next read computes them again.
/// SelectAnnotationImageRequested lets a view ask for the image to be opened by file name.
/// </summary>
public class DatasetImageRegion
{
    private double? _score;

    private int? _maxArea;

    private int? _minArea;

    private int? _totalArea;

    private SegmentationProcessingParameters _segmentationProcessingParameters;

    private IReadOnlyList<IBlob> _matchBlobs;

    public event EventHandler<SelectImageEventArgs> SelectAnnotationImageRequested;

    public IBoundingBox Region { get; }

    public IDatasetImage DatasetImage { get; }

    public string ImagePath => DatasetImage?.ImageFilePath;

    public string FileName => DatasetImage?.FileName;

    public IPredictionData PredictionData => DatasetImage?.PredictionData;

    public IAnnotationData AnnotationData => DatasetImage?.AnnotationData;

    public double Score
    {
        get
        {
            if (_score.HasValue)
            {
                return _score.Value;
            }

            // For segmentation the image-wide MaxScore is used. For classification the score is
            // the BestScore of the prediction nearest to Region. Any other type, or no match,
            // becomes 0. The result is cached, and SetBlobs does not clear it.
            if (!(PredictionData is SegmentationPredictionData predictionData))
            {
                if (PredictionData is ClassificationPredictionData predictionData2)
                {
                    _score = predictionData2
                        .GetNearestClassificationRegionPredictionData(Region)?.BestScore;
                }
            }
            else
            {
                _score = predictionData.MaxScore;
            }

            _score ??= 0.0;

            return _score.Value;
        }
    }

    public int MaxArea
    {
        get
        {
            if (_maxArea.HasValue)
            {
                return _maxArea.Value;
            }

            // Example: blob areas 5, 12 and 30 with a threshold of 10 give matches 12 and 30. That
            // yields MaxArea 30, MinArea 12, TotalArea 42 and RegionCount 2. With no matches, all
            // three area values are 0.
            if (MatchBlobs?.Any() == true)
            {
                _maxArea = MatchBlobs.Max(blob => blob.Area);
            }
            else
            {
                _maxArea = 0;
            }

            return _maxArea.GetValueOrDefault();
        }
    }

    public int MinArea
    {
        get
        {
            if (_minArea.HasValue)
            {
                return _minArea.Value;
            }

            if (MatchBlobs?.Any() == true)
            {
                _minArea = MatchBlobs.Min(blob => blob.Area);
            }
            else
            {
                _minArea = 0;
            }

            return _minArea.GetValueOrDefault();
        }
    }

    public int TotalArea
    {
        get
        {
            if (_totalArea.HasValue)
            {
                return _totalArea.Value;
            }

            if (MatchBlobs?.Any() == true)
            {
                _totalArea = MatchBlobs.Sum(blob => blob.Area);
            }
            else
            {
                _totalArea = 0;
            }

            return _totalArea.GetValueOrDefault();
        }
    }

    public IReadOnlyList<IBlob> Blobs { get; private set; }

    /// <summary>
    /// Only blobs with Area strictly greater than MinAreaThreshold are kept, so a blob equal to the
    /// threshold is dropped. If Blobs is null, an empty list is cached until SetBlobs clears it.
    /// </summary>
    public IReadOnlyList<IBlob> MatchBlobs => _matchBlobs ??= Blobs?
        .Where(blob => blob.Area > _segmentationProcessingParameters.MinAreaThreshold)
        .ToList() ?? new List<IBlob>();

    /// <summary>
    /// Parameters must be non-null whenever blobs is non-empty, because the MatchBlobs filter reads
    /// the threshold from them. A null blobs list makes ToList throw.
    /// </summary>
    public void SetBlobs(IList<IBlob> blobs, SegmentationProcessingParameters segmentationProcessingParameters)
    {
        _segmentationProcessingParameters = segmentationProcessingParameters;

        // Clearing these caches makes the next reads recompute the statistics from the new blobs
        // and threshold.
        _matchBlobs = null;
        _maxArea = null;
        _minArea = null;
        _totalArea = null;

        // ToList builds a new list, so later changes to the caller's list do not reach Blobs.
        Blobs = blobs.ToList();
    }

    public int RegionCount => MatchBlobs?.Count ?? 0;

    public DatasetImageRegion(IDatasetImage datasetImage, IBoundingBox region)
    {
        Region = region;
        DatasetImage = datasetImage;
    }

    public void RequestSelectAnnotationImage()
    {
        // DatasetImage must be non-null here. Only the file name goes to subscribers.
        SelectAnnotationImageRequested?.Invoke(this, new SelectImageEventArgs(DatasetImage.FileName));
    }
}
