using System;
using System.IO;
using System.Windows.Media.Imaging;

using Belsarel.VI.Core.Data.OpenCv;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// WPF conversions of Core.Data images. They live with the WPF components (Core.Data has no WPF)
    /// and go through PNG, so channel order and row padding are the codec's concern.
    /// </summary>
    public static class BitmapSourceConverter
    {
        /// <summary>
        /// A frozen BitmapSource of the image, or null for a null image.
        /// </summary>
        public static BitmapSource ToBitmapSource(this IImage image)
        {
            if (image is null)
            {
                return null;
            }

            using var stream = new MemoryStream(image.ToBytes(".png"));
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// An image holding the pixels of the bitmap.
        /// </summary>
        public static IImage ToIImage(BitmapSource bitmapSource)
        {
            if (bitmapSource is null)
            {
                throw new ArgumentNullException(nameof(bitmapSource));
            }

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            using var stream = new MemoryStream();
            encoder.Save(stream);
            return new OpenCvImage(stream.ToArray());
        }
    }
}
