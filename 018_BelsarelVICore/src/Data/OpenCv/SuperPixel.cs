/*
 * Builds a per-pixel superpixel label image and derives masks from it. The constructor turns the
 * source into three-channel BGR and shrinks it by the resize ratio with area interpolation. It
 * then runs SLIC in Lab space and scales the labels back to full size with nearest-neighbour, so
 * label values are never blended. Both mask methods read only LabelsImage, so they must be called
 * before Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cv = OpenCvSharp;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// Superpixels by simple linear iterative clustering (OpenCV's SLIC on the Lab colours),
    /// computed on a copy scaled by the resize ratio and labelled back at full size.
    /// </summary>
    public class SuperPixel : ISuperPixel
    {
        public IImage LabelsImage { get; private set; }

        internal SuperPixel(OpenCvImage image, int regionSize, float ruler, int numIterations, int minElementSize, double resizeRatio)
        {
            // A ratio outside (0, 1] falls back to 1, so the image is never enlarged; for example,
            // 0.5 turns a 1000x800 image into 500x400.
            var ratio = resizeRatio > 0 && resizeRatio <= 1 ? resizeRatio : 1.0;
            using var bgr = OpenCvImage.ToChannels(image.Mat, 3);
            using var small = new Cv.Mat();
            Cv.Cv2.Resize(bgr, small, new Cv.Size(Math.Max((int)(image.Width * ratio), 1), Math.Max((int)(image.Height * ratio), 1)), 0, 0, Cv.InterpolationFlags.Area);
            using var lab = new Cv.Mat();
            Cv.Cv2.CvtColor(small, lab, Cv.ColorConversionCodes.BGR2Lab);
            // The region size shrinks with the image so superpixels keep their full-size extent;
            // for example, 40 at ratio 0.5 becomes 20, and never less than 2.
            using var slic = Cv.XImgProc.SuperpixelSLIC.Create(lab, Cv.XImgProc.SLICType.SLIC, Math.Max((int)Math.Round(regionSize * ratio), 2), ruler);
            slic.Iterate(Math.Max(numIterations, 1));
            if (minElementSize > 0) slic.EnforceLabelConnectivity(minElementSize);
            using var labels = new Cv.Mat();
            slic.GetLabels(labels);
            var full = new Cv.Mat();
            Cv.Cv2.Resize(labels, full, new Cv.Size(image.Width, image.Height), 0, 0, Cv.InterpolationFlags.Nearest);
            LabelsImage = new OpenCvImage(full);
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
            // A pixel is on a border when the smallest and largest label in its 3x3 neighbourhood
            // differ, which the eroded and dilated maps expose.
            Cv.Cv2.Compare(eroded, dilated, border, Cv.CmpTypes.NE);
            var result = new Cv.Mat(labels.Size(), Cv.MatType.CV_8UC4, Cv.Scalar.All(0));
            // Alpha is forced to 255, so border pixels are opaque and every other pixel stays
            // fully transparent black.
            result.SetTo(OpenCvImage.ToScalar(Color.FromArgb(255, color)), border);
            return new OpenCvImage(result);
        }

        public IImage CreateLabelMaskImage(IList<int> labels)
        {
            var labelsMat = ((OpenCvImage)LabelsImage).Mat;
            var result = new Cv.Mat(labelsMat.Size(), Cv.MatType.CV_8UC1, Cv.Scalar.All(0));
            // A null list gives an all-zero mask; repeated labels just set the same pixels to 255
            // again.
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
