/*
 * Tests the classification CSV export by passing in-memory dataset images to
 * AggregateResultProvider.ExportClassificationCsvAsync and reading the written file back line by
 * line with UTF-8. SampleDatasetImage sets only file name, comment, annotation and prediction; its
 * other members return null or a fixed task type, and its image-creating methods throw
 * NotSupportedException. Each test makes its own TempFolder and header labels, so the tests share
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;

namespace Belsarel.VI.App.Common.Tests
{
    /// <summary>A dataset image as the CSV export reads it: name, comment, annotation, prediction.</summary>
    public class SampleDatasetImage : IDatasetImage
    {
        public string FileName { get; set; }
        public string Comment { get; set; }
        public bool HasComment => !string.IsNullOrEmpty(Comment);
        public string ImageFilePath => null;
        public string ThumbnailImageFilePath => null;
        public string SubImageFilePath => null;
        public BoundingBox SubImagePosition => null;
        public event EventHandler SubImageUpdated { add { } remove { } }
        public TaskData TaskData => null;
        public TaskType TaskType => TaskType.Classification;
        public IAnnotationData AnnotationData { get; set; }
        public IPredictionData PredictionData { get; set; }
        public IReadOnlyList<IBoundingBox> ROIs => null;
        public Masker Masker => null;
        public IImage LoadImage() => throw new NotSupportedException();
        public IImage CreateMaskImage() => throw new NotSupportedException();
        public IImage CreateProcessedImage() => throw new NotSupportedException();
        public List<ProcessingImageBuffer> CreateInputImageBuffers(bool excludeSelfPreprocess = false, bool excludeSelfProcessing = false) => throw new NotSupportedException();
        public void Dispose() { }
    }

    public class AggregateResultTests
    {
        /// <summary>
        /// Builds a region prediction whose score map holds just the best class, so the class and
        /// score in the map match BestClassName and BestScore.
        /// </summary>
        private static ClassificationRegionPredictionData Region(BoundingBox roi, string best, double score)
            => new ClassificationRegionPredictionData { ROI = roi, BestClassName = best, BestScore = score, ClassScores = new Dictionary<string, double> { [best] = score } };

        [Fact]
        public async Task ClassificationCsvHasOneRowPerPredictedRegion()
        {
            using var temp = new TempFolder();
            // Left and right sit side by side on one row; other lies away from both, and no
            // annotation box falls inside it.
            var left = new BoundingBox(new Rectangle(0, 0, 10, 10));
            var right = new BoundingBox(new Rectangle(20, 0, 10, 10));
            var other = new BoundingBox(new Rectangle(50, 50, 10, 10));
            var annotation = new ClassificationAnnotationData { IsTrain = true };
            // Each annotation box lies inside one region: (1,1,8,8) in left's (0,0,10,10) and
            // (21,1,8,8) in right's (20,0,10,10), and the expected rows pair them that way.
            annotation.Classes.Add(new BoundingBox(new Rectangle(1, 1, 8, 8)), new ClassData("OK"));
            annotation.Classes.Add(new BoundingBox(new Rectangle(21, 1, 8, 8)), new ClassData("NG"));
            // Left predicts OK as annotated, right predicts OK against an NG annotation, and other
            // predicts NG with nothing annotated; the expected rows judge these Correct, Incorrect
            // and NoAnnotation.
            var prediction = new ClassificationPredictionData(new List<ClassificationRegionPredictionData>
            {
                Region(left, "OK", 0.9), Region(right, "OK", 0.6), Region(other, "NG", 0.8),
            });
            var images = new List<IDatasetImage>
            {
                new SampleDatasetImage { FileName = "a.png", Comment = "scratch", AnnotationData = annotation, PredictionData = prediction },
            };
            var header = new AggregateClassificationResultHeader
            {
                FileName = "File", Region = "Region", IsTrain = "Train", JudgmentHeader = "Judgment",
                AnnotationClassName = "Annotation", PredictionClassName = "Prediction", PredictionClassScore = "Score", ImageComment = "Comment",
            };

            // The target name ends in .xlsx, yet the assertion below expects the returned path to
            // be the same file name with .csv.
            var csvPath = await AggregateResultProvider.ExportClassificationCsvAsync(images, header, temp.File("out/result.xlsx"));

            Assert.Equal(temp.File("out/result.csv"), csvPath);
            // Rows follow the order of the prediction's regions; IsTrain prints as True, the image
            // comment repeats on every row, and the NoAnnotation row leaves the annotation column
            // empty.
            Assert.Equal(new[]
            {
                "File,Region,Train,Judgment,Annotation,Prediction,Score,Comment",
                $"a.png,{left.ToStringRegion()},True,Correct,OK,OK,0.9,scratch",
                $"a.png,{right.ToStringRegion()},True,Incorrect,NG,OK,0.6,scratch",
                $"a.png,{other.ToStringRegion()},True,NoAnnotation,,NG,0.8,scratch",
            }, File.ReadAllLines(csvPath, Encoding.UTF8));
        }

        [Fact]
        public async Task ClassificationCsvSkipsAnImageNotPredictedYet()
        {
            using var temp = new TempFolder();
            // The image has an annotation but no PredictionData, so it stands for an image not yet
            // predicted.
            var images = new List<IDatasetImage>
            {
                new SampleDatasetImage { FileName = "new.png", AnnotationData = new ClassificationAnnotationData() },
            };
            var header = new AggregateClassificationResultHeader
            {
                FileName = "File", Region = "Region", IsTrain = "Train", JudgmentHeader = "Judgment",
                AnnotationClassName = "Annotation", PredictionClassName = "Prediction", PredictionClassScore = "Score", ImageComment = "Comment",
            };

            var csvPath = await AggregateResultProvider.ExportClassificationCsvAsync(images, header, temp.File("result.csv"));

            // With no predicted image, only the header line is written.
            Assert.Equal(new[] { "File,Region,Train,Judgment,Annotation,Prediction,Score,Comment" }, File.ReadAllLines(csvPath, Encoding.UTF8));
        }
    }
}
