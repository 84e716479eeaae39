/*
 * Masks image buffers with one fixed mask image that is loaded from a file and reused for every
 * input. Process copies the stored mask, or makes a full 255 gray rectangle when none is loaded,
 * and runs it through a Masker with no fill and no morphology. It then inverts the mask, scales it
 * to the input size and fills the input image with MaskColor. The same region is blackened in the
 * buffer's running mask image, and a new buffer is returned while the input buffer is left
 * untouched. Dispose releases the stored mask image.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    [Serializable]
    [DataContract]
    public class MaskFixedProcessor : MaskProcessor
    {
        /// <summary>
        /// Not serialized. Assigning a path loads the image only when the file exists; otherwise
        /// the path changes but the previously loaded MaskFixedImage stays in place.
        /// </summary>
        [IgnoreDataMember]
        public string MaskFixedImagePath
        {
            get => _MaskFixedImagePath;
            set
            {
                _MaskFixedImagePath = value;
                if (File.Exists(MaskFixedImagePath))
                {
                    MaskFixedImage = new OpenCvImage(_MaskFixedImagePath);
                }
            }
        }

        /// <summary>
        /// Replacing the image disposes the old one, so this processor owns whatever image is
        /// assigned here.
        /// </summary>
        [IgnoreDataMember]
        public IImage MaskFixedImage
        {
            get => _MaskFixedImage;
            set
            {
                _MaskFixedImage?.Dispose();
                _MaskFixedImage = value;
            }
        }

        private string _MaskFixedImagePath;
        private IImage _MaskFixedImage;
        private bool _DisposedValue = false;

        public MaskFixedProcessor(string maskFixedImagePath)
            : base(MaskType.Fixed)
        {
            MaskFixedImagePath = maskFixedImagePath;
        }

        public override ProcessingImageBuffer Process(ProcessingImageBuffer imageBuffer)
        {
            if (imageBuffer is null) { throw new ArgumentNullException(nameof(imageBuffer)); }
            IImage image = null;
            IImage maskImage = null;
            try
            {
                // resize and masking
                var width = imageBuffer.Image.Width;
                var height = imageBuffer.Image.Height;
                // The color is resolved before any image is created, so an unsupported MaskColor
                // throws without leaving partial images behind.
                var maskColor = Masker.GetColor(MaskColor);
                // With fill off, area limits 0 and -1, and morphology size 0, the Masker only
                // applies its 0.5 threshold to the fixed mask.
                var masker = new Masker(MaskColor, false, 0, -1, 0);
                // The clone is required because the using block disposes it; disposing
                // MaskFixedImage itself would leave later calls without a mask.
                using (var fixedMask = MaskFixedImage?.Clone() ?? OpenCvImage.CreateGrayRectangle(width, height, 255))
                using (var fixedMaskImage = masker.CreatePreprocessingMaskImage(fixedMask))
                {
                    fixedMaskImage.BitwiseNot();
                    // The stored mask and the input can differ in size. For example, a 512x512
                    // mask on a 1024x768 image is stretched to 1024x768 after inversion.
                    if (fixedMaskImage.Width != width || fixedMaskImage.Height != height)
                    {
                        fixedMaskImage.Resize(width, height, ResizeMode.CubicInterpolation);
                    }
                    image = imageBuffer.Image.CreateFillMaskImage(fixedMaskImage, maskColor);
                    // With no earlier mask, a white (255) canvas is the starting point; otherwise
                    // the existing mask is copied, so regions blackened by earlier steps are kept.
                    if (imageBuffer.MaskImage is null)
                    {
                        maskImage = OpenCvImage.CreateGrayRectangle(width, height, 255);
                        maskImage.FillMaskImage(fixedMaskImage, Color.Black);
                    }
                    else
                    {
                        maskImage = imageBuffer.MaskImage.CreateFillMaskImage(fixedMaskImage, Color.Black);
                    }
                }

                // create processing image buffer
                return new ProcessingImageBuffer(image)
                {
                    BoundingBox = new Data.BoundingBox { Angle = imageBuffer.BoundingBox.Angle, Rect = imageBuffer.BoundingBox.Rect },
                    MaskImage = maskImage,
                    IsMasked = true,
                    Output = imageBuffer.Output?.Clone(),
                };
            }
            catch (Exception ex)
            {
                // Images built before the failure are never handed out, so they are disposed here
                // before the error is logged and rethrown.
                image?.Dispose();
                maskImage?.Dispose();
                LogManager.Logger.Error("An error occurred while running the mask-segmentation process.", ex);
                throw;
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (_DisposedValue) { return; }
            // Releases the stored mask image once; later calls return at the flag.
            if (disposing)
            {
                _MaskFixedImage?.Dispose();
                _MaskFixedImage = null;
                _DisposedValue = true;
            }
        }
    }
}
