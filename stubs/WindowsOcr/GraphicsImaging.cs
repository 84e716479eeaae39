// Stand-in for Windows.Graphics.Imaging (BitmapDecoder, SoftwareBitmap): a plain stand-in that
// decodes the stream's image with OpenCV into an 8-bit grey bitmap.
using System;
using System.IO;
using System.Threading.Tasks;
using OpenCvSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public sealed class SoftwareBitmap : IDisposable
    {
        internal SoftwareBitmap(Mat grey)
        {
            Grey = grey;
        }

        internal Mat Grey { get; }

        public int PixelWidth => Grey.Width;

        public int PixelHeight => Grey.Height;

        public void Dispose()
        {
            Grey.Dispose();
        }
    }

    public sealed class BitmapDecoder
    {
        private readonly byte[] _data;

        private BitmapDecoder(byte[] data)
        {
            _data = data;
        }

        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            var source = ((InMemoryRandomAccessStream)stream).Stream;
            var data = new byte[source.Length - source.Position];
            source.ReadExactly(data);
            return new TaskOperation<BitmapDecoder>(Task.FromResult(new BitmapDecoder(data)));
        }

        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync()
        {
            // Always yields 8-bit grey, where WinRT gives the decoder's own pixel format;
            // undecodable data fails here, not in CreateAsync as in WinRT.
            var grey = Cv2.ImDecode(_data, ImreadModes.Grayscale);
            if (grey.Empty())
                throw new InvalidDataException("The stream holds no image that can be decoded.");
            return new TaskOperation<SoftwareBitmap>(Task.FromResult(new SoftwareBitmap(grey)));
        }
    }
}
