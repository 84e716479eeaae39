using System;
using System.Drawing;
using System.Drawing.Imaging;
using Cv = OpenCvSharp;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage
    {
        /// <summary>
        /// An 8-bit image copied from a bitmap (a camera frame): 8 bits a pixel as grey, 24 as BGR,
        /// 32 as BGRA.
        /// </summary>
        public OpenCvImage(Bitmap bitmap)
        {
            if (bitmap == null) throw new ArgumentNullException(nameof(bitmap));
            var channels = Image.GetPixelFormatSize(bitmap.PixelFormat) / 8;
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            try
            {
                using var wrapped = Cv.Mat.FromPixelData(bitmap.Height, bitmap.Width, Cv.MatType.MakeType(Cv.MatType.CV_8U, channels), data.Scan0, data.Stride);
                _Mat = wrapped.Clone();
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
