/*
 * Turns a raw mask image into a binary preprocessing mask and applies it to images.
 * CreatePreprocessingMaskImage thresholds the mask, can shrink or grow the marked region with
 * elliptical morphology, and can fill contours within an area range. The other methods invert that
 * result and fill an image with a color from GetColor, either into a new image or in place. Large
 * morphology sizes are handled on a downscaled copy first, and the remainder is then applied at
 * full size. All settings are fixed at construction.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using System;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    public class Masker
    {
        private readonly MaskColor _MaskColor;
        private readonly bool _IsFill;
        private readonly int _FillMinArea;
        private readonly int _FillMaxArea;
        private readonly int _MorphologySize;

        /// <summary>
        /// MASK_THREASHOLD binarizes the incoming mask. MASK_THREASHOLD_RESIZED re-binarizes after
        /// each nearest-neighbour resize. MORPHOLOGY_RESIZE_RATIO is both the size at which the
        /// downscaled path starts and the largest scale factor it uses. Remainder kernels smaller
        /// than MORPHOLOGY_SIZE_MIN are skipped.
        /// </summary>
        private const double MASK_THREASHOLD = 0.5;
        private const double MASK_THREASHOLD_RESIZED = 0.3;
        private const double GRAY_THREASHOLD = 0D;
        private const int MORPHOLOGY_RESIZE_RATIO = 8;
        private const int MORPHOLOGY_RESIZE_SIZE = 8;
        private const int MORPHOLOGY_SIZE_MIN = 3;

        public MaskColor MaskColor => _MaskColor;

        public Masker(MaskColor maskColor, bool isFill, int fillMinArea, int fillMaxArea, int morphologySize)
        {
            _MaskColor = maskColor;
            _IsFill = isFill;
            _FillMinArea = fillMinArea;
            _FillMaxArea = fillMaxArea;
            _MorphologySize = morphologySize;
        }

        /// <summary>
        /// image_maskの形式としてもち、mask画像が色付き部分に対応する。
        /// </summary>
        public IImage CreateMaskedImage(IImage image, IImage mask)
        {
            if (image is null) { throw new ArgumentNullException(nameof(image)); }
            if (mask is null) { throw new ArgumentNullException(nameof(mask)); }

            var fillColor = GetColor(_MaskColor);
            using (var maskImage = CreatePreprocessingMaskImage(mask))
            {
                maskImage.BitwiseNot();
                return image.CreateFillMaskImage(maskImage, fillColor);
            }
        }

        /// <summary>
        /// Works like CreateMaskedImage but paints straight into image with the given color instead
        /// of returning a copy.
        /// </summary>
        public void MaskedImage(IImage image, IImage mask, MaskColor maskColor)
        {
            if (image is null) { throw new ArgumentNullException(nameof(image)); }
            if (mask is null) { throw new ArgumentNullException(nameof(mask)); }

            var fillColor = GetColor(maskColor);
            using (var maskImage = CreatePreprocessingMaskImage(mask))
            {
                maskImage.BitwiseNot();
                image.FillMaskImage(maskImage, fillColor);
            }
        }

        /// <summary>
        /// Uses the color given to the constructor.
        /// </summary>
        public void MaskedImage(IImage image, IImage mask)
        {
            MaskedImage(image, mask, _MaskColor);
        }

        /// <summary>
        /// Returns a new image that the caller must dispose. The input mask is never modified,
        /// because every step works on the thresholded copy.
        /// </summary>
        public IImage CreatePreprocessingMaskImage(IImage mask)
        {
            if (mask is null) { throw new ArgumentNullException(nameof(mask)); }

            var image = mask.CreateThresholdedImage(MASK_THREASHOLD, false);

            // morphology
            if (_MorphologySize > 0)
            {
                // A size n gives an odd kernel of 2n+1 centred on each pixel; for example, 3 gives
                // 7.
                var morphologySize = _MorphologySize * 2 + 1;
                var imageLongSide = Math.Max(image.Width, image.Height);
                // When the kernel would be larger than the image's longer side, the morphology is
                // skipped and the copy is only re-thresholded at GRAY_THREASHOLD - 0.1.
                if (morphologySize > imageLongSide)
                {
                    image.Threshold(GRAY_THREASHOLD - 0.1, false);
                }
                else if (_MorphologySize < MORPHOLOGY_RESIZE_RATIO)
                {
                    // Sizes 1 to 7 apply the elliptical gradient directly at full resolution.
                    image.Morphology(MorphologyType.Gradient, morphologySize, KernelShape.Ellipse, true);
                }
                else
                {
                    // This 1/8 copy is used only to measure blobs; the working image is later
                    // scaled by shortSide instead.
                    var width = Math.Max(image.Width / MORPHOLOGY_RESIZE_RATIO, 1);
                    var height = Math.Max(image.Height / MORPHOLOGY_RESIZE_RATIO, 1);
                    using (var resizedImage = image.CreateResizedImage(width, height, ResizeMode.NearestNeighbor))
                    {
                        // shortSide is the smallest side of any connected blob in the 1/8 copy.
                        // int.MaxValue is prepended so that an image with no blobs still yields a
                        // value, which the clamp to 8 then caps.
                        var shortSide = resizedImage.GetConnectedComponetBlobs(GRAY_THREASHOLD)
                                .Select(blob => Math.Min(blob.Width, blob.Height))
                                .Prepend(int.MaxValue)
                                .Min();
                        shortSide = Math.Min(shortSide, MORPHOLOGY_RESIZE_RATIO);
                        var originalWidth = image.Width;
                        var originalHeight = image.Height;
                        // For example, with _MorphologySize 20 and shortSide 8, a 1024x768 mask is
                        // worked at 128x96 with kernel 20/8*2+1 = 5, and the remainder 20%8 = 4
                        // gives a full-size kernel of 9. With shortSide 3, the kernels are 13 and
                        // 5.
                        var resizedWidth = Math.Max(originalWidth / shortSide, 1);
                        var resizedHeight = Math.Max(originalHeight / shortSide, 1);
                        var morphologySizeResized = _MorphologySize / shortSide * 2 + 1;
                        var remainTolal = _MorphologySize % shortSide * 2 + 1;

                        // The order is shrink, re-threshold, coarse gradient, scale back,
                        // re-threshold, so that each morphology step works on a thresholded image.
                        image.Resize(resizedWidth, resizedHeight, ResizeMode.NearestNeighbor);
                        image.Threshold(MASK_THREASHOLD_RESIZED, false);
                        image.Morphology(MorphologyType.Gradient, morphologySizeResized, KernelShape.Ellipse, true);
                        image.Resize(originalWidth, originalHeight, ResizeMode.NearestNeighbor);
                        image.Threshold(MASK_THREASHOLD_RESIZED, false);

                        // A remainder of 0 gives kernel 1, which is below MORPHOLOGY_SIZE_MIN, so
                        // no full-size pass runs when the size divides evenly by shortSide.
                        if (remainTolal >= MORPHOLOGY_SIZE_MIN)
                        {
                            image.Morphology(MorphologyType.Gradient, remainTolal, KernelShape.Ellipse, true);
                        }
                    }
                }
            }
            else if (_MorphologySize < 0)
            {
                // 拡大
                var morphologySize = Math.Abs(_MorphologySize);
                // Negative sizes grow the region by dilation with radius |n|; for example, -4
                // gives a 9-pixel kernel.
                var morphologySizeAsSurplus = morphologySize * 2 + 1;
                var imageLongSide = Math.Max(image.Width, image.Height);
                if (morphologySizeAsSurplus > imageLongSide)
                {
                    // When the kernel is larger than the longer side, no dilation runs and the
                    // copy is only re-thresholded at GRAY_THREASHOLD + 1.
                    image.Threshold(GRAY_THREASHOLD + 1D, false);
                }
                else if (morphologySize < MORPHOLOGY_RESIZE_RATIO)
                {
                    // no resize
                    var paddedRectWidth = image.Width + (morphologySize * 2);
                    var paddedRectHeight = image.Height + (morphologySize * 2);
                    using (var paddedImage = OpenCvImage.CreateGrayRectangle(paddedRectWidth, paddedRectHeight, 0))
                    {
                        paddedImage.PasteImage(image, morphologySize, morphologySize);
                        paddedImage.Morphology(MorphologyType.Dilate, morphologySizeAsSurplus, KernelShape.Ellipse, true);
                        using (var croppedImage = paddedImage.Crop(morphologySize, morphologySize, image.Width, image.Height))
                        {
                            image.PasteImage(croppedImage, 0, 0);
                        }
                    }
                }
                else
                {
                    // resize
                    var width = Math.Max(image.Width / MORPHOLOGY_RESIZE_RATIO, 1);
                    var height = Math.Max(image.Height / MORPHOLOGY_RESIZE_RATIO, 1);
                    using (var resizedImage = image.CreateResizedImage(width, height, ResizeMode.NearestNeighbor))
                    {
                        var shortSide = resizedImage.GetConnectedComponetBlobs(GRAY_THREASHOLD)
                            .Select(blob => Math.Min(blob.Width, blob.Height))
                            .Prepend(int.MaxValue)
                            .Min();
                        shortSide = Math.Min(shortSide, MORPHOLOGY_RESIZE_RATIO);
                        var originalWidth = image.Width;
                        var originalHeight = image.Height;
                        var resizedWidth = Math.Max(originalWidth / shortSide, 1);
                        var resizedHeight = Math.Max(originalHeight / shortSide, 1);
                        // This uses the same split as the gradient path, but based on the radius.
                        // With -20 and shortSide 8, the coarse radius is 2 (kernel 5), and the
                        // remainder 4 gives kernel 9 at full size.
                        var morphologySizeResized = morphologySize / shortSide;
                        var morphologySizeResizedAsSurplus = morphologySizeResized * 2 + 1;
                        var remainTolal = morphologySize % shortSide * 2 + 1;

                        // 縮小して一括処理
                        image.Resize(resizedWidth, resizedHeight, ResizeMode.NearestNeighbor);
                        image.Threshold(MASK_THREASHOLD_RESIZED, false);
                        // O.95 morphologyでbackgroundとみなされた細かい部分が残るので、マージンを持たせて拡大
                        {
                            // The downscaled image is padded by the coarse radius, so a coarse
                            // radius of 0 adds no padding and runs with kernel 1.
                            var padded2RectWidth = image.Width + (morphologySizeResized * 2);
                            var padded2RectHeight = image.Height + (morphologySizeResized * 2);
                            using (var padded2Image = OpenCvImage.CreateGrayRectangle(padded2RectWidth, padded2RectHeight, 0))
                            {
                                padded2Image.PasteImage(image, morphologySizeResized, morphologySizeResized);
                                padded2Image.Morphology(MorphologyType.Dilate, morphologySizeResizedAsSurplus, KernelShape.Ellipse, true);
                                using (var cropped2Image = padded2Image.Crop(morphologySizeResized, morphologySizeResized, image.Width, image.Height))
                                {
                                    image.PasteImage(cropped2Image, 0, 0);
                                }
                            }
                        }
                        image.Resize(originalWidth, originalHeight, ResizeMode.NearestNeighbor);
                        image.Threshold(MASK_THREASHOLD_RESIZED, false);
                        if (remainTolal >= MORPHOLOGY_SIZE_MIN)
                        {
                            // The full-size pass pads by the whole radius, although its kernel
                            // only covers the remainder.
                            var paddedRectWidth = image.Width + (morphologySize * 2);
                            var paddedRectHeight = image.Height + (morphologySize * 2);
                            using (var paddedImage = OpenCvImage.CreateGrayRectangle(paddedRectWidth, paddedRectHeight, 0))
                            {
                                paddedImage.PasteImage(image, morphologySize, morphologySize);
                                paddedImage.Morphology(MorphologyType.Dilate, remainTolal, KernelShape.Ellipse, true);
                                using (var croppedImage = paddedImage.Crop(morphologySize, morphologySize, originalWidth, originalHeight))
                                {
                                    image.PasteImage(croppedImage, 0, 0);
                                }
                            }
                        }
                    }
                }
            }

            // fill
            if (_IsFill)
            {
                // The contour fill runs after any morphology, with the area limits given at
                // construction.
                image.FillContours(_FillMinArea, _FillMaxArea);
            }

            return image;
        }

        /// <summary>
        /// Any MaskColor outside the handled values throws ArgumentOutOfRangeException.
        /// </summary>
        public static Color GetColor(MaskColor maskColor)
        {
            switch (maskColor)
            {
                case MaskColor.Transpose: return Color.Transparent;
                case MaskColor.Black: return Color.Black;
                case MaskColor.White: return Color.White;
                case MaskColor.Red: return Color.Red;
                case MaskColor.Magenta: return Color.Magenta;
                default: throw new ArgumentOutOfRangeException(maskColor.ToString());
            }
        }
    }
}
