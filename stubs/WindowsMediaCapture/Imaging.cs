// Stand-in for Windows.Graphics.Imaging (WinRT): a plain stand-in, a bitmap held as bytes.
using System;
using Windows.Foundation;

namespace Windows.Graphics.Imaging
{
    public enum BitmapBufferAccessMode { Read, ReadWrite, Write }

    public class SoftwareBitmap : IDisposable
    {
        private readonly byte[] _data;

        internal SoftwareBitmap(int width, int height, byte[] data)
        {
            PixelWidth = width;
            PixelHeight = height;
            _data = data;
        }

        public int PixelWidth { get; }

        public int PixelHeight { get; }

        public BitmapBuffer LockBuffer(BitmapBufferAccessMode mode) => new BitmapBuffer(_data);

        /// <summary>
        /// Dispose does nothing in this stub, unlike WinRT, where it releases the bitmap's memory.
        /// </summary>
        public void Dispose() { }
    }

    public class BitmapBuffer : IDisposable
    {
        private readonly byte[] _data;

        internal BitmapBuffer(byte[] data) { _data = data; }

        public IMemoryBufferReference CreateReference() => new MemoryBufferReference(_data);

        public void Dispose() { }
    }
}
