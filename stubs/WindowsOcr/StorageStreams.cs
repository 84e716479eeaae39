// Stand-in for Windows.Storage.Streams (IBuffer, InMemoryRandomAccessStream) and
// System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsBuffer: a plain
// stand-in over a byte array and a MemoryStream.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    public interface IRandomAccessStream : IDisposable
    {
        ulong Position { get; }
        void Seek(ulong position);
    }

    internal sealed class ArrayBuffer : IBuffer
    {
        internal ArrayBuffer(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; }

        public uint Length => (uint)Data.Length;
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        internal MemoryStream Stream { get; } = new MemoryStream();

        public ulong Position => (ulong)Stream.Position;

        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
        {
            // Only buffers from this stub's AsBuffer are accepted, where WinRT's WriteAsync takes
            // any IBuffer, and the write is done before the operation is returned.
            var data = ((ArrayBuffer)buffer).Data;
            Stream.Write(data, 0, data.Length);
            return new TaskOperation<uint>(Task.FromResult((uint)data.Length));
        }

        public void Seek(ulong position)
        {
            Stream.Position = (long)position;
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static global::Windows.Storage.Streams.IBuffer AsBuffer(this byte[] source)
            => new global::Windows.Storage.Streams.ArrayBuffer(source);
    }
}
