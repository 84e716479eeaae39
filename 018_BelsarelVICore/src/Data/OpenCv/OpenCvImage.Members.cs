using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Cv = OpenCvSharp;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage
    {
        #region New images

        public IImage Clone() { return new OpenCvImage(Mat.Clone()); }

        /// <summary>A copy of the part of <paramref name="rect"/> inside the image.</summary>
        public IImage Crop(Rectangle rect) { return Crop(rect.X, rect.Y, rect.Width, rect.Height); }

        public IImage Crop(int x, int y, int width, int height)
        {
            var rect = Clip(new Cv.Rect(x, y, width, height));
            if (rect.Width <= 0 || rect.Height <= 0) throw new ArgumentOutOfRangeException(nameof(width), $"({x}, {y}, {width}, {height}) lies outside the {Width}x{Height} image.");
            using var roi = new Cv.Mat(Mat, rect);
            return new OpenCvImage(roi.Clone());
        }

        public IImage CropRotatedRect(IBoundingBox boundingBox)
        {
            if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
            return CropRotatedRect(boundingBox.X, boundingBox.Y, boundingBox.Width, boundingBox.Height, boundingBox.Angle);
        }

        /// <summary>
        /// The box (x, y, width, height) turned by <paramref name="angle"/> degrees about its centre,
        /// cut out upright at width x height; outside the image is black.
        /// </summary>
        public IImage CropRotatedRect(int x, int y, int width, int height, double angle)
        {
            var result = new Cv.Mat();
            using var map = BoxToImage(x, y, width, height, angle);
            Cv.Cv2.WarpAffine(Mat, result, map, new Cv.Size(width, height),
                (angle == 0 ? Cv.InterpolationFlags.Nearest : Cv.InterpolationFlags.Linear) | Cv.InterpolationFlags.WarpInverseMap,
                Cv.BorderTypes.Constant, Cv.Scalar.All(0));
            return new OpenCvImage(result);
        }

        /// <summary>The affine map from box pixels to image pixels for a box turned about its centre.</summary>
        private static Cv.Mat BoxToImage(double x, double y, int width, int height, double angle)
        {
            double rad = angle * Math.PI / 180.0, cos = Math.Cos(rad), sin = Math.Sin(rad);
            // Pixel centres: box pixel u maps to centre + R (u + 0.5 - size / 2) - 0.5.
            double cx = x + width / 2.0, cy = y + height / 2.0;
            double ox = 0.5 - width / 2.0, oy = 0.5 - height / 2.0;
            var map = new Cv.Mat(2, 3, Cv.MatType.CV_64FC1);
            map.Set(0, 0, cos); map.Set(0, 1, -sin); map.Set(0, 2, cx + cos * ox - sin * oy - 0.5);
            map.Set(1, 0, sin); map.Set(1, 1, cos); map.Set(1, 2, cy + sin * ox + cos * oy - 0.5);
            return map;
        }

        public IImage CreateZeroedImage() { return CreateZeroedImage(ChannelNum); }

        /// <summary>A zeroed image of this size and depth with <paramref name="channelNum"/> channels.</summary>
        public IImage CreateZeroedImage(int channelNum)
        {
            return new OpenCvImage(new Cv.Mat(Height, Width, Cv.MatType.MakeType(Mat.Depth(), channelNum), Cv.Scalar.All(0)));
        }

        /// <summary><paramref name="image"/> brought to this image's size, channels and depth.</summary>
        public IImage CreateSameShapeImage(IImage image)
        {
            var mat = Like(Of(image).Mat);
            if (mat.Size() != Mat.Size()) Cv.Cv2.Resize(mat, mat, Mat.Size(), 0, 0, Cv.InterpolationFlags.Linear);
            return new OpenCvImage(mat);
        }

        public IImage CreateGrayscaledImage() { return new OpenCvImage(ToGray(Mat)); }

        /// <summary>A BGR copy (BGRA with <paramref name="isAlpha"/>).</summary>
        public IImage CreateColorImage(bool isAlpha = false) { return new OpenCvImage(ToChannels(Mat, isAlpha ? 4 : 3)); }

        /// <summary>An image of this size filled with one colour (BGR, or BGRA when <paramref name="isAlpha"/>, opaque).</summary>
        public IImage CreateColorImage(int r, int g, int b, bool isAlpha = false)
        {
            return new OpenCvImage(new Cv.Mat(Height, Width, Type8U(isAlpha ? 4 : 3), new Cv.Scalar(b, g, r, 255)));
        }

        /// <summary>One channel (Blue, Green, Red) of a colour image; a grey copy for the other colour types or a grey image.</summary>
        public IImage CreateSplitImage(ColorType colorType)
        {
            if (ChannelNum == 1) return Clone();
            var result = new Cv.Mat();
            switch (colorType)
            {
                case ColorType.Blue: Cv.Cv2.ExtractChannel(Mat, result, 0); break;
                case ColorType.Green: Cv.Cv2.ExtractChannel(Mat, result, 1); break;
                case ColorType.Red: Cv.Cv2.ExtractChannel(Mat, result, 2); break;
                default:
                    result.Dispose();
                    return CreateGrayscaledImage();
            }
            return new OpenCvImage(result);
        }

        /// <summary>The HSV form of a colour image (OpenCV ranges: hue 0-179, saturation and value 0-255).</summary>
        public IImage CreateHSVImage()
        {
            using var bgr = ToChannels(Mat, 3);
            var hsv = new Cv.Mat();
            Cv.Cv2.CvtColor(bgr, hsv, Cv.ColorConversionCodes.BGR2HSV);
            return new OpenCvImage(hsv);
        }

        /// <summary>The HLS form of a colour image (OpenCV ranges: hue 0-179, lightness and saturation 0-255).</summary>
        public IImage CreateHLSImage()
        {
            using var bgr = ToChannels(Mat, 3);
            var hls = new Cv.Mat();
            Cv.Cv2.CvtColor(bgr, hls, Cv.ColorConversionCodes.BGR2HLS);
            return new OpenCvImage(hls);
        }

        /// <summary>The grey image of the mean of a colour image's blue, green and red at each pixel.</summary>
        public IImage CreateChannelMeanImage()
        {
            using var bgr = ToChannels(Mat, 3);
            using var weights = new Cv.Mat(1, 3, Cv.MatType.CV_64FC1, Cv.Scalar.All(1.0 / 3));
            var mean = new Cv.Mat();
            Cv.Cv2.Transform(bgr, mean, weights);
            return new OpenCvImage(mean);
        }

        /// <summary>Binary (0/255) of the grey value above <paramref name="value"/> of full scale.</summary>
        public IImage CreateThresholdedImage(double value, bool inverse = false) { return new OpenCvImage(Binarize(Mat, value, inverse)); }

        /// <summary>Binary (0/255) of the grey level above <paramref name="value"/> (0-255).</summary>
        public IImage CreateThresholdedImage(int value, bool inverse = false) { return CreateThresholdedImage(value / 255.0, inverse); }

        public IImage CreateResizedImage(int width, int height, ResizeMode resizeMode = ResizeMode.Linear)
        {
            return new OpenCvImage(Resized(width, height, resizeMode));
        }

        private Cv.Mat Resized(int width, int height, ResizeMode resizeMode)
        {
            var result = new Cv.Mat();
            if (resizeMode != ResizeMode.CenterCrop)
            {
                Cv.Cv2.Resize(Mat, result, new Cv.Size(width, height), 0, 0, ToInterpolation(resizeMode));
                return result;
            }
            var scale = Math.Max((double)width / Width, (double)height / Height);
            int scaledWidth = Math.Max((int)Math.Ceiling(Width * scale), width), scaledHeight = Math.Max((int)Math.Ceiling(Height * scale), height);
            using var scaled = new Cv.Mat();
            Cv.Cv2.Resize(Mat, scaled, new Cv.Size(scaledWidth, scaledHeight), 0, 0, Cv.InterpolationFlags.Linear);
            using var roi = new Cv.Mat(scaled, new Cv.Rect((scaledWidth - width) / 2, (scaledHeight - height) / 2, width, height));
            roi.CopyTo(result);
            return result;
        }

        /// <summary>
        /// This image (the box's content, upright) turned as <paramref name="boundingBox"/> is, on a
        /// black canvas the size of <see cref="IBoundingBox.GetRotatedRectangle"/>.
        /// </summary>
        public IImage CreateRotatedImage(IBoundingBox boundingBox)
        {
            if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
            var bounds = boundingBox.GetRotatedRectangle();
            var canvas = new OpenCvImage(new Cv.Mat(bounds.Height, bounds.Width, Mat.Type(), Cv.Scalar.All(0)));
            canvas.PasteRotatedImage(this, boundingBox.X - bounds.X, boundingBox.Y - bounds.Y, boundingBox.Angle);
            return canvas;
        }

        public IImage CreateBitwiseNotImage()
        {
            var clone = (OpenCvImage)Clone();
            clone.BitwiseNot();
            return clone;
        }

        public IImage CreateBitwiseORImage(IImage image)
        {
            var clone = (OpenCvImage)Clone();
            clone.BitwiseOR(image);
            return clone;
        }

        /// <summary>This image less <paramref name="image"/>, saturating at zero.</summary>
        public IImage CreateSubtractImage(IImage image)
        {
            using var other = Like(Of(image).Mat);
            var result = new Cv.Mat();
            Cv.Cv2.Subtract(Mat, other, result);
            return new OpenCvImage(result);
        }

        /// <summary>weight × this + (1 − weight) × <paramref name="image"/>.</summary>
        public IImage CreateAddWeightedImage(IImage image, double weight)
        {
            using var other = Like(Of(image).Mat);
            var result = new Cv.Mat();
            Cv.Cv2.AddWeighted(Mat, weight, other, 1 - weight, 0, result);
            return new OpenCvImage(result);
        }

        /// <summary>The weighted blend where <paramref name="mask"/> is on; this image elsewhere.</summary>
        public IImage CreateAddWeightedImage(IImage image, IImage mask, double weight)
        {
            var blended = (OpenCvImage)CreateAddWeightedImage(image, weight);
            if (mask == null) return blended;
            using (blended)
            using (var maskMat = ToMask(mask, Mat.Size()))
            {
                var result = Mat.Clone();
                blended.Mat.CopyTo(result, maskMat);
                return new OpenCvImage(result);
            }
        }

        /// <summary>An image of this shape filled with this image's mean colour.</summary>
        public IImage CreateMeanImage()
        {
            return new OpenCvImage(new Cv.Mat(Height, Width, Mat.Type(), Cv.Cv2.Mean(Mat)));
        }

        public IImage CreateEqualizeHistGrayImage()
        {
            using var gray = ToGray8();
            var result = new Cv.Mat();
            Cv.Cv2.EqualizeHist(gray, result);
            return new OpenCvImage(result);
        }

        /// <summary>Contrast-limited adaptive histogram equalisation (on the lightness of a colour image).</summary>
        public IImage CreateCLAHEImage(int tileSize, double clipLimit)
        {
            using var clahe = Cv.Cv2.CreateCLAHE(clipLimit, new Cv.Size(Math.Max(tileSize, 1), Math.Max(tileSize, 1)));
            return new OpenCvImage(ApplyToLightness(gray => { var r = new Cv.Mat(); clahe.Apply(gray, r); return r; }));
        }

        public IImage CreateGammaImage(double gamma)
        {
            var clone = (OpenCvImage)Clone();
            clone.GammaImage(gamma);
            return clone;
        }

        public IImage CreateFillMaskImage(IImage mask, Color color)
        {
            var clone = (OpenCvImage)Clone();
            clone.FillMaskImage(mask, color);
            return clone;
        }

        /// <summary>The outlines of the non-zero regions of <paramref name="image"/>, with their holes when <paramref name="hasHoles"/>.</summary>
        public IList<IContour> CreateContours(IImage image, bool hasHoles)
        {
            using var binary = Binarize(Of(image ?? this).Mat, 0, false);
            Cv.Cv2.FindContours(binary, out Cv.Point[][] contours, out Cv.HierarchyIndex[] hierarchy,
                hasHoles ? Cv.RetrievalModes.CComp : Cv.RetrievalModes.External, Cv.ContourApproximationModes.ApproxNone);
            var result = new List<IContour>();
            for (int i = 0; i < contours.Length; i++)
            {
                if (hierarchy[i].Parent >= 0) continue;
                var holes = new List<Cv.Point[]>();
                for (int child = hierarchy[i].Child; child >= 0; child = hierarchy[child].Next)
                    holes.Add(contours[child]);
                result.Add(new Contour(result.Count, contours[i], holes));
            }
            return result;
        }

        /// <summary>The grey value as a JET colour map (blue low, red high), BGR.</summary>
        public IImage CreateHeatmapImage()
        {
            using var gray = ToGray8();
            var result = new Cv.Mat();
            Cv.Cv2.ApplyColorMap(gray, result, Cv.ColormapTypes.Jet);
            return new OpenCvImage(result);
        }

        /// <summary>
        /// A BGRA heat map showing only the regions above <paramref name="threshold"/> (transparent
        /// elsewhere), with their rectangles drawn when <paramref name="drawRectangle"/>.
        /// </summary>
        public IImage CreateHeatmapImage(double threshold, bool drawRectangle, out IList<IBlob> blobs)
        {
            blobs = GetConnectedComponetBlobs(threshold);
            using var heat = (OpenCvImage)CreateHeatmapImage();
            using var mask = Binarize(Mat, threshold, false);
            var result = new Cv.Mat();
            Cv.Cv2.CvtColor(heat.Mat, result, Cv.ColorConversionCodes.BGR2BGRA);
            Cv.Cv2.InsertChannel(mask, result, 3);
            if (drawRectangle)
                foreach (var blob in blobs)
                    Cv.Cv2.Rectangle(result, new Cv.Rect(blob.Left, blob.Top, blob.Width, blob.Height), new Cv.Scalar(0, 0, 255, 255), 1);
            return new OpenCvImage(result);
        }

        /// <summary>This image as BGRA with the grey value of <paramref name="alpha"/> as its alpha channel.</summary>
        public IImage CreateAlphaImage(IImage alpha)
        {
            var result = ToChannels(To8U(Mat), 4);
            using var alphaMat = ToGray(To8U(Of(alpha).Mat));
            if (alphaMat.Size() != result.Size()) Cv.Cv2.Resize(alphaMat, alphaMat, result.Size());
            Cv.Cv2.InsertChannel(alphaMat, result, 3);
            return new OpenCvImage(result);
        }

        /// <summary>A copy of this image with <paramref name="foreground"/> laid over it where <paramref name="mask"/> is on.</summary>
        public IImage CreateForegroundImage(IImage foreground, IImage mask)
        {
            var result = Mat.Clone();
            using var fore = Like(Of(foreground).Mat);
            using var maskMat = ToMask(mask ?? foreground, Mat.Size());
            if (fore.Size() != result.Size()) Cv.Cv2.Resize(fore, fore, result.Size());
            fore.CopyTo(result, maskMat);
            return new OpenCvImage(result);
        }

        /// <summary>A grey mask of this size with the (turned) boxes filled with 255.</summary>
        public IImage CreateROIMaskImage(IReadOnlyList<IBoundingBox> rois)
        {
            var mask = new OpenCvImage(new Cv.Mat(Height, Width, Cv.MatType.CV_8UC1, Cv.Scalar.All(0)));
            foreach (var roi in rois ?? new IBoundingBox[0])
            {
                var corners = (roi as BoundingBox ?? new BoundingBox(roi.Rect, roi.Angle)).GetCorners();
                Cv.Cv2.FillConvexPoly(mask.Mat, corners.Select(p => new Cv.Point((int)Math.Round(p.X), (int)Math.Round(p.Y))).ToArray(), Cv.Scalar.All(255));
            }
            return mask;
        }

        /// <summary>This image repeated over <paramref name="size"/>.</summary>
        public IImage CreateTileImage(Size size)
        {
            var result = new Cv.Mat();
            int nx = (size.Width + Width - 1) / Width, ny = (size.Height + Height - 1) / Height;
            using var repeated = new Cv.Mat();
            Cv.Cv2.Repeat(Mat, Math.Max(ny, 1), Math.Max(nx, 1), repeated);
            using var roi = new Cv.Mat(repeated, new Cv.Rect(0, 0, size.Width, size.Height));
            roi.CopyTo(result);
            return new OpenCvImage(result);
        }

        /// <summary>A grey mask (255) of the region of the seed's grey value connected to it.</summary>
        public IImage CreateGrayFloodFill(Point seedPoint)
        {
            using var gray = ToGray8();
            var mask = new Cv.Mat(Height + 2, Width + 2, Cv.MatType.CV_8UC1, Cv.Scalar.All(0));
            Cv.Cv2.FloodFill(gray, mask, new Cv.Point(seedPoint.X, seedPoint.Y), Cv.Scalar.All(0), out _, Cv.Scalar.All(0), Cv.Scalar.All(0),
                Cv.FloodFillFlags.Link8 | Cv.FloodFillFlags.MaskOnly | (Cv.FloodFillFlags)(255 << 8));
            using (mask)
            using (var roi = new Cv.Mat(mask, new Cv.Rect(1, 1, Width, Height)))
                return new OpenCvImage(roi.Clone());
        }

        /// <summary>SLIC superpixels, computed on a copy scaled by <paramref name="resizeRatio"/> and labelled back at full size.</summary>
        public ISuperPixel CreateSuperPixel(int regionSize, float ruler, int numIterations, int minElementSize, double resizeRatio)
        {
            return new SuperPixel(this, regionSize, ruler, numIterations, minElementSize, resizeRatio);
        }

        /// <summary>The distinct labels (of this 32-bit label image) under the non-zero pixels of <paramref name="mask"/>.</summary>
        public IList<int> GetLabels(IImage mask)
        {
            using var maskMat = ToMask(mask, Mat.Size());
            using var labels = new Cv.Mat();
            Mat.ConvertTo(labels, Cv.MatType.CV_32SC1);
            var result = new HashSet<int>();
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    if (maskMat.At<byte>(y, x) != 0) result.Add(labels.At<int>(y, x));
            return result.OrderBy(label => label).ToList();
        }

        public IImage GetBlobImage(IBlob blob)
        {
            if (blob == null) throw new ArgumentNullException(nameof(blob));
            return blob.GetBlobImage(this);
        }

        /// <summary>The upright rectangle around the non-zero pixels.</summary>
        public Rectangle CalculateBoundingRect()
        {
            using var binary = Binarize(Mat, 0, false);
            var rect = Cv.Cv2.BoundingRect(binary);
            return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>A grey mask (255) of the connected region numbered <paramref name="label"/> of the binary of this image at <paramref name="threshold"/>.</summary>
        internal IImage CreateLabelImage(double threshold, int label)
        {
            using var binary = Binarize(Mat, threshold, false);
            using var labels = new Cv.Mat();
            Cv.Cv2.ConnectedComponents(binary, labels, Cv.PixelConnectivity.Connectivity8, Cv.MatType.CV_32S);
            var result = new Cv.Mat();
            Cv.Cv2.Compare(labels, Cv.Scalar.All(label), result, Cv.CmpTypes.EQ);
            return new OpenCvImage(result);
        }

        #endregion

        #region Values

        /// <summary>The image encoded as ".png", ".jpg", ".bmp"... (a leading dot may be left out); float maps are stored as 0-255.</summary>
        public byte[] ToBytes(string extension)
        {
            if (string.IsNullOrEmpty(extension)) throw new ArgumentNullException(nameof(extension));
            if (!extension.StartsWith(".")) extension = "." + extension;
            using var mat = To8U(Mat);
            return mat.ImEncode(extension);
        }

        public IList<IImage> Split()
        {
            return Mat.Split().Select(channel => (IImage)new OpenCvImage(channel)).ToList();
        }

        /// <summary>The largest value of any pixel and channel.</summary>
        public double Max()
        {
            using var flat = Mat.Reshape(1);
            Cv.Cv2.MinMaxLoc(flat, out _, out double max);
            return max;
        }

        /// <summary>SHA-256 (hex) of the size, type and pixels.</summary>
        public string GetSha256()
        {
            using var sha = SHA256.Create();
            var header = BitConverter.GetBytes(Width).Concat(BitConverter.GetBytes(Height)).Concat(BitConverter.GetBytes(Mat.Type().Value)).ToArray();
            sha.TransformBlock(header, 0, header.Length, null, 0);
            using var continuous = Mat.Clone();
            var bytes = new byte[continuous.Total() * continuous.ElemSize()];
            System.Runtime.InteropServices.Marshal.Copy(continuous.Data, bytes, 0, bytes.Length);
            sha.TransformFinalBlock(bytes, 0, bytes.Length);
            return Convert.ToHexString(sha.Hash).ToLowerInvariant();
        }

        /// <summary>
        /// The 8-connected regions of the grey value above <paramref name="threshold"/> of full scale
        /// (0.5 when null), in label order.
        /// </summary>
        public IList<IBlob> GetConnectedComponetBlobs(double? threshold = null)
        {
            var ratio = threshold ?? 0.5;
            using var binary = Binarize(Mat, ratio, false);
            using var labels = new Cv.Mat();
            using var stats = new Cv.Mat();
            using var centroids = new Cv.Mat();
            int count = Cv.Cv2.ConnectedComponentsWithStats(binary, labels, stats, centroids, Cv.PixelConnectivity.Connectivity8, Cv.MatType.CV_32S);
            var blobs = new List<IBlob>();
            for (int label = 1; label < count; label++)
            {
                blobs.Add(new Blob
                {
                    Rect = new Rectangle(stats.At<int>(label, 0), stats.At<int>(label, 1), stats.At<int>(label, 2), stats.At<int>(label, 3)),
                    Area = stats.At<int>(label, 4),
                    Centroid = new PointD(centroids.At<double>(label, 0), centroids.At<double>(label, 1)),
                    Label = label,
                    Threshold = ratio,
                });
            }
            return blobs;
        }

        #endregion

        #region In place

        public void Resize(int width, int height, ResizeMode resizeMode = ResizeMode.Linear)
        {
            Replace(Resized(width, height, resizeMode));
        }

        /// <summary>Copies <paramref name="image"/> (brought to this image's channels and depth) to (x, y), through <paramref name="mask"/> when given; what falls outside is dropped.</summary>
        public void PasteImage(IImage image, int x, int y, IImage mask = null)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            var target = Clip(new Cv.Rect(x, y, image.Width, image.Height));
            if (target.Width <= 0 || target.Height <= 0) return;
            var sourceRect = new Cv.Rect(target.X - x, target.Y - y, target.Width, target.Height);
            using var source = Like(Of(image).Mat);
            using var sourceRoi = new Cv.Mat(source, sourceRect);
            using var targetRoi = new Cv.Mat(Mat, target);
            if (mask == null)
            {
                sourceRoi.CopyTo(targetRoi);
                return;
            }
            using var maskMat = ToMask(mask, source.Size());
            using var maskRoi = new Cv.Mat(maskMat, sourceRect);
            sourceRoi.CopyTo(targetRoi, maskRoi);
        }

        /// <summary>Lays <paramref name="source"/> into the box (x, y, its size) turned by <paramref name="angle"/> degrees about its centre: the inverse of CropRotatedRect.</summary>
        public void PasteRotatedImage(IImage source, int x, int y, double angle)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (angle == 0)
            {
                PasteImage(source, x, y);
                return;
            }
            using var src = Like(Of(source).Mat);
            using var map = BoxToImage(x, y, source.Width, source.Height, angle);
            using var warped = new Cv.Mat();
            using var mask = new Cv.Mat();
            using var ones = new Cv.Mat(src.Size(), Cv.MatType.CV_8UC1, Cv.Scalar.All(255));
            Cv.Cv2.WarpAffine(src, warped, map, Mat.Size(), Cv.InterpolationFlags.Linear, Cv.BorderTypes.Constant, Cv.Scalar.All(0));
            Cv.Cv2.WarpAffine(ones, mask, map, Mat.Size(), Cv.InterpolationFlags.Nearest, Cv.BorderTypes.Constant, Cv.Scalar.All(0));
            warped.CopyTo(Mat, mask);
        }

        public void BitwiseAnd(IImage image, IImage mask = null)
        {
            using var other = SameSize(image);
            if (mask == null)
            {
                Cv.Cv2.BitwiseAnd(Mat, other, Mat);
                return;
            }
            using var maskMat = ToMask(mask, Mat.Size());
            using var result = new Cv.Mat(Mat.Size(), Mat.Type(), Cv.Scalar.All(0));
            Cv.Cv2.BitwiseAnd(Mat, other, result, maskMat);
            result.CopyTo(Mat);
        }

        public void BitwiseOR(IImage image)
        {
            using var other = SameSize(image);
            if (Mat.Depth() == Cv.MatType.CV_8U) Cv.Cv2.BitwiseOr(Mat, other, Mat);
            else Cv.Cv2.Max(Mat, other, Mat);
        }

        /// <summary>ORs <paramref name="image"/> into this image at (x, y); what falls outside is dropped.</summary>
        public void BitwiseORIntersected(IImage image, int x, int y)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            var target = Clip(new Cv.Rect(x, y, image.Width, image.Height));
            if (target.Width <= 0 || target.Height <= 0) return;
            using var source = Like(Of(image).Mat);
            using var sourceRoi = new Cv.Mat(source, new Cv.Rect(target.X - x, target.Y - y, target.Width, target.Height));
            using var targetRoi = new Cv.Mat(Mat, target);
            if (Mat.Depth() == Cv.MatType.CV_8U) Cv.Cv2.BitwiseOr(targetRoi, sourceRoi, targetRoi);
            else Cv.Cv2.Max(targetRoi, sourceRoi, targetRoi);
        }

        /// <summary>Inverts the image (full scale less the value for float maps).</summary>
        public void BitwiseNot()
        {
            if (Mat.Depth() == Cv.MatType.CV_8U || Mat.Depth() == Cv.MatType.CV_16U) Cv.Cv2.BitwiseNot(Mat, Mat);
            else Cv.Cv2.Subtract(Cv.Scalar.All(FullScale(Mat)), Mat, Mat);
        }

        public void AbsoluteDifference(IImage image)
        {
            using var other = SameSize(image);
            Cv.Cv2.Absdiff(Mat, other, Mat);
        }

        /// <summary>Turns the image into binary (0/255 grey) of the grey value above <paramref name="value"/> of full scale.</summary>
        public void Threshold(double value, bool inverse = false) { Replace(Binarize(Mat, value, inverse)); }

        /// <summary>Binary by Otsu's threshold.</summary>
        public void ThresholdAuto(bool inverse)
        {
            using var gray = ToGray8();
            var result = new Cv.Mat();
            Cv.Cv2.Threshold(gray, result, 0, 255, (inverse ? Cv.ThresholdTypes.BinaryInv : Cv.ThresholdTypes.Binary) | Cv.ThresholdTypes.Otsu);
            Replace(result);
        }

        /// <summary>Binary against the local (mean or Gaussian) mean less <paramref name="c"/> over <paramref name="blockSize"/> (made odd, at least 3).</summary>
        public void AdaptiveThreshold(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c)
        {
            using var gray = ToGray8();
            var result = new Cv.Mat();
            Cv.Cv2.AdaptiveThreshold(gray, result, 255,
                adaptiveThresholdType == AdaptiveThresholdType.Gaussian ? Cv.AdaptiveThresholdTypes.GaussianC : Cv.AdaptiveThresholdTypes.MeanC,
                inverse ? Cv.ThresholdTypes.BinaryInv : Cv.ThresholdTypes.Binary, OddKernel(blockSize, 3), c);
            Replace(result);
        }

        /// <summary>Binary at <paramref name="threshold"/>, without the regions smaller than <paramref name="minAreaThreshold"/> pixels.</summary>
        public void ThresholdBlob(double threshold, int minAreaThreshold = 0)
        {
            using var binary = Binarize(Mat, threshold, false);
            using var labels = new Cv.Mat();
            using var stats = new Cv.Mat();
            using var centroids = new Cv.Mat();
            int count = Cv.Cv2.ConnectedComponentsWithStats(binary, labels, stats, centroids, Cv.PixelConnectivity.Connectivity8, Cv.MatType.CV_32S);
            for (int label = 1; label < count; label++)
            {
                if (stats.At<int>(label, 4) >= minAreaThreshold) continue;
                // Only the region's own rectangle can hold its label.
                var rect = new Cv.Rect(stats.At<int>(label, 0), stats.At<int>(label, 1), stats.At<int>(label, 2), stats.At<int>(label, 3));
                using var labelsRoi = new Cv.Mat(labels, rect);
                using var binaryRoi = new Cv.Mat(binary, rect);
                using var small = new Cv.Mat();
                Cv.Cv2.Compare(labelsRoi, Cv.Scalar.All(label), small, Cv.CmpTypes.EQ);
                binaryRoi.SetTo(Cv.Scalar.All(0), small);
            }
            Replace(binary.Clone());
        }

        /// <summary>
        /// A grey-level morphology operation with a kernel of <paramref name="kernelSize"/> (at least 1).
        /// <paramref name="isBinary"/> marks a binary mask, which the operation keeps binary.
        /// </summary>
        public void Morphology(MorphologyType morphologyType, int kernelSize, KernelShape kernelShape = KernelShape.Rectangle, bool isBinary = false)
        {
            var shape = kernelShape == KernelShape.Ellipse ? Cv.MorphShapes.Ellipse : kernelShape == KernelShape.Cross ? Cv.MorphShapes.Cross : Cv.MorphShapes.Rect;
            using var kernel = Cv.Cv2.GetStructuringElement(shape, new Cv.Size(Math.Max(kernelSize, 1), Math.Max(kernelSize, 1)));
            Cv.MorphTypes type;
            switch (morphologyType)
            {
                case MorphologyType.Erode: type = Cv.MorphTypes.Erode; break;
                case MorphologyType.Dilate: type = Cv.MorphTypes.Dilate; break;
                case MorphologyType.Open: type = Cv.MorphTypes.Open; break;
                case MorphologyType.Close: type = Cv.MorphTypes.Close; break;
                case MorphologyType.Gradient: type = Cv.MorphTypes.Gradient; break;
                default: throw new ArgumentOutOfRangeException(nameof(morphologyType));
            }
            Cv.Cv2.MorphologyEx(Mat, Mat, type, kernel);
        }

        public void GaussianFilter(int kernelSize, double sigma = 0)
        {
            var k = OddKernel(kernelSize, 1);
            Cv.Cv2.GaussianBlur(Mat, Mat, new Cv.Size(k, k), sigma);
        }

        public void Blur(int kernelSize)
        {
            var k = Math.Max(kernelSize, 1);
            Cv.Cv2.Blur(Mat, Mat, new Cv.Size(k, k));
        }

        public void MedianFilter(int kernelSize)
        {
            var result = new Cv.Mat();
            Cv.Cv2.MedianBlur(Mat, result, OddKernel(kernelSize, 3));
            Replace(result);
        }

        public void BilateralFilter(int d, double sigmaSpace, double sigmaColor)
        {
            var result = new Cv.Mat();
            using var src = Mat.Channels() == 4 ? ToChannels(Mat, 3) : Mat.Clone();
            Cv.Cv2.BilateralFilter(src, result, d, sigmaColor, sigmaSpace);
            Replace(result);
        }

        /// <summary>Absolute Laplacian with an aperture of <paramref name="kernelSize"/>.</summary>
        public void LaplacianFilter(int kernelSize)
        {
            using var derivative = new Cv.Mat();
            Cv.Cv2.Laplacian(Mat, derivative, Cv.MatType.CV_32F, OddKernel(kernelSize, 1));
            Replace(FromDerivative(derivative));
        }

        /// <summary>Absolute Sobel derivative of the given orders.</summary>
        public void SobelFilter(int xOrder, int yOrder, int kernelSize)
        {
            using var derivative = new Cv.Mat();
            Cv.Cv2.Sobel(Mat, derivative, Cv.MatType.CV_32F, xOrder, yOrder, OddKernel(kernelSize, 1));
            Replace(FromDerivative(derivative));
        }

        /// <summary>Edge strength (sum of the absolute horizontal and vertical Prewitt responses).</summary>
        public void PrewittFilter()
        {
            using var kx = new Cv.Mat(3, 3, Cv.MatType.CV_32FC1);
            using var ky = new Cv.Mat(3, 3, Cv.MatType.CV_32FC1);
            for (int i = 0; i < 3; i++)
            {
                kx.Set(i, 0, -1f); kx.Set(i, 1, 0f); kx.Set(i, 2, 1f);
                ky.Set(0, i, -1f); ky.Set(1, i, 0f); ky.Set(2, i, 1f);
            }
            using var dx = new Cv.Mat();
            using var dy = new Cv.Mat();
            Cv.Cv2.Filter2D(Mat, dx, Cv.MatType.CV_32F, kx);
            Cv.Cv2.Filter2D(Mat, dy, Cv.MatType.CV_32F, ky);
            using var sum = new Cv.Mat();
            Cv.Cv2.Add(dx.Abs(), dy.Abs(), sum);
            Replace(FromDerivative(sum));
        }

        /// <summary>Sharpens: value + k × (value − 3×3 mean).</summary>
        public void UnSharpMaskingFilter(int k)
        {
            using var kernel = new Cv.Mat(3, 3, Cv.MatType.CV_32FC1, Cv.Scalar.All(-k / 9.0));
            kernel.Set(1, 1, (float)(1 + 8.0 * k / 9.0));
            Cv.Cv2.Filter2D(Mat, Mat, -1, kernel);
        }

        /// <summary>value × contrast + brightness (brightness in 0-255 units).</summary>
        public void ConvertBrightnessAndContrast(double contrast, double brightness)
        {
            Mat.ConvertTo(Mat, Mat.Type(), contrast, brightness * FullScale(Mat) / 255.0);
        }

        /// <summary>Gamma correction: full × (value / full)^(1 / gamma).</summary>
        public void GammaImage(double gamma)
        {
            if (gamma <= 0) throw new ArgumentOutOfRangeException(nameof(gamma));
            if (Mat.Depth() == Cv.MatType.CV_8U)
            {
                using var lut = new Cv.Mat(1, 256, Cv.MatType.CV_8UC1);
                for (int i = 0; i < 256; i++) lut.Set(0, i, (byte)Math.Round(255.0 * Math.Pow(i / 255.0, 1.0 / gamma)));
                Cv.Cv2.LUT(Mat, lut, Mat);
                return;
            }
            var full = FullScale(Mat);
            using var normalized = new Cv.Mat();
            Mat.ConvertTo(normalized, Cv.MatType.MakeType(Cv.MatType.CV_64F, ChannelNum), 1.0 / full);
            Cv.Cv2.Pow(normalized, 1.0 / gamma, normalized);
            normalized.ConvertTo(Mat, Mat.Type(), full);
        }

        /// <summary>Histogram equalisation of the grey value (of the lightness of a colour image).</summary>
        public void EqualizeHistImage()
        {
            Replace(ApplyToLightness(gray => { var r = new Cv.Mat(); Cv.Cv2.EqualizeHist(gray, r); return r; }));
        }

        /// <summary>Turns a colour image grey (NTSC weights).</summary>
        public void GrayscaledImage() { if (ChannelNum != 1) Replace(ToGray(Mat)); }

        public void ConvertChannel(int channelNum) { if (channelNum != ChannelNum) Replace(ToChannels(Mat, channelNum)); }

        /// <summary>
        /// Refines this score map or mask by watershed over <paramref name="image"/>: above
        /// <paramref name="upperThreshold"/> is sure foreground, below <paramref name="lowerThreshold"/>
        /// sure background (fractions of full scale); the result is the binary foreground.
        /// </summary>
        public void WaterShedCorrect(IImage image, double upperThreshold, double lowerThreshold)
        {
            using var foreground = Binarize(Mat, upperThreshold, false);
            using var background = Binarize(Mat, lowerThreshold, true);
            using var markers = new Cv.Mat(Mat.Size(), Cv.MatType.CV_32SC1, Cv.Scalar.All(0));
            markers.SetTo(Cv.Scalar.All(1), background);
            using var foregroundLabels = new Cv.Mat();
            int count = Cv.Cv2.ConnectedComponents(foreground, foregroundLabels, Cv.PixelConnectivity.Connectivity8, Cv.MatType.CV_32S);
            using var shifted = new Cv.Mat();
            Cv.Cv2.Add(foregroundLabels, Cv.Scalar.All(1), shifted);
            shifted.CopyTo(markers, foreground);
            using var color = ToChannels(To8U(Of(image).Mat), 3);
            if (color.Size() != Mat.Size()) Cv.Cv2.Resize(color, color, Mat.Size());
            Cv.Cv2.Watershed(color, markers);
            var result = new Cv.Mat();
            Cv.Cv2.Compare(markers, Cv.Scalar.All(1), result, Cv.CmpTypes.GT);
            Replace(result);
        }

        /// <summary>Fills the holes of the binary image whose area lies between the bounds (a negative maximum is no limit).</summary>
        public void FillContours(int minArea, int maxArea)
        {
            using var binary = Binarize(Mat, 0.5, false);
            Cv.Cv2.FindContours(binary, out Cv.Point[][] contours, out Cv.HierarchyIndex[] hierarchy, Cv.RetrievalModes.CComp, Cv.ContourApproximationModes.ApproxNone);
            var result = binary.Clone();
            for (int i = 0; i < contours.Length; i++)
            {
                if (hierarchy[i].Parent < 0) continue;
                var area = Cv.Cv2.ContourArea(contours[i]);
                if (ContourList.InRange(area, minArea, maxArea))
                    Cv.Cv2.DrawContours(result, contours, i, Cv.Scalar.All(255), -1);
            }
            Replace(result);
        }

        /// <summary>Sets the pixels where <paramref name="mask"/> is non-zero to <paramref name="color"/>.</summary>
        public void FillMaskImage(IImage mask, Color color)
        {
            if (mask == null) throw new ArgumentNullException(nameof(mask));
            using var maskMat = ToMask(mask, Mat.Size());
            Mat.SetTo(ToScalar(color, Mat), maskMat);
        }

        /// <summary>Sets the pixels where <paramref name="mask"/> is above <paramref name="threshold"/> (not above, with inverse) to <paramref name="color"/>.</summary>
        public void MaskColorDesignation(IImage mask, double threshold, bool inverse, Color color)
        {
            if (mask == null) throw new ArgumentNullException(nameof(mask));
            using var maskMat = Binarize(Of(mask).Mat, threshold, inverse);
            if (maskMat.Size() != Mat.Size()) Cv.Cv2.Resize(maskMat, maskMat, Mat.Size(), 0, 0, Cv.InterpolationFlags.Nearest);
            Mat.SetTo(ToScalar(color, Mat), maskMat);
        }

        #endregion

        #region Drawing

        public void DrawRect(Rectangle rect, Color color, int thickness, int shift = 0, bool isFill = false)
        {
            DrawRect(rect.X, rect.Y, rect.Width, rect.Height, color, thickness, shift, isFill);
        }

        /// <summary>A rectangle outline of <paramref name="thickness"/> (filled with <paramref name="isFill"/>); <paramref name="shift"/> is the fractional bits of the coordinates.</summary>
        public void DrawRect(int x, int y, int width, int height, Color color, int thickness = 1, int shift = 0, bool isFill = false)
        {
            var scale = 1 << Math.Max(shift, 0);
            Cv.Cv2.Rectangle(Mat, new Cv.Point(x, y), new Cv.Point(x + width - scale, y + height - scale), ToScalar(color, Mat),
                isFill ? -1 : Math.Max(thickness, 1), Cv.LineTypes.Link8, shift);
        }

        /// <summary>A rectangle outline in dashes of <paramref name="columns"/> pixels taking the colours in turn.</summary>
        public void DrawMultiColorRect(Rectangle rect, List<Color> colors, int thickness, int columns)
        {
            if (colors == null || colors.Count == 0) return;
            if (colors.Count == 1 || columns <= 0)
            {
                DrawRect(rect, colors[0], thickness);
                return;
            }
            var corners = new[] { new Point(rect.Left, rect.Top), new Point(rect.Right - 1, rect.Top), new Point(rect.Right - 1, rect.Bottom - 1), new Point(rect.Left, rect.Bottom - 1) };
            int index = 0;
            for (int side = 0; side < 4; side++)
            {
                var from = corners[side];
                var to = corners[(side + 1) % 4];
                var length = Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y));
                for (int start = 0; start < length; start += columns)
                {
                    var end = Math.Min(start + columns, length);
                    var p0 = new Point(from.X + (to.X - from.X) * start / Math.Max(length, 1), from.Y + (to.Y - from.Y) * start / Math.Max(length, 1));
                    var p1 = new Point(from.X + (to.X - from.X) * end / Math.Max(length, 1), from.Y + (to.Y - from.Y) * end / Math.Max(length, 1));
                    DrawLine(p0, p1, colors[index++ % colors.Count], thickness);
                }
            }
        }

        /// <summary>A full-height line at bin <paramref name="x"/> of <paramref name="columns"/> equal columns across the image.</summary>
        public void DrawVerticalLine(int x, int columns, Color color)
        {
            var position = columns > 0 ? (int)Math.Round((double)x * Width / columns) : x;
            position = Math.Min(Math.Max(position, 0), Width - 1);
            Cv.Cv2.Line(Mat, new Cv.Point(position, 0), new Cv.Point(position, Height - 1), ToScalar(color, Mat), 1);
        }

        public void DrawLine(Point point0, Point point1, Color color, int thickness)
        {
            Cv.Cv2.Line(Mat, new Cv.Point(point0.X, point0.Y), new Cv.Point(point1.X, point1.Y), ToScalar(color, Mat), Math.Max(thickness, 1));
        }

        internal void DrawCircle(Point center, int radius, Color color, int thickness)
        {
            Cv.Cv2.Circle(Mat, new Cv.Point(center.X, center.Y), Math.Max(radius, 0), ToScalar(color, Mat), thickness < 0 ? -1 : Math.Max(thickness, 1));
        }

        internal void DrawPolyline(Cv.Point[] points, Color color, int thickness, int offsetX, int offsetY)
        {
            if (points.Length == 0) return;
            var moved = points.Select(p => new Cv.Point(p.X + offsetX, p.Y + offsetY)).ToArray();
            if (thickness < 0) Cv.Cv2.FillPoly(Mat, new[] { moved }, ToScalar(color, Mat));
            else Cv.Cv2.Polylines(Mat, new[] { moved }, true, ToScalar(color, Mat), Math.Max(thickness, 1));
        }

        /// <summary>Fills the outline (first) less its holes (the rest) with the even-odd rule.</summary>
        internal void FillPolygons(IEnumerable<Cv.Point[]> polygons, Color color)
        {
            Cv.Cv2.FillPoly(Mat, polygons.Where(p => p.Length > 0).ToArray(), ToScalar(color, Mat));
        }

        /// <summary>Writes the image in the format of the file's extension, PNG for a path without one.</summary>
        public void SaveImage(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));
            var extension = Path.GetExtension(filePath);
            File.WriteAllBytes(filePath, ToBytes(extension.Length == 0 ? ".png" : extension));
        }

        #endregion

        #region Private helpers

        private static int OddKernel(int size, int minimum)
        {
            size = Math.Max(size, minimum);
            return size % 2 == 0 ? size + 1 : size;
        }

        private Cv.Mat ToGray8()
        {
            using var eight = To8U(Mat);
            return ToGray(eight);
        }

        /// <summary>An 8-bit copy (float maps scaled from 0-1 to 0-255).</summary>
        private static Cv.Mat To8U(Cv.Mat mat)
        {
            var result = new Cv.Mat();
            if (mat.Depth() == Cv.MatType.CV_8U) mat.CopyTo(result);
            else mat.ConvertTo(result, Type8U(mat.Channels()), 255.0 / FullScale(mat));
            return result;
        }

        /// <summary>An absolute derivative brought back to this image's type.</summary>
        private Cv.Mat FromDerivative(Cv.Mat derivative)
        {
            var result = new Cv.Mat();
            using var abs = derivative.Abs().ToMat();
            abs.ConvertTo(result, Mat.Type());
            return result;
        }

        /// <summary><paramref name="image"/> with this image's channels and depth, which must be of this size.</summary>
        private Cv.Mat SameSize(IImage image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            if (image.Width != Width || image.Height != Height)
                throw new ArgumentException($"The image is {image.Width}x{image.Height}, not {Width}x{Height}.", nameof(image));
            return Like(Of(image).Mat);
        }

        /// <summary>Applies <paramref name="apply"/> to the grey image, or to the Y channel of a colour one.</summary>
        private Cv.Mat ApplyToLightness(Func<Cv.Mat, Cv.Mat> apply)
        {
            using var eight = To8U(Mat);
            if (eight.Channels() == 1) return apply(eight);
            using var bgr = ToChannels(eight, 3);
            using var ycrcb = new Cv.Mat();
            Cv.Cv2.CvtColor(bgr, ycrcb, Cv.ColorConversionCodes.BGR2YCrCb);
            var channels = ycrcb.Split();
            try
            {
                using var y = apply(channels[0]);
                y.CopyTo(channels[0]);
                Cv.Cv2.Merge(channels, ycrcb);
            }
            finally
            {
                foreach (var channel in channels) channel.Dispose();
            }
            var result = new Cv.Mat();
            Cv.Cv2.CvtColor(ycrcb, result, Cv.ColorConversionCodes.YCrCb2BGR);
            return ToChannels(result, ChannelNum);
        }

        #endregion
    }
}
