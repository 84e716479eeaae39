/*
 * Wraps one image, an optional preprocessing image and a small display thumbnail, and exposes a
 * command that raises Selected. The instance owns both images: replacing either one through its
 * setter disposes the previous one, and Dispose releases both. The thumbnail is computed once in
 * the constructor and is not refreshed when Image is later replaced.
 */
using Belsarel.VI.Core.Data;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.Common.Components.Model
{
    public class ROIImage : BindableBase, IDisposable
    {
        /// <summary>
        /// Raised by SelectedCommand with this ROIImage as sender.
        /// </summary>
        public EventHandler<EventArgs> Selected { get; set; }

        private IImage _Image;

        public IImage Image
        {
            get => _Image;
            set
            {
                _Image?.Dispose();
                SetProperty(ref _Image, value);
            }
        }

        private IImage _PreprocessingImage;

        public IImage PreprocessingImage
        {
            get => _PreprocessingImage;
            set
            {
                _PreprocessingImage?.Dispose();
                SetProperty(ref _PreprocessingImage, value);
            }
        }

        private BitmapSource _ThumbnailImage;

        public BitmapSource ThumbnailImage
        {
            get => _ThumbnailImage;
            set => SetProperty(ref _ThumbnailImage, value);
        }

        public DelegateCommand SelectedCommand { get; }

        /// <summary>
        /// The longest thumbnail side in pixels. Images at or below this size in both dimensions
        /// keep their size.
        /// </summary>
        private const int ThumbnailSize = 120;

        public ROIImage(IImage image, IImage preprocessingImage = null)
        {
            _Image = image ?? throw new ArgumentNullException(nameof(image));

            _PreprocessingImage = preprocessingImage;

            // Scales so that the longer side becomes ThumbnailSize while the aspect ratio is kept.
            // For 480x240 the rate is 120/480 = 0.25, giving 120x60. The int casts drop any
            // fraction.
            if (image.Width > ThumbnailSize || image.Height > ThumbnailSize)
            {
                var maxSize = Math.Max(image.Width, image.Height);
                var rate = ThumbnailSize / (double)maxSize;
                var width = (int)(image.Width * rate);
                var height = (int)(image.Height * rate);

                // The resized intermediate is disposed as soon as it is converted, so only the
                // BitmapSource is kept.
                using var thumbImage = image.CreateResizedImage(width, height, ResizeMode.Fast);
                _ThumbnailImage = thumbImage.ToBitmapSource();
            }
            else
            {
                _ThumbnailImage = image.ToBitmapSource();
            }

            SelectedCommand = new DelegateCommand(Selected_Method);
        }

        private void Selected_Method()
        {
            Selected?.Invoke(this, EventArgs.Empty);
        }

        #region IDisposable

        private bool disposedValue;

        /// <summary>
        /// Releases only the two IImage fields. The thumbnail is a BitmapSource and is left to the
        /// garbage collector.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue == false)
            {
                if (disposing)
                {
                    _Image?.Dispose();
                    _Image = null;

                    _PreprocessingImage?.Dispose();
                    _PreprocessingImage = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
