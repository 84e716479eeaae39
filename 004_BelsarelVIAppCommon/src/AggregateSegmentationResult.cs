/*
 * Compares a segmentation score map with an annotation image region by region. It counts annotated
 * regions that were hit, annotated regions that were missed, and predicted regions left unmatched.
 * GetAggregateSegmentationResult binarizes both images at one threshold and checks each annotated
 * blob against the predicted pixels not yet claimed, then stores the counts. MyJudgmentType maps
 * those counts to one judgment on every read. The same threshold is also passed as the level for
 * blob extraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common
{
    public class AggregateSegmentationResult
    {
        private double _score;

        public enum JudgmentType
        {
            NoAnnotation,
            Detected,
            OverDetected,
            PartOfCorrectDetected,
            NotDetected,
            CorrectNotDetected,
            FalseOverDetected,
            PartOfCorrectOverAndNotDetected
        }

        public bool HasAnnotation { get; private set; }

        public int AnnotationRegionCount { get; private set; }
        public int CorrectRegionCount { get; private set; }
        public int OverDetectedRegionCount { get; set; }
        public int NotDetectedRegionCount { get; set; }

        private double score
        {
            get => this._score;
            set => this._score = value;
        }

        /// <summary>
        /// With annotations present, the loop body returns on its first pass, so it only acts as a
        /// test that AnnotationRegionCount is above zero. For example, 3 annotated, 1 missed and 2
        /// leftover regions give PartOfCorrectOverAndNotDetected, while 3, 0 and 0 give Detected.
        /// </summary>
        public JudgmentType MyJudgmentType
        {
            get
            {
                if (this.HasAnnotation)
                {
                    for (int anomalyRegionCount = this.AnnotationRegionCount; anomalyRegionCount > 0; --anomalyRegionCount)
                    {
                        if (this.OverDetectedRegionCount == 0)
                        {
                            return (this.NotDetectedRegionCount == 0) ? JudgmentType.Detected :
                                       (this.NotDetectedRegionCount == this.AnnotationRegionCount) ? JudgmentType.NotDetected :
                                           JudgmentType.PartOfCorrectDetected;
                        }

                        if (this.NotDetectedRegionCount == 0)
                        {
                            return JudgmentType.OverDetected;
                        }
                        else if (this.NotDetectedRegionCount == this.AnnotationRegionCount)
                        {
                            return JudgmentType.FalseOverDetected;
                        }
                        else
                        {
                            return JudgmentType.PartOfCorrectOverAndNotDetected;
                        }
                    }

                    // An annotation with no regions judges CorrectNotDetected when nothing was
                    // predicted, and FalseOverDetected otherwise.
                    return (this.OverDetectedRegionCount == 0) ? JudgmentType.CorrectNotDetected : JudgmentType.FalseOverDetected;

                }

                return JudgmentType.NoAnnotation;
            }
        }

        public AggregateSegmentationResult()
        {
        }

        public static AggregateSegmentationResult GetAggregateSegmentationResult(IImage annotationImage, IImage scoremap, double score = 0.5)
        {
            // A null score map yields null, not an empty result.
            if (scoremap is null)
            {
                return null;
            }

            AggregateSegmentationResult result = new AggregateSegmentationResult
            {
                score = score,
            };

            IImage annoBinImage = null;
            IImage scoreBinImage = null;
            IImage remining = null;
            try
            {
                scoreBinImage = scoremap.CreateThresholdedImage(result.score);

                remining = scoreBinImage.Clone();
                // These blobs are only used when there is no annotation image; in that case every
                // predicted region counts as over-detected.
                var overDetectBlobs = scoreBinImage.GetConnectedComponetBlobs(result.score);
                if (annotationImage != null)
                {
                    result.HasAnnotation = true;
                    annoBinImage = annotationImage.CreateThresholdedImage(result.score);

                    IList<IBlob> annoblobs = annoBinImage.GetConnectedComponetBlobs(result.score);
                    result.AnnotationRegionCount = annoblobs.Count;

                    int correctDetectAnomalyRegionCount = 0;
                    int notDetectAnomalyRegionCount = 0;
                    foreach (IBlob anno in annoblobs)
                    {
                        // Each annotated blob is masked alone and ANDed with the predicted pixels
                        // not yet claimed by an earlier blob; a non-zero maximum means the region
                        // was hit.
                        using (IImage zeroImage = anno.GetBlobImage(annoBinImage))
                        {
                            zeroImage.BitwiseAnd(remining);
                            if (zeroImage.Max() > 0)
                            {
                                ++correctDetectAnomalyRegionCount;

                                // The dilation size is 1.5 times the blob's smaller side,
                                // truncated, so a 7 by 9 blob gives 10. This way predicted pixels
                                // just around a hit region are claimed too and are not counted
                                // later as over-detection.
                                int morphSize = (int)(Math.Min(anno.Width, anno.Height) * 1.5);

                                zeroImage.Morphology(MorphologyType.Dilate, morphSize, KernelShape.Ellipse, true);

                                // The previous remaining image is disposed only after the
                                // subtraction has produced its replacement. Because claimed pixels
                                // are removed, a later annotated blob whose only overlap was
                                // already claimed counts as not detected.
                                var oldRemining = remining;
                                remining = remining.CreateSubtractImage(zeroImage);
                                oldRemining.Dispose();
                            }
                            else
                            {
                                ++notDetectAnomalyRegionCount;
                            }
                        }
                    }

                    // Predicted components still unclaimed after all annotated blobs are the
                    // over-detected regions.
                    var leftoverBlobs = remining.GetConnectedComponetBlobs(result.score);
                    result.OverDetectedRegionCount = leftoverBlobs.Count;
                    result.CorrectRegionCount = correctDetectAnomalyRegionCount;
                    result.NotDetectedRegionCount = notDetectAnomalyRegionCount;
                }
                else
                {
                    result.HasAnnotation = false;
                    result.OverDetectedRegionCount = overDetectBlobs.Count;
                }
            }
            finally
            {
                // Only images created here are disposed; annotationImage and scoremap stay owned
                // by the caller.
                if (annoBinImage != null)
                {
                    annoBinImage.Dispose();
                }
                if (scoreBinImage != null)
                {
                    scoreBinImage.Dispose();
                }
                if (remining != null)
                {
                    remining.Dispose();
                }
            }
            return result;
        }
    }
}
