/*
 * Pixel formats of a video media type; Invalid is -1, Unknown 0.
 */
namespace Belsarel.VI.Core.Imaging.VideoCapture
{
    public enum PixelFormat
    {
        Invalid = -1,
        Unknown,
        RGB24,
        RGB32,
        YUY2,
    }
}
