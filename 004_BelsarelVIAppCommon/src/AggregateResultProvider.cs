/*
 * Writes aggregate inspection results for a set of dataset images to a CSV file, with one method
 * for segmentation and one for classification. Each method checks its arguments, turns the
 * requested path into a .csv path in the same folder, creating that folder, then writes on a
 * thread-pool task. It writes a caller-supplied header row, then one row per image (segmentation)
 * or per predicted region (classification). Row values come from AggregateSegmentationResult and
 * AggregateClassificationResult. Both return the written path, or null when a FileLoadException
 * occurs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text; 
using System.Threading.Tasks; 
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common
{
    public static class AggregateResultProvider
    {
        /// <summary>
        /// threshold is passed to the segmentation comparison as the level that binarizes both the
        /// score map and the annotation image.
        /// </summary>
        public static async Task<string> ExportSegmentationCsvAsync(IList<IDatasetImage> datasetImages, AggregateSegmentationResultHeader segmentationResultHeader, double threshold, string filePath)
        {
            if (segmentationResultHeader == null)
            {
                throw new ArgumentNullException(nameof(segmentationResultHeader));
            }

            if (datasetImages == null)
            {
                throw new ArgumentNullException(nameof(datasetImages));
            }

            string csvFilePath = null;

            try
            {
                string directoryPath = Path.GetDirectoryName(filePath);

                Directory.CreateDirectory(directoryPath);

                // Only the extension changes: a filePath of out/report.txt, or out/report with no
                // extension, gives out/report.csv.
                csvFilePath = Path.Combine(directoryPath, Path.GetFileNameWithoutExtension(filePath) + ".csv");

                await Task.Run(() =>
                {
                    // FileMode.Create truncates an existing file, and FileShare.Read lets other
                    // readers open it while it is written; UTF8Encoding(true) writes a byte order
                    // mark first.
                    using (FileStream stream = new FileStream(csvFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(true)))
                    {
                        // Fields are joined with plain commas, with no quoting or escaping, and
                        // this header order must match the per-image row order below.
                        writer
                            .WriteLine(
                            segmentationResultHeader.FileName + ","
                            + segmentationResultHeader.IsTrain + ","
                            + segmentationResultHeader.AnnotationDetectedStatus + ","
                            + segmentationResultHeader.JudgmentHeader + ","
                            + segmentationResultHeader.AnnotationRegionCount + ","
                                + segmentationResultHeader.CorrectRegionCount + ","
                                + segmentationResultHeader.OverDetectedRegionCount + ","
                                + segmentationResultHeader.NotDetectedRegionCount + ","
                                + segmentationResultHeader.ImageComment
                            );

                        foreach (IDatasetImage image in datasetImages)
                        {
                            // The casts assume segmentation data on every image. An exception from
                            // these casts or from opening the score map falls outside the inner
                            // try, so it ends the whole export instead of skipping one image.
                            var annotationData = ((SegmentationAnnotationData)image.AnnotationData);
                            // The annotation image is cloned, or left null when absent, which
                            // makes the result NoAnnotation; both images are disposed here after
                            // the row, since the aggregation does not dispose them.
                            using (var scoremap = new Core.Data.OpenCv.OpenCvImage(((SegmentationPredictionData)image.PredictionData).ScoreMapImageFilePath))
                            using (var anno = annotationData.AnnotationImage?.Clone())
                            {
                                try
                                {
                                    AggregateSegmentationResult result = AggregateSegmentationResult.GetAggregateSegmentationResult(anno, scoremap, threshold);

                                    writer
                                        .WriteLine(
                                        image.FileName + ","
                                        + annotationData.IsTrain + ","
                                        + annotationData.DetectStatus + ","
                                        + result.MyJudgmentType + ","
                                        + result.AnnotationRegionCount + ","
                                        + result.CorrectRegionCount + ","
                                        + result.OverDetectedRegionCount + ","
                                        + result.NotDetectedRegionCount + ","
                                        + image.Comment
                                        );
                                }
                                catch (Exception e)
                                {
                                    // A failure while aggregating or writing this image is logged
                                    // and its row skipped, and the export goes on with the next
                                    // image.
                                    LogManager.Logger.Error("CSV結果出力解析異常。", e);
                                }
                            }

                        }

                    }

                }).ConfigureAwait(true);
            }
            catch (FileLoadException e)
            {
                // Only FileLoadException becomes a null return; other exceptions, including those
                // from Directory.CreateDirectory, reach the caller.
                LogManager.Logger.Error("集計CSV出力失敗", e);
                return null;
            }

            return csvFilePath;
        }

        public static async Task<string> ExportClassificationCsvAsync(IList<IDatasetImage> datasetImages, AggregateClassificationResultHeader classificationResultHeader, string filePath)
        {
            if (classificationResultHeader == null)
            {
                throw new ArgumentNullException(nameof(classificationResultHeader));
            }

            if (datasetImages == null)
            {
                throw new ArgumentNullException(nameof(datasetImages));
            }

            string csvFilePath = null;

            try
            {
                string directoryPath = Path.GetDirectoryName(filePath);

                Directory.CreateDirectory(directoryPath);

                csvFilePath = Path.Combine(directoryPath, Path.GetFileNameWithoutExtension(filePath) + ".csv");

                await Task.Run(() =>
                {
                    using (FileStream stream = new FileStream(csvFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(true)))
                    {
                        // Header order here is FileName, Region, IsTrain, judgment, annotation
                        // class, prediction class, score and comment, matching each row written
                        // below.
                        writer
                            .WriteLine(
                            classificationResultHeader.FileName + ","
                            + classificationResultHeader.Region + ","
                            + classificationResultHeader.IsTrain + ","
                            + classificationResultHeader.JudgmentHeader + ","
                            + classificationResultHeader.AnnotationClassName + ","
                            + classificationResultHeader.PredictionClassName + ","
                            + classificationResultHeader.PredictionClassScore + ","
                            + classificationResultHeader.ImageComment
                            );

                        foreach (IDatasetImage image in datasetImages)
                        {
                            var annotationData = ((ClassificationAnnotationData)image.AnnotationData);
                            var predictionData = ((ClassificationPredictionData)image.PredictionData);

                            // Null results mean the image has no prediction data, so it adds no
                            // rows; an image with zero predicted regions adds none either.
                            var results = AggregateClassificationResult.GetAggregateAggregateClassificationResults(annotationData, predictionData);

                            if (results == null)
                            {
                                continue;
                            }

                            // Each predicted region gets one row. An unannotated region has an
                            // empty annotation column, because concatenating null yields an empty
                            // string.
                            foreach (AggregateClassificationResult result in results)
                            {
                                writer
                                    .WriteLine(
                                    image.FileName + ","
                                    + result.ROI.ToStringRegion() + ","
                                    + annotationData.IsTrain + ","
                                    + result.MyJudgmentType + ","
                                    + result.AnnotationClassName + ","
                                    + result.PredictionClassName + ","
                                    + result.PredictionClassScore + ","
                                    + image.Comment
                                    );

                            }
                        }
                    }

                }).ConfigureAwait(true);
            }
            catch (FileLoadException e)
            {
                LogManager.Logger.Error("集計CSV出力失敗", e);
                return null;
            }

            return csvFilePath;
        }

    }
}
