using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Cv = OpenCvSharp;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// <see cref="IImage"/> over an OpenCV matrix. Colour images are BGR (BGRA with alpha); masks
    /// and binary images are 8-bit grey with 0 and 255; score maps may be 32-bit float in 0..1.
    /// </summary>
    public partial class OpenCvImage : IImage
    {
        private Cv.Mat _Mat;

        /// <summary>The matrix holding the pixels.</summary>
        public Cv.Mat Mat => _Mat ?? throw new ObjectDisposedException(nameof(OpenCvImage));

        public int Width => Mat.Cols;
        public int Height => Mat.Rows;
        public int ChannelNum => Mat.Channels();
        public int ElemSize1 => Mat.ElemSize1();
        public IntPtr Data => Mat.Data;

        #region Constructors

        /// <summary>Takes ownership of <paramref name="mat"/>.</summary>
        public OpenCvImage(Cv.Mat mat)
        {
            _Mat = mat ?? throw new ArgumentNullException(nameof(mat));
        }

        /// <summary>Reads an image file: grey stays grey, colour becomes BGR.</summary>
        public OpenCvImage(string filePath) : this(filePath, false) { }

        /// <summary>Reads an image file; with <paramref name="isUnchanged"/> an alpha channel and the bit depth are kept.</summary>
        public OpenCvImage(string filePath, bool isUnchanged)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));
            _Mat = Decode(File.ReadAllBytes(filePath), isUnchanged ? Cv.ImreadModes.Unchanged : Cv.ImreadModes.AnyColor, filePath);
        }

        /// <summary>Decodes an encoded image (PNG, JPEG, BMP...).</summary>
        public OpenCvImage(byte[] image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            _Mat = Decode(image, Cv.ImreadModes.Unchanged, "buffer");
        }

        /// <summary>A zeroed 8-bit image.</summary>
        public OpenCvImage(int height, int width, int channels)
        {
            _Mat = new Cv.Mat(height, width, Type8U(channels), Cv.Scalar.All(0));
        }

        /// <summary>An 8-bit image copied from packed rows of <paramref name="raw"/>.</summary>
        public OpenCvImage(int height, int width, int channels, byte[] raw) : this(height, width, channels)
        {
            if (raw == null) throw new ArgumentNullException(nameof(raw));
            var size = height * width * channels;
            if (raw.Length < size) throw new ArgumentException("The buffer is smaller than the image.", nameof(raw));
            Marshal.Copy(raw, 0, _Mat.Data, size);
        }

        /// <summary>
        /// An image copied from packed rows at <paramref name="adress"/>: <paramref name="bytePerPixel"/>
        /// channels of <paramref name="depth"/> each, given in bits (8, 16, 32) or in bytes (1, 2, 4).
        /// 32-bit data is read as float.
        /// </summary>
        public OpenCvImage(IntPtr adress, int bytePerPixel, int width, int height, int depth)
        {
            if (adress == IntPtr.Zero) throw new ArgumentNullException(nameof(adress));
            var bytes = depth >= 8 ? depth / 8 : depth;
            int matDepth;
            switch (bytes)
            {
                case 1: matDepth = Cv.MatType.CV_8U; break;
                case 2: matDepth = Cv.MatType.CV_16U; break;
                case 4: matDepth = Cv.MatType.CV_32F; break;
                case 8: matDepth = Cv.MatType.CV_64F; break;
                default: throw new ArgumentOutOfRangeException(nameof(depth));
            }
            using var wrapped = Cv.Mat.FromPixelData(height, width, Cv.MatType.MakeType(matDepth, bytePerPixel), adress);
            _Mat = wrapped.Clone();
        }

        private static Cv.Mat Decode(byte[] bytes, Cv.ImreadModes mode, string name)
        {
            var mat = Cv.Cv2.ImDecode(bytes, mode);
            if (mat == null || mat.Empty())
            {
                mat?.Dispose();
                throw new ArgumentException($"Cannot decode the image: {name}");
            }
            return mat;
        }

        #endregion

        #region Statics

        /// <summary>A zeroed 8-bit image of <paramref name="size"/> with <paramref name="dataDepth"/> channels.</summary>
        public static OpenCvImage CreateZeroedImage(Size size, int dataDepth = 1)
        {
            return new OpenCvImage(size.Height, size.Width, dataDepth);
        }

        public static OpenCvImage CreateGrayRectangle(Size size, int value)
        {
            return CreateGrayRectangle(size.Width, size.Height, value);
        }

        /// <summary>An 8-bit grey image filled with <paramref name="value"/>.</summary>
        public static OpenCvImage CreateGrayRectangle(int width, int height, int value = 0)
        {
            return new OpenCvImage(new Cv.Mat(height, width, Cv.MatType.CV_8UC1, Cv.Scalar.All(value)));
        }

        /// <summary>A BGR image from grey channel images keyed by colour; a missing channel is zero.</summary>
        public static OpenCvImage CreateMergeImage(Dictionary<ColorType, IImage> images)
        {
            if (images == null || images.Count == 0) throw new ArgumentException("No channel images.", nameof(images));
            var first = Of(images.Values.First()).Mat;
            var channels = new[] { ColorType.Blue, ColorType.Green, ColorType.Red }.Select(color =>
            {
                if (images.TryGetValue(color, out var image) && image != null)
                    return ToGray(Of(image).Mat);
                return new Cv.Mat(first.Rows, first.Cols, Cv.MatType.MakeType(first.Depth(), 1), Cv.Scalar.All(0));
            }).ToArray();
            try
            {
                var merged = new Cv.Mat();
                Cv.Cv2.Merge(channels, merged);
                return new OpenCvImage(merged);
            }
            finally
            {
                foreach (var channel in channels) channel.Dispose();
            }
        }

        /// <summary>The images one under another; narrower ones are padded with black on the right.</summary>
        public static OpenCvImage CreateVerticalConcatImage(List<IImage> images)
        {
            if (images == null || images.Count == 0) throw new ArgumentException("No images.", nameof(images));
            var width = images.Max(image => image.Width);
            var channels = images.Max(image => image.ChannelNum);
            var mats = images.Select(image =>
            {
                var mat = ToChannels(Of(image).Mat, channels);
                if (mat.Cols < width)
                {
                    var padded = new Cv.Mat();
                    Cv.Cv2.CopyMakeBorder(mat, padded, 0, 0, 0, width - mat.Cols, Cv.BorderTypes.Constant, Cv.Scalar.All(0));
                    mat.Dispose();
                    mat = padded;
                }
                return mat;
            }).ToArray();
            try
            {
                var result = new Cv.Mat();
                Cv.Cv2.VConcat(mats, result);
                return new OpenCvImage(result);
            }
            finally
            {
                foreach (var mat in mats) mat.Dispose();
            }
        }

        /// <summary>
        /// The pixel mean of the images at the given paths, each cropped to its boxes (the whole
        /// image when it has none) and resized to the first crop's size.
        /// </summary>
        public static OpenCvImage CreateMeanImage(Dictionary<string, IReadOnlyList<IBoundingBox>> imageRois)
        {
            if (imageRois == null || imageRois.Count == 0) return null;
            Cv.Mat sum = null;
            Cv.Size size = default;
            int channels = 0, count = 0;
            try
            {
                foreach (var pair in imageRois)
                {
                    using var image = new OpenCvImage(pair.Key);
                    var boxes = pair.Value?.Count > 0 ? pair.Value : (IReadOnlyList<IBoundingBox>)new[] { new BoundingBox(new Rectangle(0, 0, image.Width, image.Height)) };
                    foreach (var box in boxes)
                    {
                        using var crop = (OpenCvImage)image.CropRotatedRect(box);
                        if (sum == null)
                        {
                            size = crop.Mat.Size();
                            channels = crop.ChannelNum;
                            sum = new Cv.Mat(size, Cv.MatType.MakeType(Cv.MatType.CV_64F, channels), Cv.Scalar.All(0));
                        }
                        using var converted = ToChannels(crop.Mat, channels);
                        using var resized = new Cv.Mat();
                        Cv.Cv2.Resize(converted, resized, size, 0, 0, Cv.InterpolationFlags.Linear);
                        Cv.Cv2.Accumulate(resized, sum, null);
                        count++;
                    }
                }
                if (sum == null) return null;
                var mean = new Cv.Mat();
                sum.ConvertTo(mean, Cv.MatType.MakeType(Cv.MatType.CV_8U, channels), 1.0 / count);
                return new OpenCvImage(mean);
            }
            finally
            {
                sum?.Dispose();
            }
        }

        /// <summary>A BGR image from an 8-bit Bayer RG sensor buffer.</summary>
        public static OpenCvImage BayerRgToRgb(int width, int height, byte[] data)
        {
            using var raw = new OpenCvImage(height, width, 1, data);
            var bgr = new Cv.Mat();
            Cv.Cv2.CvtColor(raw.Mat, bgr, Cv.ColorConversionCodes.BayerRG2BGR);
            return new OpenCvImage(bgr);
        }

        /// <summary>A BGR image from an NV12 (YUV 4:2:0) buffer.</summary>
        public static OpenCvImage Nv12ToBgr(int width, int height, byte[] data)
        {
            using var raw = new OpenCvImage(height * 3 / 2, width, 1, data);
            var bgr = new Cv.Mat();
            Cv.Cv2.CvtColor(raw.Mat, bgr, Cv.ColorConversionCodes.YUV2BGR_NV12);
            return new OpenCvImage(bgr);
        }

        /// <summary>The OpenCV image behind <paramref name="image"/>.</summary>
        public static OpenCvImage Of(IImage image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            return image as OpenCvImage ?? throw new NotSupportedException($"{image.GetType().Name} is not an {nameof(OpenCvImage)}.");
        }

        #endregion

        #region Helpers

        internal static Cv.MatType Type8U(int channels) { return Cv.MatType.MakeType(Cv.MatType.CV_8U, channels); }

        /// <summary>Full-scale value of the matrix's depth: 255 for 8-bit, 65535 for 16-bit, 1 for float.</summary>
        internal static double FullScale(Cv.Mat mat)
        {
            var depth = mat.Depth();
            if (depth == Cv.MatType.CV_8U || depth == Cv.MatType.CV_8S) return 255.0;
            if (depth == Cv.MatType.CV_16U || depth == Cv.MatType.CV_16S) return 65535.0;
            return 1.0;
        }

        internal static Cv.Scalar ToScalar(Color color)
        {
            return new Cv.Scalar(color.B, color.G, color.R, color.A);
        }

        /// <summary>The colour for a matrix: luminance on grey images, scaled to float range, opaque alpha kept.</summary>
        internal static Cv.Scalar ToScalar(Color color, Cv.Mat mat)
        {
            var scale = FullScale(mat) / 255.0;
            if (mat.Channels() == 1)
                return Cv.Scalar.All((0.299 * color.R + 0.587 * color.G + 0.114 * color.B) * scale);
            return new Cv.Scalar(color.B * scale, color.G * scale, color.R * scale, color.A * scale);
        }

        /// <summary>A new single-channel matrix of the same depth (a copy when already grey).</summary>
        internal static Cv.Mat ToGray(Cv.Mat mat)
        {
            var gray = new Cv.Mat();
            switch (mat.Channels())
            {
                case 1: mat.CopyTo(gray); break;
                case 3: Cv.Cv2.CvtColor(mat, gray, Cv.ColorConversionCodes.BGR2GRAY); break;
                case 4: Cv.Cv2.CvtColor(mat, gray, Cv.ColorConversionCodes.BGRA2GRAY); break;
                default: Cv.Cv2.ExtractChannel(mat, gray, 0); break;
            }
            return gray;
        }

        /// <summary>A new matrix with <paramref name="channels"/> channels (1, 3 or 4).</summary>
        internal static Cv.Mat ToChannels(Cv.Mat mat, int channels)
        {
            var result = new Cv.Mat();
            int from = mat.Channels();
            if (from == channels) { mat.CopyTo(result); return result; }
            if (channels == 1) { result.Dispose(); return ToGray(mat); }
            Cv.ColorConversionCodes code;
            if (from == 1) code = channels == 3 ? Cv.ColorConversionCodes.GRAY2BGR : Cv.ColorConversionCodes.GRAY2BGRA;
            else if (from == 3 && channels == 4) code = Cv.ColorConversionCodes.BGR2BGRA;
            else if (from == 4 && channels == 3) code = Cv.ColorConversionCodes.BGRA2BGR;
            else throw new NotSupportedException($"{from} to {channels} channels.");
            Cv.Cv2.CvtColor(mat, result, code);
            return result;
        }

        /// <summary>8-bit binary (0/255) of the grey value above <paramref name="ratio"/> of full scale (or not above, with inverse).</summary>
        internal static Cv.Mat Binarize(Cv.Mat mat, double ratio, bool inverse)
        {
            using var gray = ToGray(mat);
            using var gray64 = new Cv.Mat();
            gray.ConvertTo(gray64, Cv.MatType.CV_64FC1);
            var binary = new Cv.Mat();
            Cv.Cv2.Threshold(gray64, gray64, ratio * FullScale(mat), 255, inverse ? Cv.ThresholdTypes.BinaryInv : Cv.ThresholdTypes.Binary);
            gray64.ConvertTo(binary, Cv.MatType.CV_8UC1);
            return binary;
        }

        /// <summary>An 8-bit mask (non-zero = on) of the image's size from <paramref name="mask"/>.</summary>
        internal static Cv.Mat ToMask(IImage mask, Cv.Size size)
        {
            var binary = Binarize(Of(mask).Mat, 0, false);
            if (binary.Size() != size) Cv.Cv2.Resize(binary, binary, size, 0, 0, Cv.InterpolationFlags.Nearest);
            return binary;
        }

        /// <summary>A matrix shaped like this image (channels, depth) from <paramref name="other"/>.</summary>
        private Cv.Mat Like(Cv.Mat other)
        {
            var result = ToChannels(other, ChannelNum);
            if (result.Depth() != Mat.Depth())
            {
                var scale = FullScale(Mat) / FullScale(result);
                result.ConvertTo(result, Mat.Type(), scale);
            }
            return result;
        }

        private void Replace(Cv.Mat mat)
        {
            if (ReferenceEquals(mat, _Mat)) return;
            var old = _Mat;
            _Mat = mat;
            old?.Dispose();
        }

        /// <summary>The part of <paramref name="rect"/> inside the image.</summary>
        private Cv.Rect Clip(Cv.Rect rect)
        {
            return rect.Intersect(new Cv.Rect(0, 0, Width, Height));
        }

        private static Cv.InterpolationFlags ToInterpolation(ResizeMode resizeMode)
        {
            switch (resizeMode)
            {
                case ResizeMode.NearestNeighbor: return Cv.InterpolationFlags.Nearest;
                case ResizeMode.Cubic: return Cv.InterpolationFlags.Cubic;
                case ResizeMode.Area: return Cv.InterpolationFlags.Area;
                case ResizeMode.Lanczos: return Cv.InterpolationFlags.Lanczos4;
                default: return Cv.InterpolationFlags.Linear;
            }
        }

        #endregion

        public void Dispose()
        {
            _Mat?.Dispose();
            _Mat = null;
            GC.SuppressFinalize(this);
        }
    }
}
