using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Cv = OpenCvSharp;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// Packs a batch of images of one size and type into one pinned buffer for the native engine:
    /// image after image, each row after row with interleaved channels. For segmentation the
    /// images are first padded by mirroring to multiples of <see cref="PaddingMultiple"/>, and
    /// <see cref="RemovePadding"/> cuts an output map back to the images' size.
    /// </summary>
    public sealed class ImageBufferPin : IDisposable
    {
        /// <summary>Width and height of the packed (padded) images are multiples of this.</summary>
        public const int PaddingMultiple = 32;

        private readonly byte[] _Buffer;
        private GCHandle _Handle;

        /// <summary>Start of the packed images.</summary>
        public IntPtr ImgBuffers { get; }
        public int Widths { get; }
        public int Heights { get; }
        public int ElemSizes { get; }
        public int ChannelNums { get; }

        /// <summary>Start of the packed, padded images.</summary>
        public IntPtr InputDataPtr => ImgBuffers;
        public int InputWidth => Widths;
        public int InputHeight => Heights;
        public int InputChannelSize => ChannelNums;
        public int ElemSize1 => ElemSizes;

        /// <summary>Size of the images before padding.</summary>
        public int OriginalWidth { get; }
        public int OriginalHeight { get; }

        public ImageBufferPin(List<IImage> images) : this(images, true) { }

        /// <param name="images">Images of one size, channel count and element size.</param>
        /// <param name="pad">Whether to mirror-pad the images to multiples of <see cref="PaddingMultiple"/>.</param>
        public ImageBufferPin(List<IImage> images, bool pad)
        {
            if (images == null || images.Count == 0) throw new ArgumentException("No images to pin.", nameof(images));
            var first = OpenCvImage.Of(images[0]);
            if (images.Any(image => image.Width != first.Width || image.Height != first.Height || image.ChannelNum != first.ChannelNum || image.ElemSize1 != first.ElemSize1))
                throw new ArgumentException("All images must have the same size, channel count and element size.", nameof(images));

            OriginalWidth = first.Width;
            OriginalHeight = first.Height;
            Widths = pad ? RoundUp(first.Width) : first.Width;
            Heights = pad ? RoundUp(first.Height) : first.Height;
            ChannelNums = first.ChannelNum;
            ElemSizes = first.ElemSize1;

            int imageBytes = Widths * Heights * ChannelNums * ElemSizes;
            _Buffer = new byte[imageBytes * images.Count];
            for (int i = 0; i < images.Count; i++)
            {
                var mat = OpenCvImage.Of(images[i]).Mat;
                using var padded = new Cv.Mat();
                Cv.Cv2.CopyMakeBorder(mat, padded, 0, Heights - OriginalHeight, 0, Widths - OriginalWidth, Cv.BorderTypes.Reflect101);
                using var continuous = padded.IsContinuous() ? padded.Clone() : padded.Clone();
                Marshal.Copy(continuous.Data, _Buffer, i * imageBytes, imageBytes);
            }
            _Handle = GCHandle.Alloc(_Buffer, GCHandleType.Pinned);
            ImgBuffers = _Handle.AddrOfPinnedObject();
        }

        private static int RoundUp(int size)
        {
            return (size + PaddingMultiple - 1) / PaddingMultiple * PaddingMultiple;
        }

        /// <summary>The top-left part of <paramref name="image"/> of the images' original size, or null when nothing was padded.</summary>
        public IImage RemovePadding(IImage image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            if (OriginalWidth == image.Width && OriginalHeight == image.Height) return null;
            return image.Crop(0, 0, OriginalWidth, OriginalHeight);
        }

        public void Dispose()
        {
            if (_Handle.IsAllocated) _Handle.Free();
        }
    }
}
