using System.Drawing;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Cv = OpenCvSharp;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Colour-range mask of an image, as TaskConnectionViewer cuts a coloured fragment out of a rendered UI.
    /// </summary>
    internal static class DesignationColorMaskExtension
    {
        /// <summary>
        /// Returns a one-channel mask that is 255 where every colour channel lies between
        /// <paramref name="min"/> and <paramref name="max"/> (alpha is not compared), else 0.
        /// </summary>
        public static IImage CreateDesignationColorMask(this IImage image, Color min, Color max)
        {
            var mat = OpenCvImage.Of(image).Mat;
            var mask = new Cv.Mat();
            var one = mat.Channels() == 1;
            Cv.Cv2.InRange(mat,
                one ? new Cv.Scalar(min.R) : new Cv.Scalar(min.B, min.G, min.R, 0),
                one ? new Cv.Scalar(max.R) : new Cv.Scalar(max.B, max.G, max.R, 255),
                mask);
            return new OpenCvImage(mask);
        }
    }
}
