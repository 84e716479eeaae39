/*
 * Round-trip checks for stored annotation and prediction data: a segmentation mask saved as PNG
 * and reloaded, prediction information saved to JSON and loaded back, and a text-detection
 * prediction rebuilt from its stored strings. Each test builds its data in memory, stores it,
 * restores it and compares the restored values with the originals. The first two work in their own
 * TempFolder; the third stays in memory.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image.Output;
using OpenCvSharp;

namespace Belsarel.VI.App.Common.Tests
{
    public class AnnotationPredictionTests
    {
        [Fact]
        public void SegmentationAnnotationFileRoundTrips()
        {
            using var temp = new TempFolder();
            var maskPath = temp.File("mask.png");
            // A 16x16 black mask with a filled white 4x4 square at (4,4); thickness -1 makes
            // Cv2.Rectangle fill the shape.
            using (var mat = new Mat(16, 16, MatType.CV_8UC1, Scalar.All(0)))
            {
                Cv2.Rectangle(mat, new Rect(4, 4, 4, 4), Scalar.All(255), -1);
                Cv2.ImWrite(maskPath, mat);
            }

            using var annotation = new SegmentationAnnotationData { DetectStatus = DetectStatus.Detect, AnnotationImage = new OpenCvImage(maskPath) };
            // The mask is saved through the annotation's image and read back from the new file, so
            // its marked region must survive a save and reload.
            annotation.AnnotationImage.SaveImage(temp.File("saved.png"));
            using var loaded = new SegmentationAnnotationData { DetectStatus = DetectStatus.Detect, AnnotationImage = new OpenCvImage(temp.File("saved.png")) };
            // A blank 16x16 mask from GetNullAnnotationImage, expected below to be untrainable
            // even though DetectStatus is Detect.
            using var empty = new SegmentationAnnotationData { DetectStatus = DetectStatus.Detect, AnnotationImage = SegmentationAnnotationData.GetNullAnnotationImage(new System.Drawing.Size(16, 16)) };

            Assert.True(loaded.HasAnnotationImageRegion);
            Assert.True(loaded.IsTrainable);
            Assert.False(empty.IsTrainable);
        }

        [Fact]
        public void PredictionInformationFileRoundTrips()
        {
            using var temp = new TempFolder();
            var task = new TaskData { Name = "Sort", TaskType = TaskType.Classification };
            task.AppendClass(new ClassData("OK", Color.Lime));
            var counts = new Dictionary<string, int> { ["OK"] = 3 };
            // The training information gets the task, a count of 3 for OK, one training image name
            // and the arguments 64 and 48; the list of predicted images is empty.
            var information = new PredictionInformation(new TrainingInformation(task, counts, new[] { "a.png" }, 64, 48), new List<IDatasetImage>())
            {
                TrainingDeviceName = "CPU",
            };

            // Saved under a prediction subfolder of the temp folder, then loaded from the same
            // path.
            information.SaveJson(temp.File("prediction/info.json"));
            var loaded = PredictionInformation.LoadJson(temp.File("prediction/info.json"));

            Assert.Equal("CPU", loaded.TrainingDeviceName);
            // The predicted time must come back exactly equal, not just close.
            Assert.Equal(information.PredictedTime, loaded.PredictedTime);
            Assert.Equal("Sort", loaded.TaskData.Name);
            Assert.Equal(TrainingDatasetStatus.Trainable, loaded.TrainingInformation.TrainingDatasetStatus);
            Assert.Equal(new[] { "a.png" }, loaded.TrainingInformation.TrainingImageNames);
            // Loading a file that does not exist gives null rather than throwing.
            Assert.Null(PredictionInformation.LoadJson(temp.File("missing.json")));
        }

        [Fact]
        public void TextDetectionPredictionRestoredFromItsJsonNeedsNoReprediction()
        {
            var task = new TaskData { Name = "Read", TaskType = TaskType.TextDetection };
            var roi = new BoundingBox(new Rectangle(0, 0, 32, 16));
            var region = new TextDetectionRegionOutput { ROI = roi };
            region.Items.Add(new ScoredTextBoundingBox { Text = "AB12", Rect = new Rectangle(2, 2, 20, 10) });
            var output = new TextDetectionTaskOutput();
            output.Regions.Add(region);
            // A zeroed 32x16 single-channel image stands as the preprocessed image whose hash is
            // compared.
            using var image = OpenCvImage.CreateZeroedImage(new System.Drawing.Size(32, 16), 1);

            // The hash is recorded with a null mask; the restored data is built from the five
            // stored strings alone, as a load from saved JSON would.
            var saved = new TextDetectionPredictionData(output, task, new[] { roi });
            saved.UpdatePreprocessedImageHash(image, null);
            var restored = new TextDetectionPredictionData(saved.PreprocessedImageHash, saved.MaskImageHash, saved.TaskSettingsJson, saved.ResultJson, saved.TargetROIsJson);

            Assert.Equal("AB12", restored.Regions.Single().Items.Single().Text);
            // The same image, no mask, the same task and the same ROIs need no reprediction.
            Assert.False(restored.NeedsReprediction(image, null, task, new[] { roi }));
            task.IsGrayscale = true;
            // Turning on grayscale in the task alone must call for reprediction, so the stored
            // task settings take part in the check.
            Assert.True(restored.NeedsReprediction(image, null, task, new[] { roi }));
        }
    }
}
