using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Cv = OpenCvSharp;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// Packs a batch of images of one size and type into one pinned buffer for the native engine:
    /// image after image, each row after row with interleaved channels. The classifier packing
    /// (ImgBuffers, Widths...) holds the images as they are. The segmenter packing (InputDataPtr,
    /// InputWidth...) mirrors the images out to multiples of <see cref="PaddingMultiple"/>, and
    /// <see cref="RemovePadding"/> cuts an output map back to the images' size. Each packing is
    /// made when first read.
    /// </summary>
    public sealed class ImageBufferPin : IDisposable
    {
        /// <summary>Width and height of the segmenter packing are multiples of this.</summary>
        public const int PaddingMultiple = 32;

        private readonly List<IImage> _Images;
        private readonly List<GCHandle> _Handles = new List<GCHandle>();
        private IntPtr _Plain;
        private IntPtr _Padded;

        /// <summary>Start of the packed images.</summary>
        public IntPtr ImgBuffers => _Plain != IntPtr.Zero ? _Plain : (_Plain = Pack(Widths, Heights));
        public int Widths { get; }
        public int Heights { get; }
        public int ElemSizes { get; }
        public int ChannelNums { get; }

        /// <summary>Start of the packed, mirror-padded images.</summary>
        public IntPtr InputDataPtr => _Padded != IntPtr.Zero ? _Padded : (_Padded = Pack(InputWidth, InputHeight));
        public int InputWidth => RoundUp(Widths);
        public int InputHeight => RoundUp(Heights);
        public int InputChannelSize => ChannelNums;
        public int ElemSize1 => ElemSizes;

        /// <param name="images">Images of one size, channel count and element size.</param>
        public ImageBufferPin(List<IImage> images)
        {
            if (images == null || images.Count == 0) throw new ArgumentException("No images to pin.", nameof(images));
            var first = images[0];
            if (images.Any(image => image.Width != first.Width || image.Height != first.Height || image.ChannelNum != first.ChannelNum || image.ElemSize1 != first.ElemSize1))
                throw new ArgumentException("All images must have the same size, channel count and element size.", nameof(images));
            _Images = images.ToList();
            Widths = first.Width;
            Heights = first.Height;
            ChannelNums = first.ChannelNum;
            ElemSizes = first.ElemSize1;
        }

        private IntPtr Pack(int width, int height)
        {
            int imageBytes = width * height * ChannelNums * ElemSizes;
            var buffer = new byte[imageBytes * _Images.Count];
            for (int i = 0; i < _Images.Count; i++)
            {
                using var padded = new Cv.Mat();
                Cv.Cv2.CopyMakeBorder(OpenCvImage.Of(_Images[i]).Mat, padded, 0, height - Heights, 0, width - Widths, Cv.BorderTypes.Reflect101);
                Marshal.Copy(padded.Data, buffer, i * imageBytes, imageBytes);
            }
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            _Handles.Add(handle);
            return handle.AddrOfPinnedObject();
        }

        private static int RoundUp(int size)
        {
            return (size + PaddingMultiple - 1) / PaddingMultiple * PaddingMultiple;
        }

        /// <summary>The top-left part of <paramref name="image"/> of the images' own size, or null when it already has that size.</summary>
        public IImage RemovePadding(IImage image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            if (Widths == image.Width && Heights == image.Height) return null;
            return image.Crop(0, 0, Widths, Heights);
        }

        public void Dispose()
        {
            foreach (var handle in _Handles) if (handle.IsAllocated) handle.Free();
            _Handles.Clear();
            _Plain = _Padded = IntPtr.Zero;
        }
    }
}
