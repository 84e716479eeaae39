// Stand-in for Windows.Media.MediaProperties (WinRT): a plain stand-in.
namespace Windows.Media.MediaProperties
{
    public static class MediaEncodingSubtypes
    {
        public static string Nv12 => "NV12";

        public static string Yuy2 => "YUY2";

        public static string Rgb24 => "RGB24";
    }

    public class MediaRatio
    {
        public uint Numerator { get; set; }

        public uint Denominator { get; set; }
    }
}
