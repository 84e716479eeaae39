/*
 * Cuts a configured list of rectangles, given relative to the incoming buffer's image, out of that
 * image. It returns one buffer per rectangle, with the position mapped into original-image
 * coordinates. Rectangles fully inside the buffer's image are cropped from it directly. Rectangles
 * reaching past it are cut as rotated rectangles from the original image, or, for masked buffers,
 * from a canvas holding only the buffer's image, so the area outside stays zero. With no
 * rectangles configured, the whole buffer image is returned as one copy, and partial results are
 * disposed if any step throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(BoundingBox))]
    // ReSharper disable once UnusedMember.Global
    public class CropFixedRectProcessor : CropProcessor
    {
        public CropFixedRectProcessor() : base(CropType.FixedRect)
        {
        }

        /// <summary>
        /// Size of the rectangle with the largest Width*Height, or null when none are set; ties
        /// keep the earlier box because the comparison is strict, so 100x50 (5000) followed by
        /// 60x90 (5400) returns 60x90.
        /// </summary>
        public override Size? MaxAreaCropSize
        {
            get
            {
                switch (BoundingBoxes)
                {
                    case null:
                    case var _ when !BoundingBoxes.Any():
                        return null;
                    default:
                        var size = BoundingBoxes[0].Rect.Size;
                        var area = BoundingBoxes[0].Width * BoundingBoxes[0].Height;
                        foreach (var boundingBox in BoundingBoxes.Skip(1))
                        {
                            var a = boundingBox.Width * boundingBox.Height;
                            if (area < a)
                            {
                                size = boundingBox.Rect.Size;
                                area = a;
                            }
                        }

                        return size;
                }
            }
        }


        /// <summary>
        /// Serialized backing list; BoundingBoxes exposes it as read-only.
        /// </summary>
        [DataMember(Name = "boundingBoxes")] IList<IBoundingBox> _BoundingBoxes { get; set; } // ReSharper disable once InconsistentNaming

        /// <summary>
        /// Both accessors are casts, so an assigned value must also implement
        /// IList&lt;IBoundingBox&gt; (an array or List&lt;T&gt; does), and the stored list must
        /// implement IReadOnlyList&lt;IBoundingBox&gt;; otherwise an InvalidCastException is
        /// thrown.
        /// </summary>
        public IReadOnlyList<IBoundingBox> BoundingBoxes
        {
            get => (IReadOnlyList<IBoundingBox>)_BoundingBoxes;
            set => _BoundingBoxes = (IList<IBoundingBox>)value;
        }

        public override IList<ProcessingImageBuffer> Process(IImage originalImage, ProcessingImageBuffer imageBuffer)
        {
            if (originalImage == null)
            {
                throw new ArgumentNullException(nameof(originalImage));
            }

            if (imageBuffer == null)
            {
                throw new ArgumentNullException(nameof(imageBuffer));
            }

            var imageList = new List<ProcessingImageBuffer>();

            // With no rectangles, the whole buffer image is cloned into one output whose rectangle
            // starts at the buffer's position and has the image's size.
            switch (BoundingBoxes)
            {
                case null:
                case var _ when !BoundingBoxes.Any():
                    imageList.Add(item: new ProcessingImageBuffer(image: imageBuffer.Image.Clone())
                    {
                        BoundingBox = new BoundingBox()
                        {
                            Angle = imageBuffer.BoundingBox.Angle,
                            Rect = new System.Drawing.Rectangle(x: imageBuffer.BoundingBox.Rect.X,
                                y: imageBuffer.BoundingBox.Rect.Y,
                                width: imageBuffer.Image.Width, height: imageBuffer.Image.Height)
                        },
                        IsMasked = imageBuffer.IsMasked
                    });
                    return imageList;
            }

            IImage result = null;
            IImage mask = null;

            try
            {
                LogManager.Logger.Debug(message: "開始 2D 裁切預處理...");
                // Boxes are handled in list order, so the outputs follow BoundingBoxes except
                // where a box is skipped.
                foreach (var boundingBox in BoundingBoxes)
                {
                    // A box produces no output when it ends at or before zero on either axis or
                    // starts beyond the original image's width or height; X = -20 with Width = 10
                    // ends at -10 and is skipped.
                    if (boundingBox.X <= originalImage.Width && boundingBox.Y <= originalImage.Height &&
                        boundingBox.X + boundingBox.Width > 0 && boundingBox.Y + boundingBox.Height > 0)
                    {
                        // Reset for each box so that the catch block never disposes a mask already
                        // handed to an earlier output.
                        mask = null;
                        // A box partly outside the buffer's image cannot be cut from it, so the
                        // crop is taken in original-size space at the buffer's position plus the
                        // box offset, using the buffer's angle.
                        if (boundingBox.X < 0 || boundingBox.Y < 0 ||
                            boundingBox.X + boundingBox.Width > imageBuffer.Image.Width ||
                            boundingBox.Y + boundingBox.Height > imageBuffer.Image.Height)
                        {
                            // For masked buffers, the buffer image is first pasted onto a zeroed
                            // original-size canvas, so parts of the box beyond the buffer come out
                            // zero instead of showing original pixels.
                            if (imageBuffer.IsMasked)
                            {
                                using (var largeImage = originalImage.CreateZeroedImage())
                                {
                                    largeImage.PasteRotatedImage(source: imageBuffer.Image,
                                        x: imageBuffer.BoundingBox.Rect.X, y: imageBuffer.BoundingBox.Rect.Y,
                                        angle: imageBuffer.BoundingBox.Angle
                                    );
                                    result = largeImage.CropRotatedRect(
                                        x: imageBuffer.BoundingBox.Rect.X + boundingBox.X,
                                        y: imageBuffer.BoundingBox.Rect.Y + boundingBox.Y,
                                        width: boundingBox.Width, height: boundingBox.Height,
                                        angle: imageBuffer.BoundingBox.Angle);
                                    if (imageBuffer.IsMasked && imageBuffer.MaskImage != null)
                                    {
                                        // The mask is rebuilt the same way on a grayscale canvas
                                        // and thresholded at 0.5 only when pasted at a non-zero
                                        // angle.
                                        using (IImage zeroedImage = originalImage.CreateZeroedImage())
                                        using (IImage largeMask =
                                            zeroedImage.CreateGrayscaledImage())
                                        {
                                            largeMask.PasteRotatedImage(source: imageBuffer.MaskImage,
                                                x: imageBuffer.BoundingBox.Rect.X,
                                                y: imageBuffer.BoundingBox.Rect.Y,
                                                angle: imageBuffer.BoundingBox.Angle);
                                            mask = largeMask.CropRotatedRect(
                                                x: imageBuffer.BoundingBox.Rect.X + boundingBox.X,
                                                y: imageBuffer.BoundingBox.Rect.Y + boundingBox.Y,
                                                width: boundingBox.Width, height: boundingBox.Height,
                                                angle: imageBuffer.BoundingBox.Angle);
                                            if (imageBuffer.BoundingBox.Angle != 0)
                                            {
                                                mask.Threshold(value: 0.5, inverse: false);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Unmasked buffers crop straight from the original image, so the
                                // part outside the buffer holds real image content.
                                result = originalImage.CropRotatedRect(
                                    x: imageBuffer.BoundingBox.Rect.X + boundingBox.X,
                                    y: imageBuffer.BoundingBox.Rect.Y + boundingBox.Y, width: boundingBox.Width,
                                    height: boundingBox.Height, angle: imageBuffer.BoundingBox.Angle);
                                if (imageBuffer.IsMasked && imageBuffer.MaskImage != null)
                                {
                                    using (IImage largeMask =
                                        originalImage.CreateZeroedImage().CreateGrayscaledImage())
                                    {
                                        largeMask.PasteRotatedImage(source: imageBuffer.MaskImage,
                                            x: imageBuffer.BoundingBox.Rect.X, y: imageBuffer.BoundingBox.Rect.Y,
                                            angle: imageBuffer.BoundingBox.Angle);
                                        mask = largeMask.CropRotatedRect(
                                            x: imageBuffer.BoundingBox.Rect.X + boundingBox.X,
                                            y: imageBuffer.BoundingBox.Rect.Y + boundingBox.Y,
                                            width: boundingBox.Width, height: boundingBox.Height,
                                            angle: imageBuffer.BoundingBox.Angle);
                                        if (imageBuffer.BoundingBox.Angle != 0)
                                        {
                                            mask.Threshold(value: 0.5, inverse: false);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For a box fully inside, the buffer image and its mask, if present,
                            // are cropped with the same rectangle.
                            result = imageBuffer.Image.Crop(x: boundingBox.X, y: boundingBox.Y, width: boundingBox.Width,
                                height: boundingBox.Height);
                            mask = imageBuffer.MaskImage?.Crop(x: boundingBox.X, y: boundingBox.Y,
                                width: boundingBox.Width, height: boundingBox.Height);
                        }

                        // The output position is the buffer position plus the box offset, with the
                        // result's actual size: a buffer at (100, 50) and a box (10, 20, 64, 64)
                        // give (110, 70, 64, 64).
                        imageList.Add(item: new ProcessingImageBuffer(image: result)
                        {
                            BoundingBox = new BoundingBox()
                            {
                                Angle = imageBuffer.BoundingBox.Angle,
                                Rect = new System.Drawing.Rectangle(
                                    x: imageBuffer.BoundingBox.Rect.X + boundingBox.X,
                                    y: imageBuffer.BoundingBox.Rect.Y + boundingBox.Y,
                                    width: result.Width, height: result.Height)
                            },
                            MaskImage = mask,
                            IsMasked = imageBuffer.IsMasked
                        });
                        // The image now belongs to the output list; clearing the variable keeps
                        // the catch block from disposing it a second time.
                        result = null;
                    }
                }

                LogManager.Logger.Debug(message: "結束 2D 裁切預處理.");
                return imageList;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(message: "2D 裁切預處理錯誤", ex: ex);
                // On failure, the pending crop, the current mask and every image already added are
                // disposed, and the exception is rethrown after logging.
                result?.Dispose();
                mask?.Dispose();
                foreach (ProcessingImageBuffer image in imageList)
                {
                    image.Image?.Dispose();
                }

                throw;
            }
        }
    }
}
