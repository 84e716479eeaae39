using System;
using System.Collections.Generic;
using System.Drawing;
using Cv = OpenCvSharp;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// Superpixels by simple linear iterative clustering (SLIC) of the Lab colours: each pixel is
    /// assigned to the nearest of a grid of cluster centres in colour and position.
    /// </summary>
    public class SuperPixel : ISuperPixel
    {
        public IImage LabelsImage { get; private set; }

        internal SuperPixel(OpenCvImage image, int regionSize, float ruler, int numIterations, int minElementSize, double resizeRatio)
        {
            var ratio = resizeRatio > 0 && resizeRatio <= 1 ? resizeRatio : 1.0;
            using var bgr = OpenCvImage.ToChannels(image.Mat, 3);
            using var small = new Cv.Mat();
            Cv.Cv2.Resize(bgr, small, new Cv.Size(Math.Max((int)(image.Width * ratio), 1), Math.Max((int)(image.Height * ratio), 1)), 0, 0, Cv.InterpolationFlags.Area);
            using var labels = Slic(small, Math.Max((int)(regionSize * ratio), 2), ruler, Math.Max(numIterations, 1));
            var full = new Cv.Mat();
            Cv.Cv2.Resize(labels, full, new Cv.Size(image.Width, image.Height), 0, 0, Cv.InterpolationFlags.Nearest);
            LabelsImage = new OpenCvImage(full);
        }

        private static Cv.Mat Slic(Cv.Mat bgr, int step, float ruler, int iterations)
        {
            using var lab8 = new Cv.Mat();
            Cv.Cv2.CvtColor(bgr, lab8, Cv.ColorConversionCodes.BGR2Lab);
            int width = bgr.Cols, height = bgr.Rows;
            var centres = new List<double[]>();
            for (int y = step / 2; y < height + step / 2; y += step)
                for (int x = step / 2; x < width + step / 2; x += step)
                {
                    int cx = Math.Min(x, width - 1), cy = Math.Min(y, height - 1);
                    var v = lab8.At<Cv.Vec3b>(cy, cx);
                    centres.Add(new double[] { v.Item0, v.Item1, v.Item2, cx, cy });
                }
            var labels = new Cv.Mat(height, width, Cv.MatType.CV_32SC1, Cv.Scalar.All(0));
            var distances = new double[height, width];
            double m = Math.Max(ruler, 0.01) * 10;
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) distances[y, x] = double.MaxValue;
                for (int k = 0; k < centres.Count; k++)
                {
                    var c = centres[k];
                    int x0 = Math.Max((int)c[3] - step, 0), x1 = Math.Min((int)c[3] + step, width - 1);
                    int y0 = Math.Max((int)c[4] - step, 0), y1 = Math.Min((int)c[4] + step, height - 1);
                    for (int y = y0; y <= y1; y++)
                        for (int x = x0; x <= x1; x++)
                        {
                            var v = lab8.At<Cv.Vec3b>(y, x);
                            double dc = Math.Pow(v.Item0 - c[0], 2) + Math.Pow(v.Item1 - c[1], 2) + Math.Pow(v.Item2 - c[2], 2);
                            double ds = Math.Pow(x - c[3], 2) + Math.Pow(y - c[4], 2);
                            double d = dc + ds / (step * step) * m * m;
                            if (d < distances[y, x]) { distances[y, x] = d; labels.Set(y, x, k); }
                        }
                }
                var sums = new double[centres.Count, 6];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int k = labels.At<int>(y, x);
                        var v = lab8.At<Cv.Vec3b>(y, x);
                        sums[k, 0] += v.Item0; sums[k, 1] += v.Item1; sums[k, 2] += v.Item2; sums[k, 3] += x; sums[k, 4] += y; sums[k, 5]++;
                    }
                for (int k = 0; k < centres.Count; k++)
                    if (sums[k, 5] > 0)
                        for (int i = 0; i < 5; i++) centres[k][i] = sums[k, i] / sums[k, 5];
            }
            return labels;
        }

        public IImage CreateColorContourMaskImage(Color color)
        {
            var labels = ((OpenCvImage)LabelsImage).Mat;
            using var eroded = new Cv.Mat();
            using var dilated = new Cv.Mat();
            using var kernel = Cv.Cv2.GetStructuringElement(Cv.MorphShapes.Rect, new Cv.Size(3, 3));
            using var asFloat = new Cv.Mat();
            labels.ConvertTo(asFloat, Cv.MatType.CV_32FC1);
            Cv.Cv2.Erode(asFloat, eroded, kernel);
            Cv.Cv2.Dilate(asFloat, dilated, kernel);
            using var border = new Cv.Mat();
            Cv.Cv2.Compare(eroded, dilated, border, Cv.CmpTypes.NE);
            var result = new Cv.Mat(labels.Size(), Cv.MatType.CV_8UC4, Cv.Scalar.All(0));
            result.SetTo(OpenCvImage.ToScalar(Color.FromArgb(255, color)), border);
            return new OpenCvImage(result);
        }

        public IImage CreateLabelMaskImage(IList<int> labels)
        {
            var labelsMat = ((OpenCvImage)LabelsImage).Mat;
            var result = new Cv.Mat(labelsMat.Size(), Cv.MatType.CV_8UC1, Cv.Scalar.All(0));
            foreach (var label in labels ?? new int[0])
            {
                using var equal = new Cv.Mat();
                Cv.Cv2.Compare(labelsMat, Cv.Scalar.All(label), equal, Cv.CmpTypes.EQ);
                result.SetTo(Cv.Scalar.All(255), equal);
            }
            return new OpenCvImage(result);
        }

        public void Dispose()
        {
            LabelsImage?.Dispose();
            LabelsImage = null;
        }
    }
}
