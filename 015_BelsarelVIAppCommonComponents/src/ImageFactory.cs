/*
 * Turns an Rgb24ImageBuffer into a WPF bitmap source or an image brush; the brush method wraps the
 * source method.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.Common.Components
{
    public static class ImageFactory
    {
        public static ImageBrush CreateImageBrush(Rgb24ImageBuffer buffer)
        {
            return new ImageBrush() { ImageSource = CreateImageSource(buffer) };
        }

        public static ImageSource CreateImageSource(Rgb24ImageBuffer buffer)
        {
            switch (buffer)
            {
                case null:
                    // A null buffer throws ArgumentOutOfRangeException naming buffer.
                    throw new ArgumentOutOfRangeException("buffer");
                default:
                    // A zero RawStride returns null, in which case CreateImageBrush yields a brush
                    // with no image.
                    if (buffer.RawStride == 0)
                    {
                        return null;
                    }
                    break;
            }

            // X and Y are used as pixel width and height at 96 DPI, with three bytes per pixel in
            // Rgb24 order and no palette; RawStride is the byte length of one stored row.
            return BitmapSource.Create(buffer.X,
                                       buffer.Y,
                                       96.0,
                                       96.0,
                                       PixelFormats.Rgb24,
                                       null,
                                       buffer.GetBuffer(),
                                       buffer.RawStride);
        }
    }
}
