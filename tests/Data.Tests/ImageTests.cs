/*
 * Tests the OpenCV-backed image on small images drawn with known shapes: thresholding and blob
 * finding, crop, paste and rotation, morphology and median filtering, PNG encoding, and contour
 * and histogram measures. It also tests the comparison and logical operators. The two helpers draw
 * filled white rectangles on a black single-channel image and read one pixel, so each assertion
 * checks a coordinate traced from a drawn shape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;

namespace Data.Tests
{
    public class ImageTests
    {
        /// <summary>A black grey image with white rectangles drawn filled.</summary>
        private static IImage Rects(int width, int height, params Rectangle[] rects)
        {
            // The constructor takes height before width, the reverse of this helper's parameters.
            var image = new OpenCvImage(height, width, 1);
            foreach (var rect in rects) image.DrawRect(rect, Color.White, 1, 0, true);
            return image;
        }

        private static byte Pixel(IImage image, int x, int y, int channel = 0)
        {
            var mat = ((OpenCvImage)image).Mat;
            // Mat.At takes the row and then the column, so y comes first. Three-channel pixels are
            // in OpenCV's blue, green, red order, so channel 2 is red.
            return image.ChannelNum == 1 ? mat.At<byte>(y, x) : mat.At<OpenCvSharp.Vec3b>(y, x)[channel];
        }

        [Fact]
        public void ThresholdAndConnectedComponentsFindEachRegion()
        {
            // 40 rows by 60 columns. The two rectangles drawn below are filled at levels 200 and
            // 100.
            using var image = new OpenCvImage(40, 60, 1);
            image.DrawRect(new Rectangle(2, 3, 10, 5), Color.FromArgb(200, 200, 200), 1, 0, true);
            image.DrawRect(new Rectangle(30, 20, 7, 9), Color.FromArgb(100, 100, 100), 1, 0, true);

            // The threshold is a fraction of full scale: 0.3 × 255 ≈ 77, so both rectangles count
            // as foreground and each gives one blob.
            var both = image.GetConnectedComponetBlobs(0.3);
            // 0.5 × 255 = 127.5 keeps the level-200 rectangle and clears the level-100 one, so one
            // blob remains.
            image.Threshold(0.5);
            var bright = image.GetConnectedComponetBlobs();

            Assert.Equal(new[] { new Rectangle(2, 3, 10, 5), new Rectangle(30, 20, 7, 9) }, both.Select(b => b.Rect).OrderBy(r => r.X));
            var blob = Assert.Single(bright);
            Assert.Equal(new Rectangle(2, 3, 10, 5), blob.Rect);
            // 50 is the pixel count of the 10 by 5 rectangle.
            Assert.Equal(50, blob.Area);
        }

        [Fact]
        public void CropPasteAndRotateKeepPixelsInPlace()
        {
            using var image = new OpenCvImage(20, 30, 3);
            // A single red pixel at column 5, row 4.
            image.DrawRect(new Rectangle(5, 4, 1, 1), Color.Red, 1, 0, true);

            // Cropping from (4, 3) moves that pixel to (1, 1) in the crop, where red is 255 and
            // blue is 0.
            using var crop = image.Crop(4, 3, 6, 5);
            Assert.Equal(255, Pixel(crop, 1, 1, 2));
            Assert.Equal(0, Pixel(crop, 1, 1, 0));

            using var canvas = image.CreateZeroedImage();
            // Pasting at (10, 10) puts the crop's (1, 1) at (11, 11). The pixel's old place on the
            // zeroed canvas stays black.
            canvas.PasteImage(crop, 10, 10);
            Assert.Equal(255, Pixel(canvas, 11, 11, 2));
            Assert.Equal(0, Pixel(canvas, 5, 4, 2));

            // A square turned 90 degrees clockwise moves its top-left pixel to the top right.
            using var square = Rects(10, 10, new Rectangle(0, 0, 1, 1));
            using var turned = square.CropRotatedRect(0, 0, 10, 10, -90);
            Assert.Equal(255, Pixel(turned, 9, 0));
            using var back = square.CreateZeroedImage();
            // Pasting with the same angle reverses CropRotatedRect, so the white pixel goes back
            // from (9, 0) to (0, 0).
            back.PasteRotatedImage(turned, 0, 0, -90);
            Assert.Equal(0, Pixel(back, 9, 0));
            Assert.Equal(255, Pixel(back, 0, 0));
        }

        [Fact]
        public void MorphologyAndFilterChangeAKnownPattern()
        {
            using var dot = Rects(9, 9, new Rectangle(4, 4, 1, 1));
            // A 3 by 3 dilation grows the lone pixel into a 3 by 3 square of area 9.
            dot.Morphology(MorphologyType.Dilate, 3);
            Assert.Equal(9, dot.GetConnectedComponetBlobs().Single().Area);
            // Opening with a 5 by 5 rectangle erodes the 3 by 3 square away completely, so no blob
            // is left.
            dot.Morphology(MorphologyType.Opening, 5, KernelShape.Rectangle, true);
            Assert.Empty(dot.GetConnectedComponetBlobs());

            using var speck = Rects(9, 9, new Rectangle(4, 4, 1, 1));
            // A 3 by 3 median around the lone white pixel sees eight black neighbours, so the
            // pixel turns black and the maximum is 0.
            speck.MedianFilter(3);
            Assert.Equal(0, speck.Max());
        }

        [Fact]
        public void PngBytesRoundTrip()
        {
            // 7 rows, 11 columns and three channels, which is why the decoded size is checked as
            // (11, 7, 3).
            using var image = new OpenCvImage(7, 11, 3);
            image.DrawLine(new Point(0, 0), new Point(10, 6), Color.FromArgb(10, 20, 30), 1);

            // PNG is lossless, so the decoded pixels hash the same as the drawn ones.
            using var decoded = new OpenCvImage(image.ToBytes(".png"));

            Assert.Equal((11, 7, 3), (decoded.Width, decoded.Height, decoded.ChannelNum));
            Assert.Equal(image.GetSha256(), decoded.GetSha256());
        }
    }

    public class ContourAndHistogramTests
    {
        [Fact]
        public void ContourListMeasuresADrawnCircleAndChecksItByRange()
        {
            using var image = new OpenCvImage(100, 100, 1);
            ((OpenCvImage)image).Mat.Circle(new OpenCvSharp.Point(50, 50), 30, OpenCvSharp.Scalar.All(255), -1);
            // Thickness -1 fills the disc of radius 30, so one contour is found.
            var list = new ContourList(image.CreateContours(image, false));

            list.CalculateArea();
            list.CalculateCircularity();
            list.CalculateRoundness();

            var circle = Assert.Single(list.Contours);
            // The expected area is π × 30² ≈ 2827, with 5% allowed either way for the pixel
            // outline.
            Assert.InRange(circle.Area, Math.PI * 30 * 30 * 0.95, Math.PI * 30 * 30 * 1.05);
            Assert.InRange(circle.Circularity.Value, 0.85, 1.0);
            // With false, a contour inside the range stays enabled, and the circle passes both
            // checks.
            list.CheckCircularity(0.8, 1.0, false);
            list.CheckRoundness(0.8, 1.0, false);
            Assert.Equal(1, list.GetEnableCount());
            // Passing true reverses the check, so the in-range circle is disabled and none stay
            // enabled.
            list.CheckCircularity(0.8, 1.0, true);
            Assert.Equal(0, list.GetEnableCount());
        }

        [Fact]
        public void HistogramRangeScoresTheShareOfPixelsInItsBand()
        {
            using var image = new OpenCvImage(10, 10, 1);
            // Three of the ten rows are white, so 30% of the pixels are at full level.
            image.DrawRect(new Rectangle(0, 0, 10, 3), Color.White, 1, 0, true);
            using var histogram = new GrayscaleHistogram(image, null);
            var bright = new HistogramRange(0.9, 1.0, false, 0.25);

            // The 0.9 to 1.0 band holds exactly the white pixels, so the score is 0.3, which
            // passes the 0.25 limit.
            var score = bright.CalcScore(histogram.HistogramDictionary[HistogramColorType.Index]);

            Assert.Equal(0.3, score, 6);
            Assert.True(bright.CheckScore(score));
            // With the flag true, the score is the share outside the band, 0.7, and it fails
            // against 0.8.
            Assert.Equal(0.7, new HistogramRange(0.9, 1.0, true, 0.8).CalcScore(histogram.HistogramDictionary[HistogramColorType.Index]), 6);
            Assert.False(new HistogramRange(0.9, 1.0, true, 0.8).CheckScore(0.7));
        }

        [Fact]
        public void OperatorsEvaluate()
        {
            // Evaluate takes the value first and the reference second, as the partial match of
            // "a1" within "Lot A12" shows.
            Assert.True(ComparisonOperator.GreaterThanEqualTo.Evaluate(3, 3));
            Assert.False(ComparisonOperator.LessThan.Evaluate(3, 3));
            Assert.True(ComparisonSizeLimitedOperator.LessThanOrEqual.Evaluate(0.4, 0.5));
            Assert.True(StringComparisonOperator.PartialMatchOrdinalIgnoreCase.Evaluate("Lot A12", "a1"));
            Assert.False(StringComparisonOperator.Exact.Evaluate("Lot", "lot"));
            Assert.True(StringComparisonOperator.Regex.Evaluate("A123", "^A\\d+$"));
            Assert.True(LogicalOperator.Or.Evaluate(false, true));
            Assert.False(LogicalOperator.And.Evaluate(true, false));
        }
    }
}
