/*
 * Holds a packed RGB24 pixel buffer of X by Y pixels. Pixels are written one at a time, and the
 * buffer is handed out as a copy along with its row stride.
 */
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    public class Rgb24ImageBuffer
    {
        private byte[] bufferBytes;
        private int stride;
        public Rgb24ImageBuffer(int x, int y)
        {
            X = x;
            Y = y;
            stride = calcStride();
            bufferBytes = new byte[stride * y];
        }

        /// <summary>
        /// Leaves X and Y at zero and allocates no buffer, so SetPixel and GetBuffer need the sized
        /// constructor.
        /// </summary>
        public Rgb24ImageBuffer() { }

        public void SetPixel(int x, int y, Color c)
        {
            int xOffset = x * 3;
            // This local shadows the field and holds the byte offset of row y. For x=2, y=1 in a
            // 5-pixel-wide image, R lands at 6+15=21.
            int stride = y * this.stride;

            bufferBytes[xOffset + stride] = c.R;
            bufferBytes[xOffset + stride + 1] = c.G;
            bufferBytes[xOffset + stride + 2] = c.B;
        }

        public byte[] GetBuffer()
        {
            // Returns a copy, so callers cannot change the stored pixels.
            var newBuffer = new byte[bufferBytes.Length];
            for (int i = 0; i < bufferBytes.Length; i++)
            {
                newBuffer[i] = bufferBytes[i];
            }

            return newBuffer;
        }

        private int calcStride()
        {
            // At 24 bits per pixel this is exactly 3 bytes per pixel with no padding, e.g. X=5
            // gives (120+7)/8=15.
            return (X * PixelFormats.Rgb24.BitsPerPixel + 7) / 8;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int RawStride => stride;

    }
}
