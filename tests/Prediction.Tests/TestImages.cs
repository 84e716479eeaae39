/*
 * Builds test images by drawing on an OpenCV matrix and wrapping its PNG bytes in OpenCvImage, and
 * counts lit pixels by decoding an image back as greyscale. Because the image is made from PNG
 * bytes, the Mat can be disposed before the image is used.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using OpenCvSharp;

namespace Belsarel.VI.Core.Prediction.Image.Tests
{
    /// <summary>
    /// Images the tests draw with OpenCV and hand to the code as IImage.
    /// </summary>
    internal static class TestImages
    {
        public static IImage Make(int width, int height, int channels, Action<Mat> draw = null, byte background = 0)
        {
            // Mat takes rows before columns, so height comes first. Any channel count other than 1
            // becomes three 8-bit channels.
            using (var mat = new Mat(height, width, channels == 1 ? MatType.CV_8UC1 : MatType.CV_8UC3, Scalar.All(background)))
            {
                draw?.Invoke(mat);
                return new OpenCvImage(mat.ToBytes(".png"));
            }
        }

        public static int CountNonZero(IImage image)
        {
            // Decoding as greyscale counts a pixel when its grey value is non-zero, whatever
            // channels the image had.
            using (var mat = Cv2.ImDecode(image.ToBytes(".png"), ImreadModes.Grayscale))
            {
                return Cv2.CountNonZero(mat);
            }
        }
    }
}
