/*
 * Carries one image through preprocessing along with its bounding box, accumulated mask image,
 * processing output and a masked flag. Clone produces a buffer that still refers to the same
 * Image, and disposal releases the mask image and output while only dropping the Image reference.
 */
using Belsarel.VI.Core.Data;
using System;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    public class ProcessingImageBuffer : IDisposable
    {
        #region public property

        public IImage Image { get; private set; }
        public IBoundingBox BoundingBox { get; set; }
        public IImage MaskImage { get; set; }
        public IImageProcessingOutput Output { get; set; }
        public bool IsMasked { get; set; }
        public bool DisposableImage { get; private set; }

        #endregion

        #region finalizer detector

        private bool DisposedValue;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="image">画像</param>
        public ProcessingImageBuffer(IImage image, bool disposableImage = true)
        {
            // A null image is rejected, so Image stays non-null until disposal.
            Image = image ?? throw new ArgumentNullException(nameof(image));
            DisposableImage = disposableImage;
            GC.ReRegisterForFinalize(this);
        }

        /// <summary>
        /// 画像を除くimage processing bufferをクローン
        /// </summary>
        public ProcessingImageBuffer Clone()
        {
            // The bounding box is copied into a new BoundingBox and the mask and output are
            // cloned, so disposing the clone leaves this buffer's mask and output intact.
            return new ProcessingImageBuffer(Image)
            {
                BoundingBox = new Data.BoundingBox { Angle = BoundingBox.Angle, Rect = BoundingBox.Rect },
                IsMasked = IsMasked,
                MaskImage = MaskImage?.Clone(),
                Output = Output?.Clone(),
                DisposableImage = DisposableImage,
            };
        }

        private readonly object _LockOfDispose = new object();
        protected virtual void Dispose(bool disposing)
        {
            // The lock and the flag ensure that concurrent or repeated calls release the output
            // and mask only once.
            lock (_LockOfDispose)
            {
                if (DisposedValue) { return; }
                if (disposing)
                {
                    GC.SuppressFinalize(this);
                    // Image is set to null without being disposed.
                    Image = null;
                    Output?.Dispose();
                    Output = null;
                    MaskImage?.Dispose();
                    MaskImage = null;
                }
                DisposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
