/*
 * Pads image dimensions to a multiple of a base size, 8 unless BaseSize is set, and places an
 * image centred in a zero-filled canvas of the padded size, returning that canvas with the
 * rectangle where the original sits.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Engine
{
    public class ImageSizeCalculater : IImageSizeCalculater
    {
        public int? BaseSize { get; set; }

        /// <summary>
        /// With base 8: 100 gives 104, or 96 when carryUp is false; 96 stays 96; 0 gives 8. With
        /// carryUp false, any size below the base gives 0.
        /// </summary>
        public int AdjustSize(int size, bool carryUp = true)
        {
            const int inputSizeExponent = 3;
            int baseSize = BaseSize.HasValue ? BaseSize.Value : (int)Math.Pow(2, inputSizeExponent);

            int carry = 0;
            if (carryUp)
                carry = 1;

            if (size == 0)
                return baseSize;
            else if (size % baseSize == 0)
                return size;
            else
                return baseSize * ((size / baseSize) + carry);
        }

        public KeyValuePair<IImage, Rectangle>? AdjustImage(IImage image)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            int correctedWidth = AdjustSize(image.Width, true);
            int correctedHeight = AdjustSize(image.Height, true);
            // Null tells the caller that no padding was needed and the original image can be used
            // as is.
            if (correctedWidth == image.Width && correctedHeight == image.Height)
                return null;

            LogManager.Logger.Debug($"Predictable Size: width={correctedWidth} height={correctedHeight}");

            IImage srcImage = null;
            try
            {
                srcImage = OpenCvImage.CreateZeroedImage(new Size(correctedWidth, correctedHeight), image.ChannelNum);

                // The original is centred, so 100x60 padded to 104x64 sits at (2, 2).
                var roi = new Rectangle((correctedWidth - image.Width) / 2, (correctedHeight - image.Height) / 2, image.Width, image.Height);
                srcImage.PasteImage(image, roi.X, roi.Y, null);

                // The caller owns the returned canvas; if creating or pasting fails, the catch
                // disposes it before rethrowing.
                return new KeyValuePair<IImage, Rectangle>(srcImage, roi);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("AdjustImage Error.", ex);

                if (srcImage != null)
                    srcImage.Dispose();
                throw;
            }
        }
    }
}
