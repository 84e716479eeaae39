/*
 * Holds a segmentation prediction: the path of a score-map image on disk and the highest score
 * found in it, scaled to the range 0 to 1. The score map is loaded fresh each time it is needed.
 * ConsiderProcessingParameters applies the threshold and minimum blob area to a loaded copy and
 * recomputes MaxScore from that copy. GetBlobs returns connected regions found in a clone, so the
 * caller's image is not altered.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using System;
using System.Collections.Generic;
using System.IO;

namespace Belsarel.VI.App.Common
{
    public class SegmentationPredictionData : PredictionData
    {
        public double MaxScore { get; set; }

        public string ScoreMapImageFileName => Path.GetFileName(ScoreMapImageFilePath);

        public string ScoreMapImageFilePath { get; private set; }



        public SegmentationPredictionData(string scoreMapImageFilePath)
        {
            PredictionType = TaskType.Segmentation;

            ScoreMapImageFilePath = scoreMapImageFilePath ?? throw new ArgumentNullException(nameof(scoreMapImageFilePath));
        }



        /// <summary>
        /// Each call loads a new image, which the caller must dispose.
        /// </summary>
        public IImage LoadScoreMapImage()
        {
            return new OpenCvImage(ScoreMapImageFilePath);
        }

        public void ConsiderProcessingParameters(SegmentationProcessingParameters processingParameters)
        {
            if (null == processingParameters) throw new ArgumentNullException(nameof(processingParameters));

            using (var scoreMapImage = LoadScoreMapImage())
            {
                // The threshold is applied before the maximum is taken, so MaxScore comes from the
                // thresholded image.
                scoreMapImage.ThresholdBlob(processingParameters.Threshold, minAreaThreshold: processingParameters.MinAreaThreshold);

                UpdateMaxScore(scoreMapImage);
            }
        }

        public static IList<IBlob> GetBlobs(IImage targetScoreMap, SegmentationProcessingParameters processingParameters)
        {
            if (null == targetScoreMap) throw new ArgumentNullException(nameof(targetScoreMap));

            if (null == processingParameters) throw new ArgumentNullException(nameof(processingParameters));

            // return the blobs from the image
            IList<IBlob> blobs = new List<IBlob>();

            using (var roiScoreMapImage = targetScoreMap.Clone())
            {
                // thresholding
                if (processingParameters.MinAreaThreshold > 0)
                    roiScoreMapImage.ThresholdBlob(processingParameters.Threshold, minAreaThreshold: processingParameters.MinAreaThreshold);

                // analysis image (blob detect)
                blobs = roiScoreMapImage.GetConnectedComponetBlobs(processingParameters.Threshold);
            }

            return blobs;
        }

        public void UpdateMaxScore(IImage scoreMap)
        {
            // Divides by 255, so a peak pixel of 204 gives 0.8; a null map resets the score to 0.
            MaxScore = (null != scoreMap) ? (scoreMap.Max() / 255.0) : 0.0;
        }
    }
}
