/*
 * Covers the rule-based processing families: image processing, score-map processing, shape
 * extraction, luminance classification and alignment. Each test builds that family's data list, a
 * chain whose first entry is the Input method followed by processing steps, and runs it over an
 * image drawn with OpenCV. The checks are counts of non-zero pixels, channel counts, surviving
 * shapes or the best class score. One theory drives a RuleBaseTask directly to check how a
 * region's score map is cut to the original image's bounds.
 */
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using OpenCvSharp;

namespace Belsarel.VI.Core.Prediction.Image.Tests
{
    /// <summary>
    /// Each rule-based family runs a chain of its methods over a drawn image.
    /// </summary>
    public class RuleBaseTests
    {
        [Fact]
        public void ImageProcessing_ChainTurnsColourSquareIntoErodedBinary()
        {
            var dataList = new ImageProcessingDataList();
            dataList.Add(new ImageProcessingData(ImageProcessingMethod.Input, null, 0));
            dataList.Add(new ImageProcessingData(ImageProcessingMethod.Grayscale, new GrayscaleImageProcessing(GrayscaleType.NTSC), 0));
            dataList.Add(new ImageProcessingData(ImageProcessingMethod.Gaussian, new GaussianImageProcessing(3, 0), 0));
            dataList.Add(new ImageProcessingData(ImageProcessingMethod.Binarization, new BinarizationImageProcessing(0.5, false, false), 0));
            dataList.Add(new ImageProcessingData(ImageProcessingMethod.Erode, new ErodeImageProcessing(3, KernelShape.Rectangle), 0));

            // The white 20 x 20 square is expected to binarize back to 20 x 20 after the 3 x 3
            // blur. The 3 x 3 erosion then strips one pixel from each side, leaving 18 x 18 = 324
            // pixels.
            using (var image = TestImages.Make(64, 64, 3, mat => mat.Rectangle(new Rect(20, 20, 20, 20), Scalar.White, -1)))
            using (var output = (ImageProcessingOutputData)dataList.Process(new ImageProcessingInputData(image)))
            {
                Assert.Equal(1, output.Image.ChannelNum);
                Assert.Equal(18 * 18, TestImages.CountNonZero(output.Image));
                // The input still has three channels afterwards, so the chain is expected to work
                // on its own image and leave the caller's untouched.
                Assert.Equal(3, image.ChannelNum);
            }
        }

        [Theory]
        [InlineData(GrayscaleType.Avg, 110)]
        [InlineData(GrayscaleType.Max, 200)]
        [InlineData(GrayscaleType.Min, 40)]
        [InlineData(GrayscaleType.Val, 200)]
        [InlineData(GrayscaleType.ToLightness, 120)]
        public void ImageProcessing_GrayscaleCombinesTheChannels(GrayscaleType grayscaleType, double grey)
        {
            // Blue 40, green 200, red 90.
            using (var image = TestImages.Make(8, 8, 3, mat => mat.SetTo(new Scalar(40, 200, 90))))
            {
                // Unlike the chain, a single method's Process is expected to turn the given image
                // itself into one channel.
                new GrayscaleImageProcessing(grayscaleType).Process(image);

                Assert.Equal(1, image.ChannelNum);
                // Worked values for blue 40, green 200 and red 90: average (40 + 200 + 90) / 3 =
                // 110, maximum 200, minimum 40, HSV value (the maximum) 200, lightness (max + min)
                // / 2 = 120.
                Assert.Equal(grey, image.Max());
            }
        }

        [Fact]
        public void ScoreMapProcessing_WaterShedGrowsThePartAndBlobDropsTheSpeck()
        {
            var dataList = new ScoreMapProcessingDataList();
            dataList.Add(new ScoreMapProcessingData(ScoreMapProcessingMethod.Input, null, 0));
            dataList.Add(new ScoreMapProcessingData(ScoreMapProcessingMethod.WaterShed, new WaterShedScoreMapProcessing(0.8, 0.2), 0));
            // The watershed step runs first and the blob step works on its result.
            dataList.Add(new ScoreMapProcessingData(ScoreMapProcessingMethod.Blob, new BlobScoreMapProcessing(0, -1, 100, -1), 0));

            // The image shows a 30x30 part; the score map is sure of its 20x20 core only, unsure
            // of the rest of it, and has a small speck elsewhere.
            using (var image = TestImages.Make(64, 64, 3, mat => mat.Rectangle(new Rect(5, 5, 30, 30), Scalar.White, -1)))
            using (var scoreMap = TestImages.Make(64, 64, 1, mat =>
            {
                // The 128 band covers the whole 30 x 30 part, and the 255 core is drawn over its
                // centre afterwards.
                mat.Rectangle(new Rect(5, 5, 30, 30), Scalar.All(128), -1);
                mat.Rectangle(new Rect(10, 10, 20, 20), Scalar.All(255), -1);
                // The speck covers 5 x 5 = 25 pixels, and the test expects the blob step to remove
                // it.
                mat.Rectangle(new Rect(50, 50, 5, 5), Scalar.All(255), -1);
            }))
            {
                var output = (ScoreMapProcessingOutputData)dataList.Process(
                    new ScoreMapProcessingInputData(image, new Dictionary<string, IImage> { { "defect", scoreMap } }));

                var map = output.ScoreMaps["defect"];
                var count = TestImages.CountNonZero(map);
                // The range 27 * 27 = 729 to 30 * 30 = 900 lets the grown part miss some edge
                // pixels. The 400-pixel core alone, or the part plus the 25-pixel speck at full
                // size, would fall outside it.
                Assert.InRange(count, 27 * 27, 30 * 30);
                // The output is not in a using block, so its images are released here.
                output.Dispose();
            }
        }

        [Theory]
        // The 32-wide ROI starts at X 48 of a 64-wide image, so its right half lies outside.
        [InlineData(48, 0, 32, 64, 0.0, 16 * 64)]
        // The 32 x 32 ROI turned by 10 degrees lies wholly inside the image.
        [InlineData(16, 16, 32, 32, 10.0, 32 * 32)]
        public void ScoreMapTask_KeepsOnlyTheScoresOfARoiThatLieInsideTheImage(int x, int y, int width, int height, double angle, int kept)
        {
            var dataList = new ScoreMapProcessingDataList();
            dataList.Add(new ScoreMapProcessingData(ScoreMapProcessingMethod.Input, null, 0));
            // With only the Input entry, the score maps pass through unchanged, so any pixel lost
            // can only come from keeping the region inside the original image.
            var task = new RuleBaseTask(dataList, null, null, null, "score", null);

            using (var original = TestImages.Make(64, 64, 3))
            using (var roi = TestImages.Make(width, height, 3))
            using (var buffer = new ProcessingImageBuffer(roi, false)
            {
                BoundingBox = new BoundingBox { Rect = new System.Drawing.Rectangle(x, y, width, height), Angle = angle },
                Output = new ImageSegmenterOutput { ScoreMaps = new Dictionary<string, IImage> { { "defect", TestImages.Make(width, height, 1, background: 255) } } },
            })
            {
                // The region's map is all 255, so every non-zero pixel counted afterwards is one
                // the task kept.
                var buffers = task.Process(original, new List<ProcessingImageBuffer> { buffer }, new List<Output.ITaskOutput>());

                var map = ((ImageSegmenterOutput)Assert.Single(buffers).Output).ScoreMaps["defect"];
                Assert.Equal(kept, TestImages.CountNonZero(map));
                // Only the returned buffer is disposed here; the input buffer is released by its
                // using block.
                buffers[0].Dispose();
            }
        }

        [Fact]
        public void ShapeExtraction_AreaThenCircularityKeepsTheDisc()
        {
            // The three shapes cover about π·20² ≈ 1257, 5·5 = 25 and 100·6 = 600 pixels. The
            // bar's circularity 4πA/P² is about 4π·600/212² ≈ 0.17, against about 1 for the disc,
            // so only the disc is expected to pass both steps.
            var dataList = new ShapeExtractionDataList(InputContourType.Image, 0.5, false);
            dataList.Add(new ShapeExtractionData(ShapeExtractionMethod.InputContour, null, 0));
            dataList.Add(new ShapeExtractionData(ShapeExtractionMethod.Area, new AreaShapeExtraction(300, -1, false), 0));
            dataList.Add(new ShapeExtractionData(ShapeExtractionMethod.Circularity, new CircularityShapeExtraction(0.8, 1.2, false), 0));

            using (var image = TestImages.Make(128, 128, 1, mat =>
            {
                mat.Circle(new Point(40, 40), 20, Scalar.All(255), -1);
                mat.Rectangle(new Rect(90, 10, 5, 5), Scalar.All(255), -1);
                mat.Rectangle(new Rect(10, 100, 100, 6), Scalar.All(255), -1);
            }))
            {
                var input = dataList.CreateInputData(new ProcessingImageBuffer(image, false)
                {
                    BoundingBox = new BoundingBox { Rect = new System.Drawing.Rectangle(0, 0, 128, 128) },
                });
                var output = (ShapeExtractionOutputData)dataList.Process(input);

                // All three contours found are still listed, while ToBlobList is expected to yield
                // only the shape that passed the filters.
                Assert.Equal(3, output.ContourList.Contours.Count);
                var kept = Assert.Single(output.ContourList.ToBlobList());
                // The kept blob's centroid must lie within two pixels of the disc's centre at X
                // 40.
                Assert.InRange(kept.Centroid.X, 38, 42);
            }
        }

        [Theory]
        [InlineData(LuminanceClassificationMethod.Grayscale, 230, "bright")]
        [InlineData(LuminanceClassificationMethod.Grayscale, 30, "unknown")]
        [InlineData(LuminanceClassificationMethod.RGB, 230, "bright")]
        [InlineData(LuminanceClassificationMethod.HSV, 230, "bright")]
        public void LuminanceClassification_ScoresTheBrightClass(LuminanceClassificationMethod method, byte brightness, string best)
        {
            // On the 0 to 1 scale, brightness 230 is 230 / 255 ≈ 0.90 and inside 0.6 to 1.0, while
            // 30 / 255 ≈ 0.12 is outside it. For 30, the list's fallback name "unknown" is
            // expected to score highest instead.
            var bright = new HistogramRange(0.6, 1.0, false, 0.5);
            var any = new HistogramRange(0.0, 1.0, false, 0.0);
            ILuminanceClassification classification = method switch
            {
                LuminanceClassificationMethod.Grayscale => new GrayscaleLuminanceClassification(bright, "bright"),
                LuminanceClassificationMethod.RGB => new RGBLuminanceClassification(bright, bright, bright, "bright"),
                _ => new HSVLuminanceClassification(any, any, bright, "bright"),
            };
            var dataList = new LuminanceClassificationDataList("unknown");
            dataList.Add(new LuminanceClassificationData(LuminanceClassificationMethod.Input, null, 0));
            dataList.Add(new LuminanceClassificationData(method, classification, 0));

            using (var image = TestImages.Make(32, 32, 3, background: brightness))
            {
                var input = dataList.CreateInputData(new ProcessingImageBuffer(image, false));
                var output = (LuminanceClassificationOutputData)dataList.Process(input);

                var scores = output.ClassifierHistogram.ClassNameScoreDictionary;
                // The class with the highest score is taken; with the bright class only, the
                // fallback is its only rival.
                Assert.Equal(best, scores.OrderByDescending(score => score.Value).First().Key);
            }
        }

        [Fact]
        public void Alignment_InputEntryGivesNoOutput()
        {
            var dataList = new AlignmentDataList();
            dataList.Add(new AlignmentData(AlignmentMethod.Input, null, 0));

            // A list holding only the Input entry, given a null input, is expected to produce no
            // output at all.
            Assert.Null(dataList.Process(dataList.CreateInputData(null)));
        }
    }
}
